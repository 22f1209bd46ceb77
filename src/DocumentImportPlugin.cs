/*
 * Imports documents from CSV files in a configured folder, both when the folder watcher reports a
 * new file and on each periodic run, which rescans every file matching the masks.
 * LoadAndImportDocuments runs one pass at a time and calls the generic LoadAndImport once per
 * configured mask. Each call supplies a loader, an optional initializer and an import callback.
 * Each callback sends one file's documents to the transfer service and moves the file into the
 * Processed subfolder only after that call succeeds, so a failed file stays in place and the next
 * periodic scan picks it up again. Failures from one pass are collected per file and reported
 * together in a single notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Brarovo.IntegrationPlugin;
using Brarovo.Data;
using Brarovo.Export;
using Brarovo.Framework.Common;
using Brarovo.Transfer;
using log4net;
using Brarovo.Framework.Xml;

namespace Brarovo.Integration.Document
{
    public class DocumentImportPlugin : BaseIntegrationPlugin
    {
        /// <summary>
        /// Replaced as a whole by the Settings setter; LoadSettings fills this instance in place
        /// and derives the Processed folder paths from its ImportPath.
        /// </summary>
        private DocumentImportPluginSettings pluginSettings = new DocumentImportPluginSettings();

        /// <summary>
        /// Папка для обработанных файлов
        /// </summary>
        public string ProcessedPath;

        /// <summary>
        /// Папка для дубликатов
        /// </summary>
        public string ProcessedDuplicatedPath;

        /// <summary>
        /// Наблюдение за папкой с заявками
        /// </summary>
        private FileSystemWatcher importFolderWatcher;

        /// <summary>
        /// Lets only one pass run at a time, so the watcher and the periodic scan do not import
        /// and move the same file twice.
        /// </summary>
        private readonly object importLock = new object();

        public override string DisplayName
        {
            get
            {
                return "Загрузка документов из csv-файлов";
            }
        }

        /// <summary>
        /// Настройки
        /// </summary>
        public override BasePluginSettings Settings
        {
            get
            {
                return pluginSettings;
            }
            set
            {
                // The cast throws InvalidCastException for any settings object of another type.
                pluginSettings = (DocumentImportPluginSettings)value;
            }
        }

        public override void LoadSettings(string settingsXml)
        {
            pluginSettings.Load(settingsXml);

            if (string.IsNullOrEmpty(pluginSettings.ImportPath))
            {
                throw new NotSupportedException("Не задана директория загрузки.");
            }

            // Created before the check so that a missing folder is made rather than rejected; the
            // Processed and Duplicated subfolders below are created inside it, so both exist
            // before any file is moved there.
            Directory.CreateDirectory(pluginSettings.ImportPath);
            if (!Directory.Exists(pluginSettings.ImportPath))
            {
                throw new NotSupportedException("Невалидная директория загрузки.");
            }

            // Processed sits inside the import folder, but the watcher excludes subdirectories and
            // GetFiles without a search option looks only at the top folder, so moved files are
            // not loaded again.
            ProcessedPath = Path.Combine(pluginSettings.ImportPath, "Processed");
            Directory.CreateDirectory(ProcessedPath);

            ProcessedDuplicatedPath = Path.Combine(ProcessedPath, "Duplicated");
            Directory.CreateDirectory(ProcessedDuplicatedPath);
        }

        protected override void OnBeforStart()
        {
            ServerHelper.InitBlindClient(false);
            base.OnBeforStart();
        }

        protected override void OnStart()
        {
            // Only file-name changes are watched and only Created is handled; with subdirectories
            // excluded, e.Name is the bare file name inside the import folder.
            importFolderWatcher = new FileSystemWatcher(pluginSettings.ImportPath)
                                      {
                                          NotifyFilter = NotifyFilters.FileName,
                                          IncludeSubdirectories = false,
                                      };

            // Add event handlers.
            importFolderWatcher.Created += ImportFolderWatcherCreated;
            importFolderWatcher.EnableRaisingEvents = true;

            base.OnStart();
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Null if OnStart never ran or a previous stop already cleared it. Events are switched
            // off and the handler is detached before Dispose, so the watcher starts no new pass; a
            // pass already holding importLock still runs to its end.
            if (importFolderWatcher != null)
            {
                importFolderWatcher.EnableRaisingEvents = false;
                importFolderWatcher.Created -= ImportFolderWatcherCreated;
                importFolderWatcher.Dispose();
                importFolderWatcher = null;
            }
        }

        protected override void RunPeriodicalProcess()
        {
            // A null file name makes every mask scan the whole import folder. This also retries
            // files whose import failed earlier, because those files were never moved out.
            LoadAndImportDocuments(null);
        }

        protected override void RegisterSingletonObjectForUsingThroughIpc(int pluginId)
        {
            RemotingHelper.RegisterSingletonObjectForUsingThroughIpc<DocumentImportPlugin, IPlugin>(pluginId);
        }

        void ImportFolderWatcherCreated(object sender, FileSystemEventArgs e)
        {
            Log.Info("ImportFolderWatcherCreated: " + e.Name);
            // Watcher events arrive on a thread-pool thread, so this call waits on importLock
            // while a periodic scan is running.
            LoadAndImportDocuments(e.Name);
        }

        /// <summary>
        /// The operations mask is handled before outgoing and incoming invoices, so in one run a
        /// delete is sent before documents from files of the other masks. An empty mask turns that
        /// kind off. A file that matches more than one mask is loaded by each of them. Any
        /// exception that escapes, such as a load failure, stops the rest of this run and sends one
        /// notification for the whole run. Runs wait for each other, so a file that an earlier run
        /// moved away is no longer found.
        /// </summary>
        private void LoadAndImportDocuments(string fileName)
        {
            lock (importLock)
            {
                try
                {
                    if (!string.IsNullOrEmpty(pluginSettings.OutgoingInvoiceOperationMask))
                    {
                        // Operations pass no initializer, so their documents reach
                        // UpdateDocumentsStatus without being prepared with the settings.
                        LoadAndImport<ExternalDocument>(
                                      fileName,
                                      pluginSettings.OutgoingInvoiceOperationMask,
                                      LoadOutgoingInvoiceOperations,
                                      null,
                                      TryProcessDocumentOperations);
                    }

                    if (!string.IsNullOrEmpty(pluginSettings.OutgoingInvoicesMask))
                    {
                        LoadAndImport<ExternalOutgoingInvoice>(
                                      fileName,
                                      pluginSettings.OutgoingInvoicesMask,
                                      DocumentLoader.LoadOutgoingInvoices,
                                      ImportDocumentHelper.InitDocumentsBeforImport,
                                      TryImportDocuments);
                    }


                    if (!string.IsNullOrEmpty(pluginSettings.IncomingInvoicesMask))
                    {
                        LoadAndImport<ExternalInvoice>(
                                      fileName,
                                      pluginSettings.IncomingInvoicesMask,
                                      DocumentLoader.LoadIncomingInvoices,
                                      ImportDocumentHelper.InitDocumentsBeforImport,
                                      TryImportDocuments);
                    }
                }
                catch (Exception ex)
                {
                    // fileName is null for a periodic run, so the detail text then holds only the
                    // method name.
                    IntegrationNotificationHelper.SendClientNotification(pluginSettings, ProblemSeverity.ERROR, true, "Произошла ошибка при импорте документов", "LoadAndImportDocuments " + fileName, ex);
                }
            }
        }

        /// <summary>
        /// loadCsv maps each file path to that file's documents. initDocs, which may be null,
        /// prepares one file's list using the settings. importDocs sends the list and returns its
        /// exception instead of throwing, so one bad file does not stop the remaining files of this
        /// mask.
        /// </summary>
        void LoadAndImport<T>(string fileName, string mask, Func<string, string, Dictionary<string, List<T>>> loadCsv, Action<List<T>, IImportDocument> initDocs, Func<string, ICollection<ExternalDocument>, Exception> importDocs) where T : ExternalDocument
        {
            Dictionary<string, List<T>> documents = null;
            if (string.IsNullOrEmpty(fileName))
            {
                documents = loadCsv(pluginSettings.ImportPath, mask);
            }
            else
            {
                // For a watcher event the name must match this mask among the files present right
                // now; it is then passed in place of the mask, so loadCsv reads just that file.
                // Example: with mask *.csv, a.csv matches and is loaded; a.txt does not, so
                // documents stays null and nothing happens.
                if (IsFileApplyForMask(fileName, mask))
                {
                    documents = loadCsv(pluginSettings.ImportPath, fileName);
                }
            }

            // Null when the name did not match; empty when no file produced documents, for example
            // an operations file with only a header line.
            if (documents == null || documents.Count == 0)
            {
                return;
            }

            Log.InfoFormat("Load files: {0}", documents.Count);

            // Keys come from the loader's dictionary, so Add never meets a duplicate key.
            Dictionary<string, Exception> errors = new Dictionary<string, Exception>();
            foreach (var file in documents)
            {
                if (initDocs != null)
                {
                    initDocs(file.Value, pluginSettings);
                }

                // ICollection<T> is invariant, so a List<T> cannot be passed as
                // ICollection<ExternalDocument> and is copied through Cast into a new list.
                Exception ex = importDocs(file.Key, file.Value.Cast<ExternalDocument>().ToList());
                if (ex != null)
                {
                    errors.Add(file.Key, ex);
                }
            }

            if (errors.Count > 0)
            {
                SendClientNotification(errors);
            }
        }

        private bool IsFileApplyForMask(string fileName, string mask)
        {
            // The folder listing applies the file system's own pattern matching to the mask; the
            // name check after it is an ordinal, case-sensitive comparison. A file that an earlier
            // pass already moved is no longer listed, so the result is false.
            return Directory.GetFiles(pluginSettings.ImportPath, mask)
                            .Any(file => new FileInfo(file).Name == fileName);
        }

        private void SendClientNotification(Dictionary<string, Exception> errors)
        {
            var sb = new StringBuilder();
            foreach (var item in errors)
            {
                // The key is the path the loader returned. Each failed file adds its path line,
                // the exception message and a blank separator line.
                sb.AppendFormat("Файл: {0}", new FileInfo(item.Key));
                sb.AppendLine();
                sb.AppendLine(item.Value.Message);
                sb.AppendLine();
            }
            IntegrationNotificationHelper.SendClientNotificationMessage(pluginSettings, ProblemSeverity.ERROR, true, "Произошла ошибка при импорте документов", "LoadAndImportDocuments", sb.ToString());
        }

        private Exception TryImportDocuments(string fileName, ICollection<ExternalDocument> documents)
        {
            try
            {
                Log.InfoFormat("TryImportDocoments from file: {0}, documents: {1}", fileName, documents.Count);
                // CopyToProcessed runs only if this call does not throw, so a failed file stays in
                // the import folder. An exception from moving the file is caught below as well and
                // reported as that file's error.
                TransferServiceClientFactory.ImportService.ImportDocumentsForConception(documents, pluginSettings.MappingConceptionCode).CallSync();

                CopyToProcessed(fileName);

                return null;
            }
            catch (Exception ex)
            {
                Log.Error("Import failed: " + fileName, ex);
                return ex;
            }
        }

        /// <summary>
        /// Moves rather than copies, so the file leaves the import folder. An earlier processed
        /// file with the same name first goes to Duplicated under a timestamped name: orders.csv
        /// becomes "orders - copy &lt;yy-MM-dd HH-mm-ss&gt;.csv", filled in with the current local
        /// time. The newest import therefore keeps the plain name in Processed.
        /// </summary>
        private void CopyToProcessed(string fileName)
        {
            FileInfo file = new FileInfo(fileName);
            string processedFilePath = Path.Combine(ProcessedPath, file.Name);

            if (File.Exists(processedFilePath))
            {
                Log.WarnFormat("Processed file already exist: {0}", file.Name);
                string duplicateFileName = string.Format("{0} - copy {1}{2}", Path.GetFileNameWithoutExtension(fileName), DateTime.Now.ToString("yy-MM-dd HH-mm-ss"), file.Extension);
                string duplicateFilePath = Path.Combine(ProcessedDuplicatedPath, duplicateFileName);
                // File.Move throws when its target exists, so a duplicate made under the same name
                // in the same second is deleted first; File.Delete does not throw when the file is
                // absent.
                File.Delete(duplicateFilePath);
                File.Move(processedFilePath, duplicateFilePath);
            }

            // fileName may be a full path, a path relative to the import folder's parent or a bare
            // name; the file always sits in the import folder, so its name is enough.
            File.Move(Path.Combine(pluginSettings.ImportPath, file.Name), processedFilePath);
        }

        /// <summary>
        /// Загрузка операций расходных накладных из csv файлов
        /// </summary>
        /// <param name="path">Путь к каталогу с файлами операций</param>
        /// <param name="fileMask">Маска файлов операций</param>
        /// <returns>Словарь с ключом по имени файла и значением - списком загруженных документов</returns>
        public static Dictionary<string, List<ExternalDocument>> LoadOutgoingInvoiceOperations(string path, string fileMask)
        {
            var documentsByFile = new Dictionary<string, List<ExternalDocument>>();

            var operationsByFile = OperationLoader.Load(path, fileMask);
            foreach (var file in operationsByFile)
            {
                List<ExternalDocument> externalDocuments = new List<ExternalDocument>();
                documentsByFile.Add(file.Key, externalDocuments);
                // Each operation becomes an outgoing invoice that carries only the number, the
                // customer code and the delete flag. Deleted is true for "delete" in any letter
                // case and false for any other operation text. Keys stay the file paths that
                // OperationLoader returned.
                externalDocuments.AddRange(
                    file.Value.Select(
                        documentOperation => new ExternalOutgoingInvoice { Type = ExternalDocumentType.OUTGOING_INVOICE, Number = documentOperation.DocumentNumber, CustomerCode = documentOperation.CustomerCode, Deleted = documentOperation.IsToDelete }));
            }

            return documentsByFile;
        }


        private Exception TryProcessDocumentOperations(string fileName, ICollection<ExternalDocument> documents)
        {
            try
            {
                Log.InfoFormat("TryProcessDocumentOperations from file: {0}, documents: {1}", fileName, documents.Count);
                // Operations are sent as a status update rather than an import; the move on
                // success and the returned exception on failure work as in TryImportDocuments.
                TransferServiceClientFactory.ImportService.UpdateDocumentsStatus(documents, pluginSettings.MappingConceptionCode).CallSync();

                CopyToProcessed(fileName);

                return null;
            }
            catch (Exception ex)
            {
                Log.Error("DocumentOperations failed: " + fileName, ex);
                return ex;
            }
        }

    }
}
