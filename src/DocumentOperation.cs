using System;

namespace Brarovo.Integration.Document
{
    /// <summary>
    /// Операция с документом
    /// </summary>
    public class DocumentOperation
    {
        /// <summary>
        /// Название поля с иденитификатором операции
        /// </summary>
        public const string FieldOperation = "oper";

        /// <summary>
        /// Название поля с номером контрагента
        /// </summary>
        public const string FieldCustomerCode = "customercode";

        /// <summary>
        /// Название поля с номером документа
        /// </summary>
        public const string FieldDocumentNumber = "parameters";

        /// <summary>
        /// Идентификатор операции "Удаление документа"
        /// </summary>
        public const string OperationDeleteDocument = "delete";

        /// <summary>
        /// Идентификатор операции
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// Номер документа
        /// </summary>
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Номер контрагента
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// Является ли операция операцией удалением документа
        /// </summary>
        public bool IsToDelete { get { return Operation.ToLowerInvariant() == OperationDeleteDocument; } }
    }
}
