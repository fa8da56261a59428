/*
 * Checks the key-value store that a SQLiteDatabase exposes. Values of several types are written
 * through the KeyValueStubs in-converters and read back through the matching out-converters, then
 * overwrite, removal and persistence across Close and Open are tested. The test also checks that
 * the table is created lazily and that stores are per thread. The Get helper asserts that a key is
 * found before returning its converted value.
 */
using System;
using System.Threading;
using SELVEREN.Common.Data;
using SELVEREN.Common.Data.SQLite;
using SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Common.Tests.Data
{
    public class SQLiteKeyValueTableTests
    {
        /// <summary>
        /// Get fails the test when the key is absent, so it is used only for keys that were set.
        /// </summary>
        private static T Get<T>(IKeyValueStore store, string key, Func<string, T> converter)
        {
            Assert.True(store.TryGet(key, converter, out var value));
            return value;
        }

        [Fact]
        public void ValuesRoundTripThroughTheConvertersAndSurviveCloseAndOpen()
        {
            using var temp = TempDirectory.Create();
            // The database is created without a schema, so the KeyValueStore table does not exist
            // yet.
            using var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(temp.GetFile("db"));
            db.Open();
            var when = new DateTime(2024, 2, 29, 13, 14, 15, DateTimeKind.Utc);

            var store = db.KeyValueStore;
            // Getting the store does not create its table; the first TryGet does, as the assertion
            // after it shows.
            Assert.False(db.HasTable("KeyValueStore"));
            Assert.False(store.TryGet("missing", KeyValueStubs.IntOut, out var missing));
            // A miss leaves the out value at its default, which is 0 for int.
            Assert.Equal(0, missing);
            Assert.True(db.HasTable("KeyValueStore"));

            store.Set("s", "text", KeyValueStubs.StringIn);
            store.Set("i", 1, KeyValueStubs.IntIn);
            // The second Set on the same key replaces the value, so 42 is read back and not 1.
            store.Set("i", 42, KeyValueStubs.IntIn);
            // With the nullable converters a null is stored and later read back as null.
            store.Set("ni", null, KeyValueStubs.NullableIntIn);
            store.Set("d", 2.5, KeyValueStubs.DoubleIn);
            store.Set("nd", 0.25, KeyValueStubs.NullableDoubleIn);
            store.Set("dt", when, KeyValueStubs.DateTimeIn);
            store.Set("ts", TimeSpan.FromMinutes(90), KeyValueStubs.TimeSpanIn);
            store.Set("nts", null, KeyValueStubs.NullableTimeSpanIn);
            store.Set("gone", "x", KeyValueStubs.StringIn);
            store.Remove("gone");
            // Removing a key that was never set does not throw.
            store.Remove("never there");

            // Closing and reopening shows the values are kept in the file.
            db.Close();
            db.Open();

            // The same thread gets the same store object back after reopening.
            Assert.Same(store, db.KeyValueStore);
            Assert.Equal("text", Get(store, "s", KeyValueStubs.StringOut));
            Assert.Equal(42, Get(store, "i", KeyValueStubs.IntOut));
            Assert.Null(Get(store, "ni", KeyValueStubs.NullableIntOut));
            Assert.Equal(2.5, Get(store, "d", KeyValueStubs.DoubleOut));
            Assert.Equal(0.25, Get(store, "nd", KeyValueStubs.NullableDoubleOut));
            // The read value is converted to UTC before comparing, so the check does not depend on
            // the DateTime kind the converter returns.
            Assert.Equal(when, Get(store, "dt", KeyValueStubs.DateTimeOut).ToUniversalTime());
            Assert.Equal(TimeSpan.FromMinutes(90), Get(store, "ts", KeyValueStubs.TimeSpanOut));
            Assert.Null(Get(store, "nts", KeyValueStubs.NullableTimeSpanOut));
            Assert.False(store.TryGet("gone", KeyValueStubs.StringOut, out var gone));
            Assert.Null(gone);

            // Each thread has its own table on its own connection, over the same rows.
            IKeyValueStore other = null;
            int otherValue = 0;
            var thread = new Thread(() =>
            {
                other = db.KeyValueStore;
                other.TryGet("i", KeyValueStubs.IntOut, out otherValue);
            });
            thread.Start();
            thread.Join();
            Assert.NotSame(store, other);
            // The store on the other thread reads the 42 written from this thread.
            Assert.Equal(42, otherValue);
        }
    }
}
