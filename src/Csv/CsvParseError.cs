/*
 * Describes one row CsvImporter rejected: the line numbers it spanned, its raw text and a message,
 * which ToString renders on one line.
 */
using System.Collections.Generic;
using System.Text;

namespace SELVEREN.Common.Csv
{
    public class CsvParseError
    {
        public CsvParseError(IList<int> lineNumbers, string data, string message)
        {
            LineNumbers = lineNumbers;
            Data = data;
            Message = message;
        }

        public string Data { get; set; }

        public IList<int> LineNumbers { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
            var output = new StringBuilder();
            output.Append("Line Number(s): ");
            // Null or empty line numbers leave the label bare; for [3, 4] the loop writes "3," and
            // the last number adds "4  ", giving "3,4  ".
            if (LineNumbers != null && LineNumbers.Count >= 1)
            {
                for (int i = 0; i < LineNumbers.Count - 1; i++)
                {
                    output.Append(LineNumbers[i] + ",");
                }

                output.Append(LineNumbers[LineNumbers.Count - 1] + "  ");
            }

            output.AppendFormat("Data: {0}  ", Data);
            output.AppendFormat("Message: {0}  ", Message);

            return output.ToString();
        }
    }
}
