/*
 * Extension helpers for SQL Server Compact result sets and updatable records. One pair looks up a
 * column ordinal and reports a missing column as -1 instead of throwing. The other pair writes a
 * DateTime only when it lies within the inclusive range set by the two fields. Each helper has a
 * SqlCeResultSet form and a SqlCeUpdatableRecord form with the same logic.
 */
using System;
using System.Data.SqlServerCe;

namespace SELVEREN.Common.SqlCe
{
    public static class SqlCeExtensionMethods
    {
        #region Constants and Fields

        /// <summary>
        /// This is midnight, so any later time on 31 Dec 9999, such as 12:00, is out of range.
        /// </summary>
        private static readonly DateTime MaxDateTime = new DateTime(9999, 12, 31);

        /// <summary>
        /// 1753-01-01 00:00 passes, while 1752-12-31 and DateTime.MinValue are rejected.
        /// </summary>
        private static readonly DateTime MinDateTime = new DateTime(1753, 1, 1);

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns -1 only when GetOrdinal throws IndexOutOfRangeException, so callers must check
        /// for -1 before using the result as an ordinal.
        /// </summary>
        public static int GetOrdinalSafe(this SqlCeResultSet resultSet, string columName)
        {
            try
            {
                return resultSet.GetOrdinal(columName);
            }
            catch (IndexOutOfRangeException)
            {
                return -1;
            }
        }

        public static int GetOrdinalSafe(this SqlCeUpdatableRecord updatableRecord, string columName)
        {
            try
            {
                return updatableRecord.GetOrdinal(columName);
            }
            catch (IndexOutOfRangeException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Out-of-range values are skipped silently: the column keeps its previous value and no
        /// exception is raised.
        /// </summary>
        public static void SetDateTimeSafe(this SqlCeResultSet resultSet, int ordinal, DateTime dateTime)
        {
            if (IsDateTimeValid(dateTime))
            {
                resultSet.SetDateTime(ordinal, dateTime);
            }
        }

        public static void SetDateTimeSafe(this SqlCeUpdatableRecord updatableRecord, int ordinal, DateTime dateTime)
        {
            if (IsDateTimeValid(dateTime))
            {
                updatableRecord.SetDateTime(ordinal, dateTime);
            }
        }

        #endregion

        #region Methods

        private static bool IsDateTimeValid(DateTime dateTime)
        {
            return dateTime >= MinDateTime && dateTime <= MaxDateTime;
        }

        #endregion
    }
}
