using System;
using System.Data;
using System.Data.SqlServerCe;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// This class provides convenience extension methods for Sql CE classes.
    /// </summary>
    public static class SettableRecordExtensions
    {
        #region SqlCeResultSet

        /// <summary>
        /// Converts the <see cref="SqlCeResultSet"/> instance to a <see cref="ISettableRecord"/>.
        /// </summary>
        /// <param name="resultSet">The result set.</param>
        /// <returns></returns>
        public static SettableRecord ToSettableRecord(this SqlCeResultSet resultSet)
        {
            return new SettableRecord(resultSet);
        }

        #endregion

        #region SqlCeUpdatableRecord

        /// <summary>
        /// Converts the <see cref="SqlCeUpdatableRecord"/> instance to a <see cref="ISettableRecord"/>.
        /// </summary>
        /// <param name="updatableRecord">The updatable record.</param>
        /// <returns></returns>
        public static SettableRecord ToSettableRecord(this SqlCeUpdatableRecord updatableRecord)
        {
            return new SettableRecord(updatableRecord);
        }

        #endregion

        #region Common

        /// <summary>
        /// Determines if the specified <see cref="IDataRecord" /> has a field with the specified name.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="columName">Name of the colum.</param>
        /// <param name="ordinal">The ordinal.</param>
        /// <returns></returns>
        public static bool TryGetOrdinal(this ISettableRecord record, string columName, out int ordinal)
        {
            // GetOrdinal signals an unknown name with IndexOutOfRangeException. It is turned into
            // false with ordinal -1, and any other exception still propagates.
            try
            {
                ordinal = record.Record.GetOrdinal(columName);
                return true;
            }
            catch (IndexOutOfRangeException)
            {
                ordinal = -1;
                return false;
            }
        }

        #endregion
    }
}
