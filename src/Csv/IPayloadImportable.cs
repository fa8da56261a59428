/*
 * Lets a type take in a CsvPayload and return the CsvPayloadImportError list it found.
 */
using System.Collections.Generic;

namespace SELVEREN.Common.Csv
{
    public interface IPayloadImportable
    {
        IList<CsvPayloadImportError> ImportCsvPayload(CsvPayload csvPayload);
    }
}
