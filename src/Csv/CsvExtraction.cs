/*
 * Pairs the CsvPayload read by CsvImporter.ExtractCsvPayload with the CsvParseError list for rows
 * it could not parse; the constructor is the only place both are set.
 */
using System.Collections.Generic;

namespace SELVEREN.Common.Csv
{
    public class CsvExtraction
    {
        public CsvPayload CsvPayload { get; private set; }
        public IList<CsvParseError> ParseErrors  { get; private set; }

        public CsvExtraction(CsvPayload csvPayload, IList<CsvParseError> parseErrors)
        {
            CsvPayload = csvPayload;
            ParseErrors = parseErrors;
        }
    }
}
