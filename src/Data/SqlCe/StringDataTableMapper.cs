/*
 * Reads and writes rows of the StringData table by fixed column positions: Id at 0, Data at 1 and
 * NextId at 2, the same order as the CREATE TABLE in GetTableSchema. Reads go through
 * DbDataHandler, and writes go through ISettableRecord.
 */
using System.Collections.Generic;
using System.Data;

namespace SELVEREN.Common.Data.SqlCe
{
    public class StringDataTableMapper
    {
        public static readonly string PrimaryKey = "PK_StringData_Id";
        public static readonly string TableName = "StringData";
        
        // ReSharper disable InconsistentNaming
#pragma warning disable 169
        private const int DataOrdinal = 1;
        /// <summary>
        /// These ordinals must follow the column order in GetTableSchema; a reordered column would
        /// silently shift every accessor.
        /// </summary>
        private const int IdOrdinal = 0;
        private const int NextIdOrdinal = 2;
#pragma warning restore 169
        // ReSharper restore InconsistentNaming

        public string GetStringData(IDataRecord record)
        {
            return DbDataHandler.GetString(DataOrdinal, record);
        }

        /// <summary>
        /// Id is never written because the column is IDENTITY and the engine assigns it.
        /// </summary>
        public void FillRecord(ISettableRecord record, string value, int? nextId)
        {
            record.SetString(DataOrdinal, value);
            if (nextId == null)
            {
                // A null NextId goes through SetValue because SetInt32 cannot carry null.
                record.SetValue(NextIdOrdinal, null);
            }
            else
            {
                record.SetInt32(NextIdOrdinal, nextId.Value);
            }
        }

        public int? GetNextId(IDataReader record)
        {
            return DbDataHandler.GetNullableInt32(NextIdOrdinal, record);
        }

        public int GetId(IDataRecord record)
        {
            return DbDataHandler.GetInt32(IdOrdinal, record);
        }

        public static IList<string> GetTableSchema()
        {
            // The order matters: the ALTER adds the constraint named by PrimaryKey and needs the
            // table to exist first. The list can be fed straight to LoadSchema.
            return new List<string>
            {
                @"CREATE TABLE [StringData] ([Id] integer IDENTITY NOT NULL, [Data] nvarchar(200) NULL, [NextId] integer NULL);",
                @"ALTER TABLE [StringData] ADD CONSTRAINT [PK_StringData_Id] PRIMARY KEY ([Id]);"
            };
        }
    }
}
