using System;
using System.Data;
using System.Data.SqlServerCe;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// This class implements the <see cref="ISettableRecord"/> interface for all SQl CE objects that can be mapped to the interface.
    /// </summary>
    public class SettableRecord : ISettableRecord
    {
        #region Private readonly members

        /// <summary>
        /// Only one of these two fields is set, depending on which constructor ran. Each setter
        /// forwards to whichever one is not null.
        /// </summary>
        private readonly SqlCeResultSet _resultSet;
        private readonly SqlCeUpdatableRecord _updatableRecord;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SettableRecord"/> class.
        /// </summary>
        /// <param name="resultSet">The result set.</param>
        /// <exception cref="System.ArgumentNullException">resultSet</exception>
        public SettableRecord(SqlCeResultSet resultSet)
        {
            if (resultSet == null)
                throw new ArgumentNullException("resultSet");

            _resultSet = resultSet;
            // Record exposes the wrapped object as an IDataRecord for reading ordinals and values.
            Record = resultSet;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettableRecord" /> class.
        /// </summary>
        /// <param name="updatableRecord">The updatable record.</param>
        /// <exception cref="System.ArgumentNullException">updatableRecord</exception>
        public SettableRecord(SqlCeUpdatableRecord updatableRecord)
        {
            if (updatableRecord == null)
                throw new ArgumentNullException("updatableRecord");

            _updatableRecord = updatableRecord;
            Record = updatableRecord;
        }
        
        #region ISettableRecord

        /// <summary>
        /// Gets the record.
        /// </summary>
        public IDataRecord Record { get; private set; }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetBoolean(int ordinal, bool value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetBoolean(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetBoolean(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetByte(int ordinal, byte value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetByte(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetByte(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="dataIndex">Index of the data.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferIndex">Index of the buffer.</param>
        /// <param name="length">The length.</param>
        public void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetBytes(ordinal, dataIndex, buffer, bufferIndex, length);

            if (_resultSet != null)
                _resultSet.SetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetChar(int ordinal, char value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetChar(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetChar(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="dataIndex">Index of the data.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferIndex">Index of the buffer.</param>
        /// <param name="length">The length.</param>
        public void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetChars(ordinal, dataIndex, buffer, bufferIndex, length);

            if (_resultSet != null)
                _resultSet.SetChars(ordinal, dataIndex, buffer, bufferIndex, length);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetDateTime(int ordinal, DateTime value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetDateTime(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetDateTime(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetDecimal(int ordinal, decimal value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetDecimal(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetDecimal(ordinal, value);
        }

        /// <summary>
        /// Sets the field value at the specified ordinal to its default value.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        public void SetDefault(int ordinal)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetDefault(ordinal);

            if (_resultSet != null)
                _resultSet.SetDefault(ordinal);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetDouble(int ordinal, double value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetDouble(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetDouble(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetFloat(int ordinal, float value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetFloat(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetFloat(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetGuid(int ordinal, Guid value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetGuid(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetGuid(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetInt16(int ordinal, short value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetInt16(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetInt16(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetInt32(int ordinal, int value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetInt32(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetInt32(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetInt64(int ordinal, long value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetInt64(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetInt64(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetString(int ordinal, string value)
        {
            if (_updatableRecord != null)
            {
                // Null and empty strings are both stored as a null field value, so an empty string
                // cannot be written through this method.
                if (string.IsNullOrEmpty(value))
                    _updatableRecord.SetValue(ordinal, null);
                else
                    _updatableRecord.SetString(ordinal, value);
            }

            if (_resultSet != null)
            {
                if (string.IsNullOrEmpty(value))
                    _resultSet.SetValue(ordinal, null);
                else
                    _resultSet.SetString(ordinal, value);
            }
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="ordinal">The ordinal.</param>
        /// <param name="value">The value.</param>
        public void SetValue(int ordinal, object value)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetValue(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetValue(ordinal, value);
        }

        /// <summary>
        /// Sets the specified value at the ordinal specified in this record.
        /// </summary>
        /// <param name="values">The values.</param>
        public void SetValues(object[] values)
        {
            if (_updatableRecord != null)
                _updatableRecord.SetValues(values);

            if (_resultSet != null)
                _resultSet.SetValues(values);
        }

        public bool TrySetBoolean(string fieldName, bool value)
        {
            var ordinal = 0;
            var found = false;

            // Looks up the field ordinal by name on whichever object is wrapped. The result of the
            // last lookup that ran decides the outcome.
            if (_updatableRecord != null)
                found = _updatableRecord.TryGetOrdinal(fieldName, out ordinal);

            if (_resultSet != null)
                found = _resultSet.TryGetOrdinal(fieldName, out ordinal);

            // A name that is not found returns false and sets nothing.
            if (!found)
                return false;

            if (_updatableRecord != null)
                _updatableRecord.SetBoolean(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetBoolean(ordinal, value);

            return true;
        }

        public bool TrySetInt16(string fieldName, short value)
        {
            var ordinal = 0;
            var found = false;

            if (_updatableRecord != null)
                found = _updatableRecord.TryGetOrdinal(fieldName, out ordinal);

            if (_resultSet != null)
                found = _resultSet.TryGetOrdinal(fieldName, out ordinal);

            if (!found)
                return false;

            if (_updatableRecord != null)
                _updatableRecord.SetInt16(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetInt16(ordinal, value);

            return true;
        }

        public bool TrySetString(string fieldName, string value)
        {
            var ordinal = 0;
            var found = false;

            if (_updatableRecord != null)
                found = _updatableRecord.TryGetOrdinal(fieldName, out ordinal);

            if (_resultSet != null)
                found = _resultSet.TryGetOrdinal(fieldName, out ordinal);

            if (!found)
                return false;

            // Unlike SetString, this passes the string straight through, so null or empty is not
            // turned into a null field value.
            if (_updatableRecord != null)
                _updatableRecord.SetString(ordinal, value);

            if (_resultSet != null)
                _resultSet.SetString(ordinal, value);

            return true;
        }

        #endregion
    }
}
