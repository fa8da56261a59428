/*
 * Describes a problem met while importing one payload row through IPayloadImportable: the row, the
 * header, the column index, a message and a flag for whether the error is fatal for the row.
 * ToString renders everything but the header on one line.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace SELVEREN.Common.Csv
{
    public class CsvPayloadImportError
    {
        public CsvPayloadImportError(IList<string> csvRow, IList<string> header, int columnWithError,
            string errorMessage, bool fatalForRow)
        {
            // ReadOnlyCollection wraps the caller's lists without copying, so later changes to
            // them show through, and a null list throws ArgumentNullException.
            CsvRow = new ReadOnlyCollection<string>(csvRow);
            CsvHeader = new ReadOnlyCollection<string>(header);
            ColumnWithError = columnWithError;
            ErrorMessage = errorMessage;
            FatalForRow = fatalForRow;
        }

        public bool FatalForRow { get; private set; }

        public ReadOnlyCollection<string> CsvRow {get; private set;}

        public ReadOnlyCollection<string> CsvHeader { get; private set; }

        public int ColumnWithError { get; private set; }

        public string ErrorMessage { get; private set; }

        public override string ToString()
        {
            var output = new StringBuilder();
            output.Append("Row With Error: ");
            // Fields are tab-separated, so row ["a", "b"] gives "Row With Error: a\tb  " before
            // the column and message.
            if (CsvRow != null && CsvRow.Count > 0)
            {
                for (int i = 0; i < CsvRow.Count - 1; i++)
                {
                    output.Append(CsvRow[i] + "\t");
                }
                output.Append(CsvRow[CsvRow.Count - 1] + "  ");
            }

            output.AppendFormat("Column With Error: {0}  ", ColumnWithError);
            output.AppendFormat("Message: {0}  ", ErrorMessage);

            return output.ToString();
        }
    }

    
}
