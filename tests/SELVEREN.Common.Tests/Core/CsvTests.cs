/*
 * Covers the CSV code. The tests check field quoting by CsvExporter.GetCleanCsvField, export of a
 * CsvPayload with an optional header, progress reports, and cancelling from another thread. They
 * also check CsvImporter reading exported text back, turning unclosed quoted fields into parse
 * errors, and returning null for a blank file. Export and Import run over in-memory UTF-8 streams
 * with ';' as the separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SELVEREN.Common.Csv;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class CsvTests
    {
        /// <summary>
        /// Exported rows end with Environment.NewLine, so expected text is built with it rather
        /// than a fixed line break.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// A field is quoted when it holds the separator, a quote, CRLF or a lone CR, when it has
        /// leading or trailing spaces, or when it is empty or null. Inner quotes are doubled. A
        /// comma stays unquoted when the separator is ';'.
        /// </summary>
        [Theory]
        [InlineData("plain", ",", "plain")]
        [InlineData("a,b", ",", "\"a,b\"")]
        [InlineData("a,b", ";", "a,b")]
        [InlineData("say \"hi\"", ",", "\"say \"\"hi\"\"\"")]
        [InlineData("two\r\nlines", ",", "\"two\r\nlines\"")]
        [InlineData("lone\rreturn", ",", "\"lone\rreturn\"")]
        [InlineData(" lead", ",", "\" lead\"")]
        [InlineData("trail ", ",", "\"trail \"")]
        [InlineData("", ",", "\"\"")]
        [InlineData(null, ",", "\"\"")]
        public void FieldsAreQuotedWhereTheRulesSay(string field, string separator, string expected)
        {
            Assert.Equal(expected, CsvExporter.GetCleanCsvField(field, separator));
        }

        [Fact]
        public void ExportWritesTheHeaderOnRequestAndReportsProgress()
        {
            var payload = new CsvPayload(new[] { "Field", "Yield" });
            payload.AddData(new[] { "North", "41.5" });
            payload.AddData(new[] { "South", "" });
            var progress = new List<(long, long)>();

            var (withHeader, _) = Export(payload, true, e => progress.Add((e.CurrentWork, e.TotalWork)));
            var (withoutHeader, _) = Export(payload, false);

            Assert.Equal("Field;Yield" + NL + "North;41.5" + NL + "South;\"\"" + NL, withHeader);
            Assert.Equal("North;41.5" + NL + "South;\"\"" + NL, withoutHeader);
            // Progress is reported once per data row, as rows done over total rows. The header row
            // is not counted.
            Assert.Equal(new[] { (1L, 2L), (2L, 2L) }, progress);
        }

        [Fact]
        public void CancelFromAnotherThreadStopsTheExport()
        {
            var payload = new CsvPayload(new[] { "N" }, Enumerable.Range(1, 1000).Select(i => (IList<string>)new[] { i.ToString() }).ToList());
            var cancelled = false;
            Thread canceller = null;
            CsvExporter exporter = null;

            var (text, used) = Export(payload, true, e =>
                                                     {
                                                         // Cancel is started only once the tenth row has been
                                                         // reported.
                                                         if (e.CurrentWork != 10)
                                                             return;
                                                         canceller = new Thread(() => cancelled = exporter.Cancel());
                                                         canceller.Start();
                                                         // Cancel waits for the loop's signal before the next row.
                                                         Assert.True(SpinWait.SpinUntil(() => canceller.ThreadState == ThreadState.WaitSleepJoin || !canceller.IsAlive, 5000));
                                                     }, e => exporter = e);
            canceller.Join();

            Assert.True(cancelled);
            // The header plus ten rows were written before the loop stopped, giving 11 lines.
            Assert.Equal(11, text.Split(NL, StringSplitOptions.RemoveEmptyEntries).Length);
            // Once the export has ended, Cancel returns false.
            Assert.False(used.Cancel());
        }

        [Fact]
        public void ImportReadsBackQuotedSeparatorsQuotesAndLineBreaks()
        {
            // Fields mix the separator, quotes, line breaks, empty text and surrounding spaces, so
            // the round trip must undo each kind of quoting.
            var payload = new CsvPayload(new[] { "Name; full", "Say \"x\"", "Size" });
            payload.AddData(new[] { "North, upper", "two" + NL + "lines", "3" });
            payload.AddData(new[] { "say \"hi\"", "", " 4 " });
            payload.AddData(new[] { "South", "1", "last" + NL + "field" });
            var (text, _) = Export(payload, true);

            // Read as a file saved with a byte order mark.
            var extraction = Import("\uFEFF" + text);

            Assert.Equal(payload.Header, extraction.CsvPayload.Header);
            // Values come back unchanged, including the spaces in " 4 ". The byte order mark does
            // not end up in the first header.
            Assert.Equal(payload.Data, extraction.CsvPayload.Data);
            Assert.Empty(extraction.ParseErrors);
        }

        [Fact]
        public void UnclosedFieldsBecomeParseErrorsWithTheirLineNumbers()
        {
            var extraction = Import("A;B\nok;1\nx;\"open\nnext;2\ny;\"dangling\n");

            Assert.Equal(new[] { new[] { "ok", "1" }, new[] { "next", "2" } }, extraction.CsvPayload.Data);
            Assert.Equal(new[] { 3 }, extraction.ParseErrors[0].LineNumbers);
            Assert.Equal("x;\"open", extraction.ParseErrors[0].Data);
            Assert.Equal(new[] { 5 }, extraction.ParseErrors[1].LineNumbers);
            Assert.Equal(2, extraction.ParseErrors.Count);
        }

        [Fact]
        public void BlankFileGivesNull()
        {
            // Only empty lines means there is no header, and the result is null rather than an
            // empty extraction.
            Assert.Null(Import("\n\n\n"));
        }

        private static (string, CsvExporter) Export(CsvPayload payload, bool header, Action<ProgressEventArgs> onProgress = null, Action<CsvExporter> created = null)
        {
            var memory = new MemoryStream();
            var writer = new StreamWriter(memory);
            var exporter = new CsvExporter(writer, ";");
            // The callback receives the exporter before the export starts, so a progress handler
            // can call Cancel on it.
            created?.Invoke(exporter);
            if (onProgress != null)
                exporter.ProgressChanged += (s, e) => onProgress(e);
            exporter.ExportCsvPayload(payload, header);
            // The bytes are decoded as UTF-8, which is StreamWriter's default encoding.
            return (Encoding.UTF8.GetString(memory.ToArray()), exporter);
        }

        private static CsvExtraction Import(string text)
        {
            // The text is encoded as UTF-8 and read back through a StreamReader with ';' as the
            // separator.
            return new CsvImporter(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))), ";").ExtractCsvPayload();
        }
    }
}
