using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// A header plus rows. Rows can be appended only when Data is a list. That always holds after
    /// the header-only constructor; with the other constructor it holds only if the caller passed
    /// an IList.
    /// </summary>
    public class CsvPayload
    {
        private readonly IList<string> _header;
        private readonly IEnumerable<IList<string>> _data;

        /// <summary>
        ///     Initializes a new instance of the <see cref="CsvPayload" /> class with the given header.
        /// </summary>
        /// <param name="header">The header of the payload.</param>
        public CsvPayload(IList<string> header)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            // The header list is kept by reference, not copied, so later changes by the caller
            // show through Header.
            _header = header;
            _data = new List<IList<string>>();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CsvPayload" /> class with the given header and data.
        /// </summary>
        /// <param name="header">The header of the payload.</param>
        /// <param name="data">The data for the payload.</param>
        public CsvPayload(IList<string> header, IEnumerable<IList<string>> data)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            _header = header;
            // data may be null. Data then returns null, and AddData throws
            // InvalidOperationException.
            _data = data;
        }

        /// <summary>
        ///     Gets an <see cref="IList&lt;String&gt;" /> representation
        ///     of the header of the payload.
        /// </summary>
        public ReadOnlyCollection<string> Header
        {
            // Each call returns a new read-only wrapper over the same list.
            get { return new ReadOnlyCollection<string>(_header); }
        }

        /// <summary>
        ///     Gets an <see cref="IList&lt;T&gt;" /> representation of the data in the payload.
        /// </summary>
        public IEnumerable<IList<string>> Data
        {
            get { return _data; }
        }

        /// <summary>
        ///     Used for adding data to the payload.  Can only be used if the data enumerable
        ///     is a list which it will be cast to.
        /// </summary>
        public void AddData(IList<string> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var dataAsList = _data as IList<IList<string>>;
            if (dataAsList != null)
            {
                dataAsList.Add(data);
            }
            else
            {
                throw new InvalidOperationException(string.Format("The data {0} is not a list so AddData cannot be used",
                                                                  data));
            }
        }
    }
}
