/*
 * Drives the plug-in through Start and Stop, then checks what the in-memory import service stores,
 * where files end up and which notifications are sent. OnStart runs one pass before it starts the
 * timer, so checks made right after Start see that pass. Files moved in after Start are expected
 * to be imported without waiting for the timer, so those tests poll with WaitUntil.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Brarovo.Data;
using Brarovo.IntegrationPlugin;
using Xunit;

namespace Brarovo.Integration.Document.Tests
{
    public class ImportTests : PluginTest
    {
        [Fact]
        public void OutgoingInvoicesAreImportedWithSettings()
        {
            // Both O-1 rows become one invoice whose items follow row order, P1 then P2; O-2
            // becomes a separate invoice with one item.
            Write("out1.csv", OutgoingHeader, "O-1;2026-12-01;CU1;P1;2;10.50", "O-1;2026-12-01;CU1;P2;1;3", "O-2;2026-12-02;CU2;P1;5;20");

            Plugin.Start(1);

            var invoice = (ExternalOutgoingInvoice)Stored(ExternalDocumentType.OUTGOING_INVOICE, "O-1");
            Assert.Equal(new[] { "P1", "P2" }, invoice.Items.Select(item => item.ProductCode));
            // Store, accounts, conception and Process come from the plug-in's settings through
            // InitDocumentsBeforImport, not from the file.
            Assert.Equal(new object[] { "CU1", "S1", "R1", "W1", "C1", true }, new object[] { invoice.CustomerCode, invoice.StoreCode, invoice.RevenueAccountCode, invoice.WriteoffAccountCode, invoice.ConceptionCode, invoice.Process });
            Assert.Single(Stored(ExternalDocumentType.OUTGOING_INVOICE, "O-2").Items);
            // The imported file is moved into Processed, not copied, as the next check confirms.
            Assert.True(File.Exists(Path.Combine(ImportPath, "Processed", "out1.csv")));
            Assert.False(File.Exists(Path.Combine(ImportPath, "out1.csv")));
        }

        [Fact]
        public void IncomingInvoicesAreImported()
        {
            // This header has suppliercode instead of customercode, so the rows load as an
            // incoming invoice.
            Write("in1.csv", "number;date;suppliercode;productcode;amount;sum", "I-1;2026-12-01;SU1;P1;2;10");

            Plugin.Start(1);

            var invoice = (ExternalInvoice)Stored(ExternalDocumentType.INCOMING_INVOICE, "I-1");
            Assert.Equal("SU1", invoice.SupplierCode);
            Assert.Equal("S1", invoice.StoreCode);
            Assert.True(File.Exists(Path.Combine(ImportPath, "Processed", "in1.csv")));
        }

        [Fact]
        public void FileMovedInWhileRunningIsImportedByTheWatcher()
        {
            Plugin.Start(1);
            string outside = Path.Combine(Folder, "out-w.csv");
            // The file is written outside the import folder and then moved in, so it arrives
            // whole.
            File.WriteAllLines(outside, new[] { OutgoingHeader, "W-1;2026-12-01;CU1;P1;1;1" });

            File.Move(outside, Path.Combine(ImportPath, "out-w.csv"));

            WaitUntil(() => File.Exists(Path.Combine(ImportPath, "Processed", "out-w.csv")) && Stored(ExternalDocumentType.OUTGOING_INVOICE, "W-1") != null);
        }

        [Fact]
        public void FilesMovedInDuringAScanAreImportedOnce()
        {
            // Incoming invoices arrive while the start scan imports outgoing ones, so the scan
            // lists some that the watcher is importing at the same time.
            for (int i = 0; i < 100; i++)
            {
                Write("out-s" + i + ".csv", OutgoingHeader, "S-" + i + ";2026-12-01;CU1;P1;1;1");
            }
            // Setting started ends the mover's loop once the start pass has returned; Volatile
            // keeps the flag visible across both threads.
            bool started = false;
            var mover = new Thread(() =>
            {
                for (int i = 0; i < 2000 && !Volatile.Read(ref started); i++)
                {
                    string outside = Path.Combine(Folder, "in-m" + i + ".csv");
                    File.WriteAllLines(outside, new[] { "number;date;suppliercode;productcode;amount;sum", "M-" + i + ";2026-12-01;SU1;P1;1;1" });
                    File.Move(outside, Path.Combine(ImportPath, "in-m" + i + ".csv"));
                }
            });
            mover.Start();

            Plugin.Start(1);
            Volatile.Write(ref started, true);
            mover.Join();

            // Waits until every file has left the import folder, then gives any late work half a
            // second to send notifications.
            WaitUntil(() => Directory.GetFiles(ImportPath).Length == 0);
            Thread.Sleep(500);
            // No notification and nothing in Duplicated means no file was imported twice, even
            // when the scan and the watcher raced for it.
            Assert.Empty(IntegrationNotificationHelper.Notifications);
            Assert.Empty(Directory.GetFiles(Path.Combine(ImportPath, "Processed", "Duplicated")));
        }

        [Fact]
        public void OperationsDeleteImportedDocumentsAndReportUnknownOnes()
        {
            Write("out-op.csv", OutgoingHeader, "D-1;2026-12-01;CU1;P1;1;1");
            Plugin.Start(1);
            // Stopping between the two Starts means the operation files are read only by the
            // second Start's pass.
            Plugin.Stop();
            Write("oper1.csv", "oper;parameters;customercode", "delete;D-1;CU1");
            // UpdateDocumentsStatus throws for a number that was never imported and changes
            // nothing, so oper2.csv stays in place and is named in the single notification.
            Write("oper2.csv", "oper;parameters;customercode", "delete;NEVER-IMPORTED;CU1");

            Plugin.Start(1);

            Assert.True(Stored(ExternalDocumentType.OUTGOING_INVOICE, "D-1").Deleted);
            Assert.True(File.Exists(Path.Combine(ImportPath, "Processed", "oper1.csv")));
            Assert.True(File.Exists(Path.Combine(ImportPath, "oper2.csv")));
            string notification = Assert.Single(IntegrationNotificationHelper.Notifications);
            Assert.Contains("oper2.csv", notification);
        }

        [Fact]
        public void OlderProcessedCopyMovesToDuplicated()
        {
            Write("out-dup.csv", OutgoingHeader, "U-1;2026-12-01;CU1;P1;1;1");
            Plugin.Start(1);
            Plugin.Stop();
            // The same name is written again with sum 2, so the second pass finds an out-dup.csv
            // already in Processed.
            Write("out-dup.csv", OutgoingHeader, "U-1;2026-12-01;CU1;P1;1;2");

            Plugin.Start(1);

            // The newer file takes the Processed name, and the older copy moves to Duplicated
            // under a name with a timestamp.
            Assert.EndsWith(";2", File.ReadAllLines(Path.Combine(ImportPath, "Processed", "out-dup.csv"))[1]);
            string duplicate = Assert.Single(Directory.GetFiles(Path.Combine(ImportPath, "Processed", "Duplicated")));
            Assert.Matches(@"out-dup - copy \d\d-\d\d-\d\d \d\d-\d\d-\d\d\.csv$", duplicate);
            Assert.EndsWith(";1", File.ReadAllLines(duplicate)[1]);
        }

        [Fact]
        public void LoadFailureStopsThePass()
        {
            // This row has one value for three columns, so loading fails; F-1 is not stored and
            // the file stays, which shows the whole pass stopped.
            Write("oper-bad.csv", "oper;parameters;customercode", "delete");
            Write("out-f.csv", OutgoingHeader, "F-1;2026-12-01;CU1;P1;1;1");

            Plugin.Start(1);

            Assert.Null(Stored(ExternalDocumentType.OUTGOING_INVOICE, "F-1"));
            Assert.True(File.Exists(Path.Combine(ImportPath, "oper-bad.csv")));
            Assert.Single(IntegrationNotificationHelper.Notifications);
        }

        [Fact]
        public void PluginIsReachableThroughIpc()
        {
            // Start registers under id 7, and GetObject returns the object made for that id on
            // first request, so only DisplayName is compared.
            Plugin.Start(7);

            Assert.Equal(Plugin.DisplayName, RemotingHelper.GetObject<IPlugin>(7).DisplayName);
        }

        [Fact]
        public void StopWithoutStartDoesNotThrow()
        {
            // OnStop checks the timer for null, so stopping a plug-in that never started does
            // nothing.
            new DocumentImportPlugin().Stop();
        }
    }
}
