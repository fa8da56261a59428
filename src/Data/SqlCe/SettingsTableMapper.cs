using System.Collections.Generic;
using System.Data;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// This class assists in the mapping of a generic common settings DB table.
    /// </summary>
    public class SettingsTableMapper
    {
        #region Public static fields

        /// <summary>
        /// The primary key
        /// </summary>
        public static readonly string PrimaryKey = "PK_Settings_Name";

        /// <summary>
        /// The table name
        /// </summary>
        public static readonly string TableName = "Settings";

        #endregion

        #region Private constant fields

        /// <summary>
        /// These ordinals follow the column order in GetTableSchema: Name first, then StringDataId.
        /// Changing the schema requires changing these values too.
        /// </summary>
        private const int NameOrdinal = 0;
        private const int StringDataIdOrdinal = 1;

        #endregion

        #region Public methods

        /// <summary>
        /// Fills the record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="name">The name.</param>
        /// <param name="stringId">The string id.</param>
        public void FillRecord(ISettableRecord record, string name, int? stringId)
        {
            record.SetString(NameOrdinal, name);

            // A null stringId is written as a null field value, which the nullable StringDataId
            // column allows.
            if (stringId != null)
                record.SetInt32(StringDataIdOrdinal, stringId.Value);
            else
                record.SetValue(StringDataIdOrdinal, null);
        }

        /// <summary>
        /// Gets the string data id from the specified <see cref="IDataRecord" />.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public int? GetStringDataId(IDataRecord record)
        {
            return DbDataHandler.GetNullableInt32(StringDataIdOrdinal, record);
        }

        /// <summary>
        /// Gets the table schema.
        /// </summary>
        /// <returns></returns>
        public static IList<string> GetTableSchema()
        {
            return new List<string>
            {
                "CREATE TABLE [Settings] ([Name] nvarchar(125) NOT NULL, [StringDataId] integer NULL);",
                "ALTER TABLE [Settings] ADD CONSTRAINT [PK_Settings_Name] PRIMARY KEY ([Name]);",
                "ALTER TABLE [Settings] ADD CONSTRAINT [FK_Settings_StringDataId] FOREIGN KEY ([StringDataId]) REFERENCES [StringData]([Id]) ON DELETE CASCADE ON UPDATE CASCADE;"
            };
        }

        #endregion
    }
}
