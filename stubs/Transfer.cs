// Stand-in for the back-office server's import service (Brarovo.Transfer), which is not to be
// had: it holds imported documents in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Framework.Common;
using log4net;

namespace Brarovo.Transfer
{
    /// <summary>
    /// Gives the clients of the back-office server's services.
    /// </summary>
    public static class TransferServiceClientFactory
    {
        private static readonly ImportServiceClient importService = new ImportServiceClient();

        /// <summary>
        /// Set by ServerHelper.InitBlindClient.
        /// </summary>
        internal static bool Connected { get; set; }

        /// <summary>
        /// The import service; throws InvalidOperationException until the client is connected.
        /// </summary>
        public static ImportServiceClient ImportService
        {
            get
            {
                if (!Connected)
                {
                    throw new InvalidOperationException("The server client is not connected.");
                }
                return importService;
            }
        }
    }

    /// <summary>
    /// A service call that does its work only in CallSync.
    /// </summary>
    public class ServiceCall
    {
        private readonly Action work;

        internal ServiceCall(Action work)
        {
            this.work = work;
        }

        /// <summary>
        /// Runs the call and waits for it.
        /// </summary>
        public void CallSync()
        {
            work();
        }
    }

    /// <summary>
    /// Import service holding documents in memory, keyed by type and number.
    /// </summary>
    public class ImportServiceClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImportServiceClient));

        private readonly Dictionary<string, ExternalDocument> documents = new Dictionary<string, ExternalDocument>();

        /// <summary>
        /// Stores each document, replacing the one of the same type and number.
        /// </summary>
        public ServiceCall ImportDocumentsForConception(ICollection<ExternalDocument> documentsToImport, string mappingConceptionCode)
        {
            return new ServiceCall(() =>
            {
                lock (documents)
                {
                    foreach (ExternalDocument document in documentsToImport)
                    {
                        documents[Key(document.Type, document.Number)] = document;
                        Log.InfoFormat("Imported {0} {1} of {2:yyyy-MM-dd}, counterparty {3}, store {4}, items {5}", document.Type, document.Number, document.Date, Counterparty(document), document.StoreCode, document.Items == null ? 0 : document.Items.Count);
                    }
                }
            });
        }

        /// <summary>
        /// Sets Deleted on the stored documents of the same type and number; throws, changing
        /// nothing, when one of them was never imported.
        /// </summary>
        public ServiceCall UpdateDocumentsStatus(ICollection<ExternalDocument> documentsToUpdate, string mappingConceptionCode)
        {
            return new ServiceCall(() =>
            {
                lock (documents)
                {
                    ExternalDocument missing = documentsToUpdate.FirstOrDefault(document => !documents.ContainsKey(Key(document.Type, document.Number)));
                    if (missing != null)
                    {
                        throw new BrarovoException(string.Format("Document {0} was not imported", missing.Number));
                    }
                    foreach (ExternalDocument document in documentsToUpdate)
                    {
                        documents[Key(document.Type, document.Number)].Deleted = document.Deleted;
                    }
                }
            });
        }

        /// <summary>
        /// The stored document of this type and number, or null.
        /// </summary>
        public ExternalDocument GetDocument(ExternalDocumentType type, string number)
        {
            lock (documents)
            {
                ExternalDocument document;
                documents.TryGetValue(Key(type, number), out document);
                return document;
            }
        }

        private static string Key(ExternalDocumentType type, string number)
        {
            return type + "/" + number;
        }

        private static string Counterparty(ExternalDocument document)
        {
            var outgoingInvoice = document as ExternalOutgoingInvoice;
            var invoice = document as ExternalInvoice;
            return outgoingInvoice != null ? outgoingInvoice.CustomerCode : invoice != null ? invoice.SupplierCode : null;
        }
    }
}
