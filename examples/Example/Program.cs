using System;
using System.IO;
using System.Linq;
using System.Text;
using SELVEREN.Common;
using SELVEREN.Common.Csv;

// Writes a small table as CSV, reads it back and prints each row with its FNV-1a hash.
var payload = new CsvPayload(new[] { "Field", "Yield" });
payload.AddData(new[] { "North, upper", "41.5" });
payload.AddData(new[] { "South \"B\"", "38.25" });

var memory = new MemoryStream();
var writer = new StreamWriter(memory);
new CsvExporter(writer, ",").ExportCsvPayload(payload);
writer.Flush();
memory.Position = 0;

var extraction = new CsvImporter(new StreamReader(memory), ",").ExtractCsvPayload();
foreach (var row in extraction.CsvPayload.Data)
{
    var hash = FnvHash.Compute32(Encoding.UTF8.GetBytes(string.Join(",", row)));
    Console.WriteLine($"{string.Join(" | ", row)}  fnv32={Convert.ToHexString(hash).ToLowerInvariant()}");
}
