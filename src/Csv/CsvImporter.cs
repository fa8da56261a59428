using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// Used for extracting Comma Separated Value (CSV) files.
    /// </summary>
    public class CsvImporter
    {
        /// <summary>
        /// This is the part of the regular expression that is needed for accounting for fields
        /// that contain the field seperator as part of their data.
        ///
        /// It looks for a comma, but only one that has zero or an even number of double quotes
        /// after it.  Meaning that it cannot currently be between 2 double quotes.
        /// </summary>
        private const string CSV_REGEX_FORMAT = "{0}(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";

        /// <summary>
        /// Used for making single double quotes regular to the end user of our functions.
        /// </summary>
        private const char DOUBLE_QUOTE = '"';

        /// <summary>
        /// Our way of indicating two double quotes in a field without the CSV parser
        /// breaking out of the field.
        /// </summary>
        private const string DOUBLE_DOUBLE_QUOTE = "\"\"";

        /// <summary>
        /// With a comma separator, these expand to a quote followed by a comma (field closer) and a
        /// comma followed by a quote (field opener).
        /// </summary>
        private const string FIELD_CLOSER_FORMAT = "\"{0}";
        private const string FIELD_OPENER_FORMAT = "{0}\"";
        private readonly StreamReader _inputStreamReader;
        private readonly Regex _splitterRegex;
        private string _fieldCloser;
        private string _fieldOpener;



        /// <summary>
        ///     Initializes a new instance of the <see cref="CsvImporter" /> class.
        ///     Uses the local computer's defult list seperator as the field seperator.
        /// </summary>
        /// <param name="inputStreamReader">The input stream reader to read data from.</param>
        public CsvImporter(StreamReader inputStreamReader)
            : this(inputStreamReader, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CsvImporter" /> class.
        /// </summary>
        /// <param name="inputStreamReader">The input stream reader to read data from.</param>
        /// <param name="listSeperator">The character to use as the list seperator.</param>
        public CsvImporter(StreamReader inputStreamReader, string listSeperator)
        {
            if (inputStreamReader == null)
            {
                throw new ArgumentNullException("inputStreamReader");
            }
            if (string.IsNullOrEmpty(listSeperator))
            {
                throw new ArgumentException("The list seperator cannot be an empty string.", "listSeperator");
            }

            _inputStreamReader = inputStreamReader;
            ListSeperator = listSeperator;

            // The separator is escaped so characters such as | or . match literally. A separator
            // splits only when an even number of quotes follows it up to the end of the line, so
            // a,"b,c",d splits into a, "b,c" and d.
            _splitterRegex = new Regex(string.Format(CSV_REGEX_FORMAT, Regex.Escape(ListSeperator)));
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public string ListSeperator { get; private set; }

        /// <summary>
        ///     Extracts the csv into a <see cref="CsvPayload" />
        /// </summary>
        /// <returns>The payload that was extracted or null if there was no data.</returns>
        public CsvExtraction ExtractCsvPayload()
        {
            // Counts every physical line, blank lines included. The count seeks the base stream
            // back to the start, so the stream must support seeking.
            int totalRows = GetLineCount(_inputStreamReader);

            // lineNumber is 1-based and counts every physical line, including leading blank lines.
            // The first non-blank line is the header. If no non-blank line exists, the result is
            // null.
            int lineNumber = 0;
            string currentRow;
            while (string.IsNullOrEmpty(currentRow = _inputStreamReader.ReadLine()))
            {
                lineNumber++;
                if (_inputStreamReader.EndOfStream)
                {
                    return null;
                }
            }

            lineNumber++;
            // Header fields are unquoted as data fields are.
            var header = _splitterRegex.Split(currentRow).Select(CleanField).ToList();

            NotifyProgressChanged(lineNumber, totalRows);

            var payload = new CsvPayload(header);

            var parseErrors = new List<CsvParseError>();
            var rowInProgress = new StringBuilder();
            var rowInProgressLineNumbers = new List<int>();

            // Reading stops at the first blank line after the header as well as at end of stream.
            // Nothing below that blank line is read.
            bool inContinuation = false;
            while (!_inputStreamReader.EndOfStream &&
                   !string.IsNullOrEmpty(currentRow = _inputStreamReader.ReadLine()))
            {
                lineNumber++;
                string rowToProcess;
                // A quoted field opened on an earlier line. Lines are rejoined with AppendLine, so
                // the field keeps its line break. A field may span any number of lines.
                if (inContinuation)
                {
                    // We should be inside a pair or multiple pairs of fields that contain
                    // the list seperator
                    if (IsContinuation(currentRow))
                    {
                        rowInProgress.AppendLine();
                        rowInProgress.Append(currentRow);
                        rowInProgressLineNumbers.Add(lineNumber);
                        rowToProcess = rowInProgress.ToString();
                    }
                    else
                    {
                        // The next line did not close the open field. The buffered lines become
                        // one parse error listing all their line numbers, and the current line is
                        // parsed as a new row.
                        parseErrors.Add(new CsvParseError(rowInProgressLineNumbers,
                                                          rowInProgress.ToString(),
                                                          "The row is not a valid csv row"));
                        // The in progress row is malformed for some reason clear it and move on
                        rowInProgress.Length = 0;
                        rowInProgressLineNumbers = new List<int>();

                        inContinuation = false;
                        rowToProcess = currentRow;
                        NotifyProgressChanged(lineNumber, totalRows);
                    }
                }
                else
                {
                    rowToProcess = currentRow;
                }

                if (AllFieldsTerminate(rowToProcess))
                {
                    string[] fields = _splitterRegex.Split(rowToProcess);

                    // There is not any continuation
                    List<string> processedFields = new List<string>();
                    foreach (string field in fields)
                    {
                        processedFields.Add(CleanField(field));
                    }

                    payload.AddData(processedFields);

                    // A multi-line field just completed, so the buffer is cleared for the next
                    // row.
                    if (inContinuation)
                    {
                        rowInProgress.Length = 0;
                        rowInProgressLineNumbers = new List<int>();
                        inContinuation = false;
                    }

                    NotifyProgressChanged(lineNumber, totalRows);
                }
                else
                {
                    // A row whose last field stays open starts a continuation. When a continuation
                    // is already running, the joined text is already in rowInProgress, so nothing
                    // is appended here.
                    if (!inContinuation)
                    {
                        rowInProgress.Append(rowToProcess);
                        rowInProgressLineNumbers.Add(lineNumber);
                        inContinuation = true;
                    }
                }
            }

            // The input ended, or hit a blank line, while a field was still open. The buffered
            // lines are reported as an error and never added to the payload.
            if (inContinuation)
            {
                // The in progress row is malformed for some reason clear it and move on
                parseErrors.Add(new CsvParseError(rowInProgressLineNumbers,
                                                  rowInProgress.ToString(),
                                                  "The row is not a valid csv row"));

                rowInProgress.Length = 0;
            }

            return new CsvExtraction(payload, parseErrors);
        }

        private static string CleanField(string field)
        {
            string cleanField;
            // One pair of surrounding quotes is removed, then doubled quotes collapse:
            // "say ""hi""" becomes say "hi".
            if (field.Length > 0 && field[0] == DOUBLE_QUOTE && field[field.Length - 1] == DOUBLE_QUOTE)
            {
                cleanField = field.Substring(1, field.Length - 2);
            }
            else
            {
                cleanField = field;
            }

            return cleanField.Replace(DOUBLE_DOUBLE_QUOTE, DOUBLE_QUOTE.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Handlers run synchronously on the reading thread.
        /// </summary>
        private void NotifyProgressChanged(int rowsRead, int totalRows)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged.Invoke(this, new ProgressEventArgs(rowsRead, totalRows));
            }
        }

        private int GetLineCount(StreamReader streamReader)
        {
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            int totalRows = 0;
            while (!_inputStreamReader.EndOfStream)
            {
                _inputStreamReader.ReadLine();
                totalRows++;
            }

            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);

            // The reader skips a byte order mark only on its first read, so a mark at the start
            // is stepped over here, and the reader drops its buffer to read from this position.
            byte[] preamble = streamReader.CurrentEncoding.GetPreamble();
            var start = new byte[preamble.Length];
            if (streamReader.BaseStream.Read(start, 0, start.Length) != start.Length || !start.SequenceEqual(preamble))
            {
                streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            }
            streamReader.DiscardBufferedData();

            return totalRows;
        }

        /// <summary>
        /// Checks to see that all fields on a row are closed before the end of the row.
        /// </summary>
        /// <param name="row">The row to check.</param>
        /// <returns>True if all the fields are closed, false if not.</returns>
        private bool AllFieldsTerminate(string row)
        {
            // Only the last quote on the row is examined. The row counts as complete when it has
            // no quote, when that quote ends the row, or when the next character is the separator.
            // With ",": a,"b gives false and "b",c gives true. A separator longer than one
            // character never matches here.
            int index = row.LastIndexOf(DOUBLE_QUOTE);
            if (index == -1)
            {
                return true;
            }

            if (index == row.Length - 1)
            {
                return true;
            }

            if (row.Length - 1 != index)
            {
                if (row[index + 1].ToString(CultureInfo.InvariantCulture) == ListSeperator)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method checks to see whether the row has the opening double quote and the closing
        /// double quote for a field that contains the special field seperator character which is a special
        /// case for a field.
        /// </summary>
        /// <param name="row"></param>
        /// <returns>True if it is a continuation of this field, false if not.</returns>
        private bool IsContinuation(string row)
        {
            // The fields closer format looks something like this.
            // ", and so it needs to delimiter in it to make it a valid field.
            if (string.IsNullOrEmpty(_fieldCloser))
            {
                // The closer and opener are built once and cached. ListSeperator is set only in
                // the constructor, so the cache stays valid.
                _fieldCloser = string.Format(FIELD_CLOSER_FORMAT, ListSeperator);
            }

            // True when the line holds a quote followed by the separator, or ends with a quote,
            // and any separator followed by a quote comes after it. With ",": b",c and b" give
            // true and x,"y",z gives false.
            int index = row.IndexOf(_fieldCloser);
            if (index == -1 && row.EndsWith(DOUBLE_QUOTE))
            {
                index = row.Length - 1;
            }

            if (index == -1)
            {
                return false;
            }

            // This format looks something like this.
            // ,", and so therefore needs the list seperator as well.
            // This is to guarentee that we have a offically ended fields in our
            // data.
            if (string.IsNullOrEmpty(_fieldOpener))
            {
                _fieldOpener = string.Format(FIELD_OPENER_FORMAT, ListSeperator);
            }

            int nextIndex = row.IndexOf(_fieldOpener);

            if (nextIndex == -1)
            {
                return true;
            }

            if (nextIndex > index)
            {
                return true;
            }

            return false;
        }
    }
}
