/*
 * Lets callers write column values through one setter interface, whether the target is a
 * SqlCeResultSet row or a standalone SqlCeUpdatableRecord. Each constructor stores one of the two
 * targets and leaves the other field null, so each setter's pair of null checks forwards the call
 * only to the wrapped object. Arguments pass through unchanged except in SetString, which turns
 * null and empty strings into a SetValue call with null. Moving the result set to a row and
 * inserting or updating it are left to the caller.
 */
using System;
using System.Data.SqlServerCe;

namespace SELVEREN.Common.SqlCe
{
    public class SettableRecord : ISettableRecord
    {
        /// <summary>
        /// Only one of these two readonly fields is non-null in an instance, because each
        /// constructor assigns one of them and leaves the other unset.
        /// </summary>
        private readonly SqlCeResultSet _resultSet;
        private readonly SqlCeUpdatableRecord _updatableRecord;

        /// <summary>
        /// Null is rejected here so a missing target fails at once. If both fields were null, every
        /// setter would skip both branches and do nothing without any error.
        /// </summary>
        public SettableRecord(SqlCeResultSet resultSet)
        {
            if (resultSet == null)
            {
                throw new ArgumentNullException("resultSet");                
            }

            _resultSet = resultSet;
        }

        public SettableRecord(SqlCeUpdatableRecord updatableRecord)
        {
            if (updatableRecord == null)
            {
                throw new ArgumentNullException("updatableRecord");
            }

            _updatableRecord = updatableRecord;
        }

        /// <summary>
        /// Every setter has this shape. The two checks are independent, but only the branch for the
        /// wrapped target runs, since the other field is null.
        /// </summary>
        public void SetBoolean(int ordinal, bool value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetBoolean(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetBoolean(ordinal, value);
            }
        }

        public void SetByte(int ordinal, byte value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetByte(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetByte(ordinal, value);
            }
        }

        /// <summary>
        /// dataIndex is the offset within the column's data, while bufferIndex and length choose
        /// the slice of buffer to copy. All of them are forwarded as given, so any range checking
        /// is left to the wrapped object.
        /// </summary>
        public void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
            }

            if (_resultSet != null)
            {
                _resultSet.SetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
            }
        }

        public void SetChar(int ordinal, char value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetChar(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetChar(ordinal, value);
            }
        }

        public void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetChars(ordinal, dataIndex, buffer, bufferIndex, length);
            }

            if (_resultSet != null)
            {
                _resultSet.SetChars(ordinal, dataIndex, buffer, bufferIndex, length);
            }
        }

        public void SetDateTime(int ordinal, DateTime value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDateTime(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetDateTime(ordinal, value);
            }
        }

        public void SetDecimal(int ordinal, decimal value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDecimal(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetDecimal(ordinal, value);
            }
        }

        /// <summary>
        /// No value is passed, so the wrapped object decides what default the column receives.
        /// </summary>
        public void SetDefault(int ordinal)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDefault(ordinal);
            }

            if (_resultSet != null)
            {
                _resultSet.SetDefault(ordinal);
            }
        }

        public void SetDouble(int ordinal, double value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetDouble(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetDouble(ordinal, value);
            }
        }

        public void SetFloat(int ordinal, float value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetFloat(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetFloat(ordinal, value);
            }
        }

        public void SetGuid(int ordinal, Guid value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetGuid(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetGuid(ordinal, value);
            }
        }

        public void SetInt16(int ordinal, short value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetInt16(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetInt16(ordinal, value);
            }
        }

        public void SetInt32(int ordinal, int value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetInt32(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetInt32(ordinal, value);
            }
        }

        public void SetInt64(int ordinal, long value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetInt64(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetInt64(ordinal, value);
            }
        }

        /// <summary>
        /// Null and the empty string are both written with SetValue(ordinal, null) instead of
        /// SetString, so this method never stores an empty string. For example, SetString(2, "")
        /// and SetString(2, null) write the same thing, while SetString(2, "a") goes to SetString.
        /// </summary>
        public void SetString(int ordinal, string value)
        {
            if (_updatableRecord != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    _updatableRecord.SetValue(ordinal, null);
                }
                else
                {
                    _updatableRecord.SetString(ordinal, value);
                }
            }

            if (_resultSet != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    _resultSet.SetValue(ordinal, null);
                }
                else
                {
                    _resultSet.SetString(ordinal, value);
                }
            }
        }

        public void SetValue(int ordinal, object value)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetValue(ordinal, value);
            }

            if (_resultSet != null)
            {
                _resultSet.SetValue(ordinal, value);
            }
        }

        /// <summary>
        /// The array is forwarded whole, so matching its order and length to the columns is left to
        /// the wrapped object.
        /// </summary>
        public void SetValues(object[] values)
        {
            if (_updatableRecord != null)
            {
                _updatableRecord.SetValues(values);
            }

            if (_resultSet != null)
            {
                _resultSet.SetValues(values);
            }
        }
    }
}
