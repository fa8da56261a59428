/*
 * Fills an in-memory SQLite table with one all-NULL row and one row of values, then checks
 * DbDataHandler's readers. By-ordinal getters for value types give the type's default for NULL,
 * nullable getters give null, and both give the stored value otherwise. Name-based TryGet readers
 * also cope with a column that does not exist.
 */
using System;
using System.Data.SQLite;
using SELVEREN.Common.Data;
using Xunit;

namespace SELVEREN.Common.Tests.Data
{
    public class DbDataHandlerTests
    {
        [Fact]
        public void ReadersGiveTheirNullRuleAndTheStoredValue()
        {
            var guid = Guid.NewGuid();
            var when = new DateTime(2024, 5, 6, 7, 8, 9);
            // An in-memory database lives only as long as this open connection.
            using var connection = new SQLiteConnection("Data Source=:memory:");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE T (B BOOLEAN, Bytes BLOB, D DATETIME, F DOUBLE, S SMALLINT, I INTEGER, G GUID, Txt TEXT);" +
                                  "INSERT INTO T VALUES (NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);" +
                                  "INSERT INTO T VALUES (@b, @bytes, @d, 1.5, 7, 8, @g, 'x');";
            command.Parameters.AddWithValue("@b", true);
            command.Parameters.AddWithValue("@bytes", new byte[] { 1, 2 });
            command.Parameters.AddWithValue("@d", when);
            command.Parameters.AddWithValue("@g", guid);
            // One ExecuteNonQuery runs all three statements; the parameters bind into the second
            // INSERT.
            command.ExecuteNonQuery();
            // Ordering by rowid makes the NULL row come first.
            command.CommandText = "SELECT * FROM T ORDER BY rowid;";
            using var reader = command.ExecuteReader();

            Assert.True(reader.Read());
            Assert.False(DbDataHandler.GetBoolean(0, reader));
            // NULL gives an empty array, not null.
            Assert.Empty(DbDataHandler.GetByteArray(1, reader));
            Assert.Equal(default(DateTime), DbDataHandler.GetDateTime(2, reader));
            Assert.Equal(0, DbDataHandler.GetDouble(3, reader));
            Assert.Null(DbDataHandler.GetNullableDouble(3, reader));
            Assert.Equal(0, DbDataHandler.GetInt16(4, reader));
            Assert.Null(DbDataHandler.GetNullableInt16(4, reader));
            Assert.Equal(0, DbDataHandler.GetInt32(5, reader));
            Assert.Null(DbDataHandler.GetNullableInt32(5, reader));
            Assert.Null(DbDataHandler.GetNullableInt32(reader.GetValue(5)));
            Assert.Equal(Guid.Empty, DbDataHandler.GetGuid(6, reader));
            Assert.Null(DbDataHandler.GetNullableGuid(6, reader));
            // GetString by ordinal gives null for NULL, while the object overload turns DBNull
            // into an empty string.
            Assert.Null(DbDataHandler.GetString(7, reader));
            Assert.Equal(string.Empty, DbDataHandler.GetString(reader.GetValue(7)));
            // For a NULL column TryGetBoolean gives false; for a missing column it gives null.
            Assert.False(DbDataHandler.TryGetBoolean("B", reader));
            Assert.Null(DbDataHandler.TryGetString("Txt", reader));

            Assert.True(reader.Read());
            Assert.True(DbDataHandler.GetBoolean(0, reader));
            Assert.Equal(new byte[] { 1, 2 }, DbDataHandler.GetByteArray(1, reader));
            // The DateTime and Guid written through parameters read back unchanged.
            Assert.Equal(when, DbDataHandler.GetDateTime(2, reader));
            Assert.Equal(1.5, DbDataHandler.GetNullableDouble(3, reader));
            Assert.Equal((short)7, DbDataHandler.GetNullableInt16(4, reader));
            Assert.Equal(8, DbDataHandler.GetNullableInt32(5, reader));
            Assert.Equal(guid, DbDataHandler.GetNullableGuid(6, reader));
            Assert.Equal("x", DbDataHandler.TryGetString("Txt", reader));

            Assert.False(reader.TryGetOrdinal("Missing", out var ordinal));
            // A missing column yields false with ordinal -1, and the TryGet readers then give null
            // instead of throwing.
            Assert.Equal(-1, ordinal);
            Assert.Null(DbDataHandler.TryGetBoolean("Missing", reader));
            Assert.Null(DbDataHandler.TryGetString("Missing", reader));
        }
    }
}
