using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brarovo.Data;

namespace Brarovo.Integration.Document
{
    /// <summary>
    /// Загрузчик накладных
    /// </summary>
    public static class DocumentLoader
    {
        /// <summary>
        /// Название поля с номером документа
        /// </summary>
        public const string FieldNumber = "number";

        /// <summary>
        /// Название поля с датой документа (yyyy-MM-dd)
        /// </summary>
        public const string FieldDate = "date";

        /// <summary>
        /// Название поля с кодом покупателя
        /// </summary>
        public const string FieldCustomerCode = "customercode";

        /// <summary>
        /// Название поля с кодом поставщика
        /// </summary>
        public const string FieldSupplierCode = "suppliercode";

        /// <summary>
        /// Название поля с кодом товара
        /// </summary>
        public const string FieldProductCode = "productcode";

        /// <summary>
        /// Название поля с количеством
        /// </summary>
        public const string FieldAmount = "amount";

        /// <summary>
        /// Название поля с суммой
        /// </summary>
        public const string FieldSum = "sum";

        /// <summary>
        /// Загрузка расходных накладных из csv файлов
        /// </summary>
        /// <param name="path">Путь к каталогу с файлами накладных</param>
        /// <param name="fileMask">Маска файлов накладных</param>
        /// <returns>Словарь с ключом по имени файла и значением - списком загруженных накладных</returns>
        public static Dictionary<string, List<ExternalOutgoingInvoice>> LoadOutgoingInvoices(string path, string fileMask)
        {
            return Load(path, fileMask, FieldCustomerCode, customerCode => new ExternalOutgoingInvoice { Type = ExternalDocumentType.OUTGOING_INVOICE, CustomerCode = customerCode });
        }

        /// <summary>
        /// Загрузка приходных накладных из csv файлов
        /// </summary>
        /// <param name="path">Путь к каталогу с файлами накладных</param>
        /// <param name="fileMask">Маска файлов накладных</param>
        /// <returns>Словарь с ключом по имени файла и значением - списком загруженных накладных</returns>
        public static Dictionary<string, List<ExternalInvoice>> LoadIncomingInvoices(string path, string fileMask)
        {
            return Load(path, fileMask, FieldSupplierCode, supplierCode => new ExternalInvoice { Type = ExternalDocumentType.INCOMING_INVOICE, SupplierCode = supplierCode });
        }

        /// <summary>
        /// Same file rules as OperationLoader.Load, but every column is required. The rows of one
        /// number in one file are one document, one item per row; the number, date and
        /// counterparty come from its first row.
        /// </summary>
        private static Dictionary<string, List<T>> Load<T>(string path, string fileMask, string fieldCounterpartyCode, Func<string, T> createDocument) where T : ExternalDocument
        {
            var result = new Dictionary<string, List<T>>();
            var required = new[] { FieldNumber, FieldDate, fieldCounterpartyCode, FieldProductCode, FieldAmount, FieldSum };
            foreach (string item in Directory.GetFiles(path, fileMask ?? "*.csv"))
            {
                string[] lines = File.ReadAllLines(item);
                var fields = lines.Length >= 2 ? lines[0].Split(';').Select(str => str.ToLowerInvariant().Trim()).ToList() : null;
                if (fields == null || required.Any(field => !fields.Contains(field)))
                {
                    continue;
                }

                var documents = new List<T>();
                var documentsByNumber = new Dictionary<string, T>();
                for (int i = 1; i < lines.Length; i++)
                {
                    var values = lines[i].Split(';');
                    if (values.Length < fields.Count)
                    {
                        throw new FormatException(string.Format("{0}, line {1}: fewer fields than in the header", item, i + 1));
                    }

                    string number = values[fields.IndexOf(FieldNumber)];
                    DateTime date = DateTime.ParseExact(values[fields.IndexOf(FieldDate)], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    T document;
                    if (!documentsByNumber.TryGetValue(number, out document))
                    {
                        document = createDocument(values[fields.IndexOf(fieldCounterpartyCode)]);
                        document.Number = number;
                        document.Date = date;
                        document.Items = new List<ExternalDocumentItem>();
                        documentsByNumber.Add(number, document);
                        documents.Add(document);
                    }

                    document.Items.Add(new ExternalDocumentItem
                                           {
                                               ProductCode = values[fields.IndexOf(FieldProductCode)],
                                               Amount = decimal.Parse(values[fields.IndexOf(FieldAmount)], CultureInfo.InvariantCulture),
                                               Sum = decimal.Parse(values[fields.IndexOf(FieldSum)], CultureInfo.InvariantCulture),
                                           });
                }

                result.Add(item, documents);
            }

            return result;
        }
    }
}
