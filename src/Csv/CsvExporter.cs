using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// Writes a CsvPayload to the StreamWriter, one line per row. Export runs on the calling
    /// thread, so Cancel must be called from another thread: it waits for the export loop to
    /// signal.
    /// </summary>
    public class CsvExporter
    {
        private const string DOUBLE_QUOTE = "\"";
        private const string DOUBLE_DOUBLE_QUOTE = "\"\"";
        private const string QUOTED_FIELD_FORMAT = "\"{0}\"";

        private readonly StreamWriter _outputStream;
        private bool _exporting;
        private ManualResetEvent _cancelEvent;

        /// <summary>
        ///     Initializes a new instance of the <see cref="CsvExporter" /> class.
        ///     This constructor uses <see cref="System.Globalization.TextInfo.ListSeparator" />
        ///     of <see cref="System.Globalization.CultureInfo.CurrentCulture" />
        ///     as the default delimiter between fields when generating a csv row.
        /// </summary>
        /// <param name="outputStream">The output stream to write all our data to.</param>
        public CsvExporter(StreamWriter outputStream)
            : this(outputStream, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CsvExporter" /> class.
        /// </summary>
        /// <param name="outputStream">The output stream to write all our data to.</param>
        /// <param name="separatorCharacter">
        ///     The character to use as the delimiter between fields when generating a csv row.
        /// </param>
        public CsvExporter(StreamWriter outputStream, string separatorCharacter)
        {
            // check null
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            // An empty separator would run fields together with nothing between them, so it is
            // rejected like null.
            if (string.IsNullOrEmpty(separatorCharacter))
            {
                throw new ArgumentNullException("separatorCharacter");
            }

            _outputStream = outputStream;
            ListSeperator = separatorCharacter;
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public string ListSeperator { get; private set; }

        /// <summary>
        ///     Takes the given payload and exports it as csv.
        ///     This method includes the header of the csv data.
        /// </summary>
        /// <param name="csvPayload">The csv object to export.</param>
        public void ExportCsvPayload(CsvPayload csvPayload)
        {
            ExportCsvPayload(csvPayload, true);
        }

        /// <summary>
        ///     Takes the given payload and exports it as csv.
        /// </summary>
        /// <param name="csvPayload">The csv object to export.</param>
        /// <param name="includeHeader">
        ///     If true, include the header of the CsvPayload in the export,
        ///     if false, do not include the header in the export.
        /// </param>
        public void ExportCsvPayload(CsvPayload csvPayload, bool includeHeader)
        {
            if (csvPayload == null)
            {
                throw new ArgumentNullException("csvPayload");
            }

            // The lock guards _exporting and _cancelEvent against Cancel. Each run gets a fresh
            // unsignalled event, so a signal from an earlier run cannot count as this run's
            // cancellation.
            lock (this)
            {
                _exporting = true;
                if (_cancelEvent != null)
                {
                    _cancelEvent.Dispose();
                }

                _cancelEvent = new ManualResetEvent(false);
            }

            try
            {
                if (includeHeader)
                {
                    string headerRow = GetDelimitedCsvRow(csvPayload.Header, ListSeperator);
                    _outputStream.WriteLine(headerRow);
                }

                // The row total is found up front for progress reporting. IList and ICollection
                // give Count directly; any other sequence is enumerated once here by Count() and
                // again by the loop below.
                int rowsCompleted = 0;
                int totalRows;
                var list = csvPayload.Data as System.Collections.Generic.IList<System.Collections.Generic.IList<string>>;
                if (list != null)
                {
                    totalRows = list.Count;
                }
                else
                {
                    var collection = csvPayload.Data as ICollection;
                    totalRows = collection != null ? collection.Count : csvPayload.Data.Count();
                }

                foreach (var dataRow in csvPayload.Data)
                {
                    // Cancellation is checked before each row. Cancel clears _exporting, and the
                    // loop sets the event so the waiting Cancel can return true. The break still
                    // reaches the Flush below, so rows already written are kept.
                    lock (this)
                    {
                        if (!_exporting)
                        {
                            if (_cancelEvent != null)
                            {
                                _cancelEvent.Set();
                            }
                            break;
                        }
                  
                    }

                    // Progress is raised before the row is written and counts null rows too, so
                    // completed still reaches totalRows. A null row writes nothing, not even an
                    // empty line.
                    rowsCompleted++;
                    NotifyProgressChanged(rowsCompleted, totalRows);
                    if (dataRow != null)
                    {
                        string dataRowString = GetDelimitedCsvRow(dataRow, ListSeperator);
                        _outputStream.WriteLine(dataRowString);
                    }
                }
                _outputStream.Flush();
            }
            finally
            {
                // This runs even when a write throws, so a later Cancel returns false at once
                // instead of waiting for a signal. A Cancel that already cleared _exporting waits
                // on the event and disposes it itself.
                lock (this)
                {
                    if (_exporting && _cancelEvent != null)
                    {
                        _cancelEvent.Dispose();
                    }
                    _exporting = false;
                }
            }
        }

        /// <summary>
        /// Returns true only if the export loop saw the request and signalled within timeout
        /// milliseconds (default 5000). Returns false when no export is running or the wait ran
        /// out. The check happens once per row, so a slow ProgressChanged handler delays it.
        /// </summary>
        public bool Cancel(int timeout = 5000)
        {
            // The flag and the event are taken under the lock, so only one Cancel waits on an
            // export's event, and the export's end leaves that event to it.
            ManualResetEvent cancelEvent = null;
            lock (this)
            {
                if (_exporting)
                {
                    _exporting = false;
                    cancelEvent = _cancelEvent;
                }
            }
            if (cancelEvent != null)
            {
                bool cancelled = cancelEvent.WaitOne(timeout);
                lock (this)
                {
                    cancelEvent.Dispose();
                    if (_cancelEvent == cancelEvent)
                    {
                        _cancelEvent = null;
                    }
                }
                return cancelled;
            }
            return false;
        }

        /// <summary>
        /// Handlers run synchronously on the exporting thread, once per row.
        /// </summary>
        private void NotifyProgressChanged(int completed, int total)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressEventArgs(completed, total));
            }
        }

        /// <summary>
        ///     Takes the passed in data and converts it to a CSV string using the
        ///     current cultures list separator as the seperator.
        /// </summary>
        /// <param name="data">The data to convert to csv format.</param>
        /// <returns>The data in csv format.</returns>
        public static string GetDelimitedCsvRow(IList<string> data)
        {
            return
                GetDelimitedCsvRow(data, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
        }

        /// <summary>
        ///     Takes the passed in data and converts it to a CSV string.
        /// </summary>
        /// <param name="data">The data to convert to csv format.</param>
        /// <param name="seperator">
        ///     The character to use while concatenating the fields when
        ///     generating the csv row.
        /// </param>
        /// <returns>The data in csv format.</returns>
        public static string GetDelimitedCsvRow(IList<string> data, string seperator)
        {
            // The separator goes only between fields, never at the end: with ",", ["a","b","c"]
            // gives a,b,c. data must hold at least one field, because the last field is read by
            // index.
            var output = new StringBuilder();
            for (int i = 0; i < data.Count - 1; i++)
            {
                string cleanField = GetCleanCsvField(data[i], seperator);
                output.Append(cleanField);

                // Add the delimiter to the current field
                output.Append(seperator);
            }

            string lastCleanfield = GetCleanCsvField(data[data.Count - 1], seperator);
            output.Append(lastCleanfield);

            return output.ToString();
        }

        /// <summary>
        ///     Takes the passed in data and converts it to a CSV with any special formating
        ///     rules applied such as enclosing fields with a field with special characters in double quotes,
        ///     or changing double quotes to two double quotes. The current cultures list separator
        ///     will be used as the delimiter.
        /// </summary>
        /// <param name="field">The data to convert to csv format.</param>
        /// <returns>The data in csv format.</returns>
        public static string GetCleanCsvField(string field)
        {
            return GetCleanCsvField(field, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
        }

    
        /// <summary>
        ///     Takes the passed in data and converts it to a CSV with any special formating
        ///     rules applied such as enclosing fields with a field with special characters in double quotes,
        ///     or changing double quotes to two double quotes.
        /// </summary>
        /// <param name="field">The data to convert to csv format.</param>
        /// <param name="seperator">
        ///     The character to use while concatenating the fields when
        ///     generating the csv row that also must be checked for such fields that contain it.
        /// </param>
        /// <returns>The data in csv format.</returns>
        public static string GetCleanCsvField(string field, string seperator)
        {
            // A null field is written the same way as an empty one.
            if (field == null)
            {
                field = string.Empty;
            }

            // An empty field is written as two quote characters, never as nothing.
            if (field.Length == 0)
            {
                return DOUBLE_DOUBLE_QUOTE;
            }

            string cleanField = field;
            bool special = false;

            // Replace all double quotes 
            // with two double quotes. 
            if (cleanField.Contains(DOUBLE_QUOTE))
            {
                cleanField = cleanField.Replace(DOUBLE_QUOTE, DOUBLE_DOUBLE_QUOTE);
                special = true;
            }

            // Checks if the field contains a special
            // character or begins or end with a space
            if (!special)
            {
                special = cleanField.Contains(seperator) || cleanField.IndexOfAny(new[] { '\r', '\n' }) != -1 ||
                          cleanField[0] == ' ' || cleanField[cleanField.Length - 1] == ' ';
            }

            // Checks if the field is a special field
            // and if so encloses it within double quotes
            if (special)
            {
                cleanField = string.Format(QUOTED_FIELD_FORMAT, cleanField);
            }

            return cleanField;
        }
    }
}
