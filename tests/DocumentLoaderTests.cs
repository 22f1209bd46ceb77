/*
 * Checks how DocumentLoader reads headers through LoadOutgoingInvoices. Columns are matched by
 * lowercased, trimmed name in any order. A file is skipped when its header lacks a required column
 * or it has no data row. A data row shorter than the header throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brarovo.Data;
using Xunit;

namespace Brarovo.Integration.Document.Tests
{
    public class DocumentLoaderTests : PluginTest
    {
        [Fact]
        public void HeaderIsMatchedAndIncompleteFilesAreLeftOut()
        {
            // The header's names are shuffled, mixed case and padded. Load trims and lowercases
            // each name and finds values by IndexOf, so Sum at position 0 gives 1.5.
            Write("a.csv", " Sum ;ProductCode;AMOUNT;Number;CustomerCode; Date", "1.5;P1;2;N1;C1;2026-01-31");
            // This header has no sum column, so the file is skipped.
            Write("b.csv", "number;date;customercode;productcode;amount", "N2;2026-01-31;C1;P1;1");
            // A lone header line is fewer than two lines, so fields stays null and the file is
            // skipped.
            Write("c.csv", OutgoingHeader);

            Dictionary<string, List<ExternalOutgoingInvoice>> files = DocumentLoader.LoadOutgoingInvoices(ImportPath, null);

            ExternalOutgoingInvoice invoice = Assert.Single(files[Path.Combine(ImportPath, "a.csv")]);
            // Skipped files get no dictionary entry at all, not even an empty list.
            Assert.Single(files);
            Assert.Equal("N1", invoice.Number);
            Assert.Equal("C1", invoice.CustomerCode);
            Assert.Equal(new DateTime(2026, 1, 31), invoice.Date);
            Assert.Equal("P1", invoice.Items[0].ProductCode);
            Assert.Equal(2m, invoice.Items[0].Amount);
            Assert.Equal(1.5m, invoice.Items[0].Sum);
        }

        [Fact]
        public void ShortRowThrows()
        {
            // One value fewer than the header throws FormatException before anything is parsed.
            Write("a.csv", OutgoingHeader, "N1;2026-01-31;C1;P1;2");
            Assert.Throws<FormatException>(() => DocumentLoader.LoadOutgoingInvoices(ImportPath, null));
        }
    }
}
