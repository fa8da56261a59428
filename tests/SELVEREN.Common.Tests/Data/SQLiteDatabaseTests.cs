/*
 * Exercises SQLiteDatabase through the TestDatabase subclass. It covers file creation with a
 * schema by SQLiteDatabaseCreator, the open and close lifecycle with its events, transactions that
 * commit or roll back, ClearTable and Compact, disposal, and the check for a nonexistent file. The
 * Count and Insert helpers run raw SQL through GetTextCommand, which works only while the database
 * is open. Each test keeps its files in a disposable TempDirectory.
 */
using System;
using System.Data.SQLite;
using System.IO;
using SELVEREN.Common.Data;
using SELVEREN.Common.Data.SQLite;
using SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Common.Tests.Data
{
    public class SQLiteDatabaseTests
    {
        /// <summary>
        /// These are the schema statements passed to the creator; the second entry is whitespace
        /// only, and creation still succeeds with it.
        /// </summary>
        private static readonly string[] Schema = { "CREATE TABLE Item (Id INTEGER PRIMARY KEY, Data BLOB);", " " };

        private static long Count(TestDatabase db)
        {
            using (var command = db.GetTextCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM Item;";
                // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The command joins the given transaction; the tests pass null when the transaction was
        /// started through the parameterless Database overload, and that overload still rolls the
        /// rows back.
        /// </summary>
        private static void Insert(SQLiteTransaction transaction, TestDatabase db, int rows)
        {
            using (var command = db.GetTextCommand())
            {
                command.Transaction = transaction;
                // randomblob(4096) gives each row 4096 bytes, so 100 rows make the file large
                // enough for the compaction check to see a tenfold shrink.
                command.CommandText = "INSERT INTO Item (Data) VALUES (randomblob(4096));";
                for (var i = 0; i < rows; i++)
                    command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void CreatorMakesTheFileLoadsTheSchemaAndReturnsTheDatabase()
        {
            using var temp = TempDirectory.Create();
            string typed = temp.GetFile("db"), plain = temp.GetFile("db");

            // The generic overload returns the database typed as TestDatabase but not yet open, so
            // Open is needed before HasTable.
            using (var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(typed, Schema))
            {
                Assert.Equal(typed, db.FileName);
                db.Open();
                Assert.True(db.HasTable("Item"));
            }

            // The non-generic overload only creates the file; the test then wraps it with the
            // TestDatabase constructor.
            new SQLiteDatabaseCreator().CreateDatabase(plain, Schema);
            using (var db = new TestDatabase(plain))
            {
                db.Open();
                Assert.True(db.HasTable("Item"));
                Assert.False(db.HasTable("Missing"));
            }

            // ":memory:" names no file: the open database takes a schema on its own connection.
            using (var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(":memory:", Schema))
            {
                Assert.False(File.Exists(":memory:"));
                db.Open();
                // LoadSchema also works on an already open database, adding tables to it.
                db.LoadSchema(new[] { "CREATE TABLE Other (Id INTEGER);" });
                Assert.True(db.HasTable("Other"));
            }
        }

        [Fact]
        public void OpenTransactionsCompactClearCloseAndDispose()
        {
            using var temp = TempDirectory.Create();
            string file = temp.GetFile("db");
            var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(file, Schema);
            int opened = 0, closed = 0;
            db.Opened += (s, e) => opened++;
            db.Closed += (s, e) => closed++;

            // Before Open there is no connection, so asking for a command throws.
            Assert.Throws<InvalidOperationException>(() => db.GetTextCommand());
            db.Open();
            // Opened is raised once for this Open call.
            Assert.Equal(1, opened);

            db.ExecuteInTransaction(t => Insert(t, db, 100));
            // The exception thrown inside the delegate propagates out of ExecuteInTransaction, and
            // the five inserted rows are rolled back, leaving the count at 100.
            Assert.Throws<InvalidDataException>(() => db.ExecuteInTransaction(t =>
            {
                Insert(t, db, 5);
                throw new InvalidDataException();
            }));
            Assert.Equal(100, Count(db));

            // A caller holding a Database gets the same transaction without a SQLiteTransaction.
            Database database = db;
            Assert.Throws<InvalidDataException>(() => database.ExecuteInTransaction(() =>
            {
                Insert(null, db, 5);
                throw new InvalidDataException();
            }));
            // This one commits: 100 + 1 = 101 rows.
            database.ExecuteInTransaction(() => Insert(null, db, 1));
            Assert.Equal(101, Count(db));

            // The size is taken while the file holds at least 101 × 4096 = 413,696 bytes of blob
            // data.
            var full = new FileInfo(file).Length;
            db.ClearTable("Item");
            Assert.Equal(0, Count(db));
            // Compact must bring the file below a tenth of that earlier size, roughly under 41 KB.
            db.Compact();
            Assert.True(new FileInfo(file).Length < full / 10);

            db.Close();
            Assert.Equal(1, closed);
            // After Close the database is back in its unopened state, so commands throw again.
            Assert.Throws<InvalidOperationException>(() => db.GetTextCommand());

            db.Open();
            // Disposing an open database closes it first, which raises Closed a second time, and
            // it shuts the connection pool.
            db.Dispose();
            Assert.Equal(2, closed);
            Assert.False(db.IsConnectionPoolOpen);
            // After disposal even the KeyValueStore property throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => db.KeyValueStore);
        }

        [Fact]
        public void MissingFileThrowsArgumentException()
        {
            var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The constructor rejects a path with no file behind it by throwing ArgumentException.
            Assert.Throws<ArgumentException>(() => new TestDatabase(missing));
        }
    }
}
