namespace SELVEREN.Common.Data
{
    using System;
    using System.Data;

    public static class DbDataHandler
    {
        /// <summary>
        /// Checks a DateTime to see if it's a valid DateTime for Sql Server
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/> value to validate</param>
        /// <returns>True if valid, false otherwise</returns>
        public static bool IsValidDateTime(DateTime dateTime)
        {
            // Upper bound is midnight at the start of 31 December 9999, so any later time on that
            // day is rejected.
            var endOfTime = new DateTime(9999, 12, 31);
            // 1753-01-01 is the earliest value the SQL Server datetime type accepts; earlier
            // dates, including default(DateTime), return false.
            var startOfTime = new DateTime(1753, 1, 1);
            return (dateTime >= startOfTime) && (dateTime <= endOfTime);
        }

        /// <summary>
        /// Gets a Boolean, or false if the field is null
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static bool GetBoolean(int ordinal, IDataRecord record)
        {
            // Short-circuits so a NULL field reads as false and GetBoolean is never called on it.
            return !record.IsDBNull(ordinal) && record.GetBoolean(ordinal);
        }

        /// <summary>
        /// Only exactly 1 is true; 2, -1 and other non-zero values are false. SQLite returns
        /// integer columns as long.
        /// </summary>
        public static bool GetBoolean(long value)
        {
            return value == 1;
        }

        public static bool GetBoolean(int value)
        {
            return value == 1;
        }

        /// <summary>
        /// A NULL field yields an empty array, not null, so callers can read Length without a null
        /// check.
        /// </summary>
        public static byte[] GetByteArray(int ordinal, IDataRecord record)
        {
            if (record.IsDBNull(ordinal))
            {
                return new byte[0];
            }
            // The as-cast yields null when the stored value is not a byte array, for example text
            // in a blob column.
            return record.GetValue(ordinal) as byte[];
        }

        /// <summary>
        /// Gets a DateTime, or the default DateTime if the field is null
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static DateTime GetDateTime(int ordinal, IDataRecord record)
        {
            if (!record.IsDBNull(ordinal))
            {
                return record.GetDateTime(ordinal);
            }
            // A NULL field yields DateTime.MinValue, which IsValidDateTime rejects.
            return new DateTime();
        }

        /// <summary>
        /// Gets the double.
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static double GetDouble(int ordinal, IDataRecord record)
        {
            if (!record.IsDBNull(ordinal))
            {
                return record.GetDouble(ordinal);
            }
            // NULL and a stored zero both read as 0; use GetNullableDouble to tell them apart.
            return 0;
        }

        /// <summary>
        /// Gets the short.
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static short GetInt16(int ordinal, IDataRecord record)
        {
            if (!record.IsDBNull(ordinal))
            {
                return record.GetInt16(ordinal);
            }
            return 0;
        }

        /// <summary>
        /// Gets the int.
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static int GetInt32(int ordinal, IDataRecord record)
        {
            if (!record.IsDBNull(ordinal))
            {
                return record.GetInt32(ordinal);
            }
            return 0;
        }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static Guid GetGuid(int ordinal, IDataRecord record)
        {
            if (!record.IsDBNull(ordinal))
            {
                return record.GetGuid(ordinal);
            }
            return Guid.Empty;
        }

        public static Guid? GetNullableGuid(int ordinal, IDataRecord record)
        {
            if (record.IsDBNull(ordinal))
            {
                return null;
            }
            return record.GetGuid(ordinal);
        }

        /// <summary>
        /// Gets the short.
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static short? GetNullableInt16(int ordinal, IDataRecord record)
        {
            if (record.IsDBNull(ordinal))
            {
                return null;
            }
            return record.GetInt16(ordinal);
        }

        /// <summary>
        /// Gets the int.
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static int? GetNullableInt32(int ordinal, IDataRecord record)
        {
            if (record.IsDBNull(ordinal))
            {
                return null;
            }
            return record.GetInt32(ordinal);
        }

        /// <summary>
        /// Gets the int.
        /// </summary>
        /// <param name="value">The value.</param>
        public static int? GetNullableInt32(object value)
        {
            // Only DBNull maps to null. A C# null goes to Convert.ToInt32, which returns 0.
            if (DBNull.Value == value)
            {
                return null;
            }
            // Convert.ToInt32 rounds fractional values to the nearest even integer and throws on
            // overflow.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="ordinal">The index of the field in the <see cref="IDataRecord"/> instance.</param>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        public static string GetString(int ordinal, IDataRecord record)
        {
            if (!record.IsDBNull(ordinal))
            {
                return record.GetString(ordinal);
            }
            return null;
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="value">The value.</param>
        public static string GetString(object value)
        {
            // Unlike GetString(int, IDataRecord), NULL gives an empty string here, not null.
            if (value == DBNull.Value)
            {
                return string.Empty;
            }
            // The direct cast throws InvalidCastException for any non-string value.
            return (string) value;
        }

        /// <summary>
        /// Gets the bool.
        /// </summary>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        /// <param name="fieldName">Name of the field.</param>
        public static bool? TryGetBoolean(string fieldName, IDataRecord record)
        {
            int ordinal;

            // TryGetOrdinal is in DataRecordExtensions. A missing column gives null, while a
            // NULL value in an existing column gives false.
            if (record.TryGetOrdinal(fieldName, out ordinal))
            {
                return GetBoolean(ordinal, record);
            }
            return null;
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="record">The <see cref="IDataRecord"/> instance.</param>
        /// <param name="fieldName">Name of the field.</param>
        public static string TryGetString(string fieldName, IDataRecord record)
        {
            int ordinal;

            // A missing column and a NULL value both give null, so callers cannot tell them apart.
            if (record.TryGetOrdinal(fieldName, out ordinal))
            {
                return GetString(ordinal, record);
            }
            return null;
        }

        /// <summary>
        /// Converts a nullable struct to an object if it has a value
        /// </summary>
        /// <typeparam name="T">The structure type to handle</typeparam>
        /// <param name="val">The value to convert</param>
        public static object UnwrapNullable<T>(T? val) where T : struct
        {
            // Boxes the value so it can be passed straight into command parameters that take
            // object.
            if (!val.HasValue)
            {
                return null;
            }
            return val.Value;
        }

        public static double? GetNullableDouble(int ordinal, IDataRecord record)
        {
            if (record.IsDBNull(ordinal))
            {
                return null;
            }
            return record.GetDouble(ordinal);
        }
    }
}
