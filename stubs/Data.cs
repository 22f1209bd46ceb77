// Stand-in for the integration server's framework (Brarovo.Data), which is not to be had:
// plain document classes.
using System;
using System.Collections.Generic;

namespace Brarovo.Data
{
    /// <summary>
    /// Kind of an external document.
    /// </summary>
    public enum ExternalDocumentType
    {
        /// <summary>
        /// Outgoing invoice (to a customer).
        /// </summary>
        OUTGOING_INVOICE,

        /// <summary>
        /// Incoming invoice (from a supplier).
        /// </summary>
        INCOMING_INVOICE,
    }

    /// <summary>
    /// A document handed to the back-office server's import service.
    /// </summary>
    public class ExternalDocument
    {
        /// <summary>
        /// Kind of the document.
        /// </summary>
        public ExternalDocumentType Type { get; set; }

        /// <summary>
        /// Document number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Document date.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Store code.
        /// </summary>
        public string StoreCode { get; set; }

        /// <summary>
        /// Conception code.
        /// </summary>
        public string ConceptionCode { get; set; }

        /// <summary>
        /// Whether the document is to be processed; null leaves it to the server.
        /// </summary>
        public bool? Process { get; set; }

        /// <summary>
        /// Whether the document is deleted.
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Document lines.
        /// </summary>
        public List<ExternalDocumentItem> Items { get; set; }
    }

    /// <summary>
    /// One line of a document.
    /// </summary>
    public class ExternalDocumentItem
    {
        /// <summary>
        /// Product code.
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Amount.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Sum.
        /// </summary>
        public decimal Sum { get; set; }
    }

    /// <summary>
    /// Outgoing invoice.
    /// </summary>
    public class ExternalOutgoingInvoice : ExternalDocument
    {
        /// <summary>
        /// Customer code.
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// Revenue account code.
        /// </summary>
        public string RevenueAccountCode { get; set; }

        /// <summary>
        /// Write-off account code.
        /// </summary>
        public string WriteoffAccountCode { get; set; }
    }

    /// <summary>
    /// Incoming invoice.
    /// </summary>
    public class ExternalInvoice : ExternalDocument
    {
        /// <summary>
        /// Supplier code.
        /// </summary>
        public string SupplierCode { get; set; }
    }
}
