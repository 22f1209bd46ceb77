// Stand-in for the integration server's framework (Brarovo.Export), which is not to be had.
using System.Collections.Generic;
using Brarovo.Data;

namespace Brarovo.Export
{
    /// <summary>
    /// Settings that every imported document takes.
    /// </summary>
    public interface IImportDocument
    {
        /// <summary>
        /// Store code.
        /// </summary>
        string StoreCode { get; }

        /// <summary>
        /// Revenue account code.
        /// </summary>
        string RevenueAccountCode { get; }

        /// <summary>
        /// Write-off account code.
        /// </summary>
        string WriteoffAccountCode { get; }

        /// <summary>
        /// Conception code.
        /// </summary>
        string ConceptionCode { get; }

        /// <summary>
        /// Whether documents are processed; null leaves it to the server.
        /// </summary>
        bool? Process { get; }
    }

    /// <summary>
    /// Mapping of a measure unit for an item; the settings only hold a list of it.
    /// </summary>
    public class MeasureUnitItemMapping
    {
    }

    /// <summary>
    /// Prepares documents for import.
    /// </summary>
    public static class ImportDocumentHelper
    {
        /// <summary>
        /// Sets store and conception on each document, Process when the setting has a value, and
        /// the accounts on an outgoing invoice.
        /// </summary>
        public static void InitDocumentsBeforImport<T>(List<T> documents, IImportDocument settings) where T : ExternalDocument
        {
            foreach (T document in documents)
            {
                document.StoreCode = settings.StoreCode;
                document.ConceptionCode = settings.ConceptionCode;
                if (settings.Process.HasValue)
                {
                    document.Process = settings.Process;
                }

                var outgoingInvoice = document as ExternalOutgoingInvoice;
                if (outgoingInvoice != null)
                {
                    outgoingInvoice.RevenueAccountCode = settings.RevenueAccountCode;
                    outgoingInvoice.WriteoffAccountCode = settings.WriteoffAccountCode;
                }
            }
        }
    }
}
