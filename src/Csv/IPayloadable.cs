/*
 * Lets a type hand out its data as a CsvPayload for CsvExporter.
 */
namespace SELVEREN.Common.Csv
{
    public interface IPayloadable
    {
        CsvPayload GetCsvPayload();
    }
}
