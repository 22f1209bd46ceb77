using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Brarovo.Data;
using Brarovo.Integration.Document;
using Brarovo.IntegrationPlugin;
using Brarovo.Transfer;
using Xunit;

// The stand-ins keep static state (the import service, notifications, IPC registrations).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Integration.Document.Tests
{
    /// <summary>
    /// A plug-in as the host runs it, with its settings loaded on a temporary import folder.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        /// <summary>
        /// The header of an outgoing invoice file.
        /// </summary>
        protected const string OutgoingHeader = "number;date;customercode;productcode;amount;sum";

        /// <summary>
        /// Temporary folder holding the import folder, relative to the working folder as in the
        /// example's settings.
        /// </summary>
        protected readonly string Folder = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The plug-in under test.
        /// </summary>
        protected readonly DocumentImportPlugin Plugin = new DocumentImportPlugin();

        /// <summary>
        /// Loads the settings and clears the notifications of earlier tests.
        /// </summary>
        protected PluginTest()
        {
            Plugin.LoadSettings(SettingsXml(ImportPath));
            IntegrationNotificationHelper.Notifications.Clear();
        }

        /// <summary>
        /// The import folder.
        /// </summary>
        protected string ImportPath
        {
            get { return Path.Combine(Folder, "import"); }
        }

        /// <summary>
        /// Settings with every attribute.
        /// </summary>
        protected static string SettingsXml(string importPath)
        {
            return "<settings><documentImport importPath=\"" + importPath + "\" storeCode=\"S1\" revenueAccountCode=\"R1\" writeoffAccountCode=\"W1\" conceptionCode=\"C1\" mappingConceptionCode=\"M1\" outgoingInvoicesMask=\"out*.csv\" incomingInvoicesMask=\"in*.csv\" outgoingInvoiceOperationMask=\"oper*.csv\" process=\"True\" /></settings>";
        }

        /// <summary>
        /// Writes a file into the import folder.
        /// </summary>
        protected void Write(string name, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(ImportPath, name), lines);
        }

        /// <summary>
        /// The stored document of the import service.
        /// </summary>
        protected static ExternalDocument Stored(ExternalDocumentType type, string number)
        {
            return TransferServiceClientFactory.ImportService.GetDocument(type, number);
        }

        /// <summary>
        /// Polls the condition for at most 10 s.
        /// </summary>
        protected static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Stops the plug-in and deletes the folder.
        /// </summary>
        public void Dispose()
        {
            Plugin.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
