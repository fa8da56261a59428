/*
 * Tests the SqlCe helpers in both the Data.SqlCe namespace and the older namespace aliased Old. It
 * checks connection and creation strings built from parameter objects, and quoting that a standard
 * connection string parser reads back correctly. It also checks table mappers that fill records
 * and read columns, and how the old attribute parser handles DBNull. The mapper schemas run
 * against an in-memory SQLite connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Reflection;
using SELVEREN.Common.Data.SqlCe;
using Xunit;
using Old = SELVEREN.Common.SqlCe;

namespace SELVEREN.Common.Tests.Data
{
    public class SqlCeTests
    {
        /// <summary>
        /// The caller's ISettableRecord: records each Set call by method name and ordinal.
        /// </summary>
        public class RecordingRecord : DispatchProxy
        {
            /// <summary>
            /// Each key is the method name followed by the ordinal, for example SetString0, and
            /// maps to the value passed.
            /// </summary>
            public readonly Dictionary<string, object> Calls = new Dictionary<string, object>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Each recorded call is taken to pass an ordinal and then a value; repeating a
                // name and ordinal keeps only the last value.
                Calls[targetMethod.Name + args[0]] = args[1];
                // The Set methods return nothing, so null is returned.
                return null;
            }
        }

        [Fact]
        public void ConnectionStringsHoldOnlyNonDefaultValuesInTheirSpacedForm()
        {
            // Default parameters produce an empty string; only values that differ from the
            // defaults are written.
            Assert.Equal(string.Empty, SqlCeConnectionStringFactory.GetSqlCeConnectionString(new SqlCeConnectionParameters()));
            // Keys use their spaced names and values are double-quoted, with each pair ending in a
            // semicolon; SqlCeFileMode.SharedRead is written under Mode as Shared Read.
            Assert.Equal("Data Source = \"a.sdf\";Max Buffer Size = \"1024\";Mode = \"Shared Read\";",
                SqlCeConnectionStringFactory.GetSqlCeConnectionString(new SqlCeConnectionParameters
                    { DataSource = "a.sdf", MaxBufferSize = 1024, FileMode = SqlCeFileMode.SharedRead }));
            // Each non-default key appears once in a creation string.
            Assert.Equal("Encryption Mode = \"PPC2003 Compatibility\";LCID = \"1033\";Data Source = \"new.sdf\";", SqlCeConnectionStringFactory.GetSqlCeCreationString(new SqlCeCreationParameters
                { DataSource = "new.sdf", EncryptionMode = SqlCeEncryptionMode.Ppc2003Compatibility, LocaleId = 1033 }));

            // In the old factory ReadWrite is left out, while ReadOnly adds Mode = "Read Only".
            Assert.Equal("Data Source = \"b.sdf\";", Old.SqlCeConnectionStringFactory.GetSqlCeConnectionString(new Old.SqlCeConnectionParameters("b.sdf", Old.SqlCeFileMode.ReadWrite)));
            Assert.Equal("Data Source = \"b.sdf\";Mode = \"Read Only\";", Old.SqlCeConnectionStringFactory.GetSqlCeConnectionString(new Old.SqlCeConnectionParameters("b.sdf", Old.SqlCeFileMode.ReadOnly)));
            // Here the old creation string ends with Mode = "Exclusive" even though no mode was
            // set on the parameters.
            var oldCreation = Old.SqlCeConnectionStringFactory.GetSqlCeCreationString(new Old.SqlCeCreationParameters("c.sdf") { EncryptionMode = Old.SqlCeEncryptionMode.EngineDefault, CaseSensitive = true });
            Assert.Equal("Encryption Mode = \"Engine Default\";Case Sensitive = \"True\";Data Source = \"c.sdf\";Mode = \"Exclusive\";", oldCreation);
        }

        [Fact]
        public void ConnectionStringsLeaveOutNullValuesAndReadBackQuotedValues()
        {
            // DbConnectionStringBuilder parses the generated string, which shows the quoting
            // survives semicolons and embedded double quotes.
            var builder = new DbConnectionStringBuilder
            {
                ConnectionString = SqlCeConnectionStringFactory.GetSqlCeConnectionString(new SqlCeConnectionParameters
                    { DataSource = "a;b.sdf", Password = "pa\"ss;word", TempPath = null })
            };
            Assert.Equal("pa\"ss;word", builder["Password"]);
            Assert.Equal("a;b.sdf", builder["Data Source"]);
            // TempPath set to null is left out entirely, so only two keys remain.
            Assert.Equal(2, builder.Count);

            // The old factory escapes a double quote by doubling it, and a null password is left
            // out.
            Assert.Equal("Data Source = \"b\"\".sdf\";", Old.SqlCeConnectionStringFactory.GetSqlCeConnectionString(
                new Old.SqlCeConnectionParameters("b\".sdf", Old.SqlCeFileMode.ReadWrite) { Password = null }));
        }

        [Fact]
        public void MappersFillThroughISettableRecordAndReadRecords()
        {
            // The proxy stands in for a record so that the exact Set calls can be compared.
            var settings = DispatchProxy.Create<ISettableRecord, RecordingRecord>();
            new SettingsTableMapper().FillRecord(settings, "Volume", 7);
            // SettingsTableMapper writes the name as a string at ordinal 0 and the value as an
            // Int32 at ordinal 1.
            Assert.Equal(new Dictionary<string, object> { ["SetString0"] = "Volume", ["SetInt321"] = 7 }, ((RecordingRecord)(object)settings).Calls);
            var strings = DispatchProxy.Create<ISettableRecord, RecordingRecord>();
            new StringDataTableMapper().FillRecord(strings, "text", null);
            // StringDataTableMapper writes the text at ordinal 1 and the null next id through
            // SetValue at ordinal 2; FillRecord sets nothing at ordinal 0.
            Assert.Equal(new Dictionary<string, object> { ["SetString1"] = "text", ["SetValue2"] = null }, ((RecordingRecord)(object)strings).Calls);

            // GetTableSchema returns the CREATE TABLE statement first and the statement naming the
            // primary key second.
            Assert.StartsWith("CREATE TABLE [" + SettingsTableMapper.TableName + "]", SettingsTableMapper.GetTableSchema()[0]);
            Assert.Contains(SettingsTableMapper.PrimaryKey, SettingsTableMapper.GetTableSchema()[1]);
            Assert.Contains(StringDataTableMapper.PrimaryKey, StringDataTableMapper.GetTableSchema()[1]);

            // The CREATE statements also run on SQLite, so the readers read the columns in schema order.
            using var connection = new SQLiteConnection("Data Source=:memory:");
            connection.Open();
            using var command = connection.CreateCommand();
            // One command runs both CREATE statements, the inserts and two SELECTs, which gives
            // two result sets to read in turn.
            command.CommandText = SettingsTableMapper.GetTableSchema()[0] + StringDataTableMapper.GetTableSchema()[0] +
                                  "INSERT INTO [Settings] VALUES ('Volume', NULL);INSERT INTO [StringData] VALUES (3, 'text', 4);" +
                                  "SELECT * FROM [Settings];SELECT * FROM [StringData];";
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read());
            // The Settings row has NULL in its second column, so GetStringDataId returns null.
            Assert.Null(new SettingsTableMapper().GetStringDataId(reader));
            // NextResult moves to the StringData result set.
            Assert.True(reader.NextResult() && reader.Read());
            var mapper = new StringDataTableMapper();
            Assert.Equal(3, mapper.GetId(reader));
            Assert.Equal("text", mapper.GetStringData(reader));
            Assert.Equal(4, mapper.GetNextId(reader));
        }

        [Fact]
        public void AttributeParserMapsDatabaseNullToItsFallback()
        {
            var parser = new Old.SqlCeAttributeParser();
            // DBNull maps to a fallback for each type: an empty string, zero, DateTime.MinValue,
            // an empty array, null for a Guid and false for a bool.
            Assert.Equal(string.Empty, parser.GetStringFromAttribute(DBNull.Value));
            Assert.Equal(0, parser.GetIntFromAttribute(DBNull.Value));
            Assert.Equal(0, parser.GetShortFromAttribute(DBNull.Value));
            Assert.Equal(0.0, parser.GetDoubleFromAttribute(DBNull.Value));
            Assert.Equal(DateTime.MinValue, parser.GetDateTimeFromAttribute(DBNull.Value));
            Assert.Empty(parser.GetByteArrayFromAttribute(DBNull.Value));
            Assert.Null(parser.GetGuidFromAttribute(DBNull.Value));
            Assert.False(parser.GetBooleanFromAttribute(DBNull.Value));

            Assert.Equal("a", parser.GetStringFromAttribute("a"));
            // A value that is not a string gives null here rather than an exception.
            Assert.Null(parser.GetStringFromAttribute(5));
            Assert.Equal(5, parser.GetIntFromAttribute(5));
            Assert.True(parser.GetBooleanFromAttribute(true));
            // Values are cast, not converted, so a boxed long is not accepted as an int.
            Assert.Throws<InvalidCastException>(() => parser.GetIntFromAttribute(5L));
        }
    }
}
