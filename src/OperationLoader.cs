/*
 * Reads document operations from semicolon-separated files in one folder and groups them by the
 * file path that Directory.GetFiles returns. The first line of each file is a header whose column
 * names are matched case-insensitively after trimming; oper and parameters are required,
 * customercode is optional. Each later line becomes one operation.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brarovo.Integration.Document
{
    /// <summary>
    /// Загрузчик операций с документами
    /// </summary>
    public static class OperationLoader
    {
        /// <summary>
        /// Загрузка операций с документами из csv файлов
        /// </summary>
        /// <param name="path">Путь к каталогу с файлами операций</param>
        /// <param name="fileMask">Маска файлов операций</param>
        /// <returns>Словарь с ключом по имени файла и значением - списком загруженных операций</returns>
        public static Dictionary<string, List<DocumentOperation>> Load(string path, string fileMask)
        {
            var operationsByFile = new Dictionary<string, List<DocumentOperation>>();
            // A null mask falls back to *.csv; only the top folder is searched.
            var csvPaths = Directory.GetFiles(path, fileMask ?? "*.csv");
            foreach (string item in csvPaths)
            {
                string[] lines = File.ReadAllLines(item);
                // A file that is empty, has only a header, or lacks a required column gets no
                // entry in the result.
                if (lines.Length >= 2)
                {
                    var fields = lines[0].Split(';').Select(str => str.ToLowerInvariant().Trim()).ToList();
                    if (!fields.Contains(DocumentOperation.FieldOperation) || !fields.Contains(DocumentOperation.FieldDocumentNumber))
                    {
                        continue;
                    }
                    int indexOper = fields.IndexOf(DocumentOperation.FieldOperation);
                    int indexParameters = fields.IndexOf(DocumentOperation.FieldDocumentNumber);
                    int indexCodeCustomer = fields.IndexOf(DocumentOperation.FieldCustomerCode);
                    // Example: header "Oper; Parameters ;CustomerCode" gives indices 0, 1 and 2,
                    // so the line "delete;123;C1" yields Operation delete, DocumentNumber 123 and
                    // CustomerCode C1. Data values are kept as written, neither trimmed nor
                    // lowercased.
                    for (int i = 1; i < lines.Length; i++)
                    {
                        var values = lines[i].Split(';');
                        var document = new DocumentOperation { DocumentNumber = values[indexParameters], Operation = values[indexOper], CustomerCode = indexCodeCustomer >= 0 ? values[indexCodeCustomer] : null };

                        List<DocumentOperation> operations;
                        if (!operationsByFile.TryGetValue(item, out operations))
                        {
                            operations = new List<DocumentOperation>();
                            operationsByFile.Add(item, operations);
                        }

                        operations.Add(document);
                    }
                }
            }

            return operationsByFile;
        }
    }
}
