/*
 * Adds extension methods that wrap a SqlCeResultSet or a SqlCeUpdatableRecord in a SettableRecord;
 * a null receiver still reaches the constructor and throws ArgumentNullException.
 */
using  System.Data.SqlServerCe;

namespace SELVEREN.Common.SqlCe
{
    public static class SettableRecordExtensions
    {
        public static SettableRecord ToSettableRecord(this SqlCeResultSet resultSet)
        {
            return new SettableRecord(resultSet);
        }

        public static SettableRecord ToSettableRecord(this SqlCeUpdatableRecord updatableRecord)
        {
            return new SettableRecord(updatableRecord);
        }
    }
}
