/*
 * Tests the schema update machinery. It covers how SchemaUpdateList finds a chain of updates from
 * a starting version, and XML round trips for both the Data.Schema list and the older SqlCe.Schema
 * list. It also covers TestDatabase applying updates up to a target version with a finalizer and
 * the UpgradeCompleted event, and a failing update that disposes the database. The rest checks
 * SchemaUpdate.GetSchema errors and how SchemaVersion compares and formats. Updates are built in
 * memory from version pairs and SQL text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SELVEREN.Common.Data;
using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Data.SqlCe.Exceptions;
using SELVEREN.Common.Data.SQLite;
using SELVEREN.Common.IO;
using Xunit;
using OldSchemaUpdateList = SELVEREN.Common.SqlCe.Schema.SchemaUpdateList;

namespace SELVEREN.Common.Tests.Data
{
    public class SchemaUpdateTests
    {
        /// <summary>
        /// This is given to a SchemaUpdate and called after that update's SQL has run; it counts
        /// its runs and checks that the update's last table already exists.
        /// </summary>
        private class Finalizer : IPostSchemaUpdateFinalizer
        {
            public int Runs;

            public void FinalizeSchemaUpdate(Database database)
            {
                Runs++;
                Assert.True(database.HasTable("B"));
            }
        }

        /// <summary>
        /// Shorthand for building versions in the test data.
        /// </summary>
        private static SchemaVersion V(int major, int minor) => new SchemaVersion(major, minor);

        [Fact]
        public void GetUpdatePathFollowsTheChainFromAVersion()
        {
            // The list is out of order, so GetUpdatePath has to chain updates by matching each
            // start version to the previous end version rather than by position. From 1.0 it takes
            // [2] (1.0→1.1) and then [0] (1.1→2.0); [1] (3.0→3.1) is reached only from 3.0.
            var list = new SchemaUpdateList
            {
                SchemaUpdates = new List<SchemaUpdate>
                {
                    new SchemaUpdate(V(1, 1), V(2, 0), ""),
                    new SchemaUpdate(V(3, 0), V(3, 1), ""),
                    new SchemaUpdate(V(1, 0), V(1, 1), "")
                }
            };

            Assert.Equal(new[] { list.SchemaUpdates[2], list.SchemaUpdates[0] }, list.GetUpdatePath(V(1, 0)));
            Assert.Equal(new[] { list.SchemaUpdates[1] }, list.GetUpdatePath(V(3, 0)));
            // No update starts at 2.0, so the path is empty; an empty list also gives an empty
            // path.
            Assert.Empty(list.GetUpdatePath(V(2, 0)));
            Assert.Empty(new SchemaUpdateList().GetUpdatePath(V(1, 0)));
        }

        [Fact]
        public void ListsRoundTripThroughXml()
        {
            var updates = new List<SchemaUpdate> { new SchemaUpdate(V(1, 0), V(1, 1), ""), new SchemaUpdate(V(1, 1), V(2, 0), "") };

            using (var stream = new MemoryStream())
            {
                SchemaUpdateList.Serialize(stream, new SchemaUpdateList { SchemaUpdates = updates });
                // The stream must be rewound before reading back what was just written.
                stream.Position = 0;
                Assert.Equal(updates, SchemaUpdateList.Deserialize(stream).SchemaUpdates);
            }

            using (var stream = new MemoryStream())
            {
                OldSchemaUpdateList.Serialize(stream, new OldSchemaUpdateList { SchemaUpdates = updates });
                stream.Position = 0;
                // The older list is checked through GetUpdatePath from 1.0, which returns both
                // updates in chain order.
                Assert.Equal(updates, OldSchemaUpdateList.Deserialize(stream).GetUpdatePath(V(1, 0)));
            }
        }

        [Fact]
        public void UpdateAppliesEachUpdateUpToTheMaximum()
        {
            using var temp = TempDirectory.Create();
            using var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(temp.GetFile("db"));
            var finalizer = new Finalizer();
            db.Updates = new SchemaUpdateList
            {
                SchemaUpdates = new List<SchemaUpdate>
                {
                    new SchemaUpdate(V(1, 0), V(1, 1), "CREATE TABLE CATEGORY (Id INTEGER);\nGO\nCREATE TABLE B (Id INTEGER);\nGO\n", finalizer),
                    new SchemaUpdate(V(1, 1), V(2, 0), "CREATE TABLE C (Id INTEGER);")
                }
            };
            var completed = 0;
            db.UpgradeCompleted += (s, e) => completed++;
            db.Open();

            Assert.True(db.CanUpdate());
            // With a target version, Update stops there. Only the 1.0→1.1 update runs, so C is not
            // created, the finalizer runs once, the stored version becomes 1.1 and
            // UpgradeCompleted is raised once.
            db.Update(V(1, 1));
            Assert.True(db.HasTable("CATEGORY") && db.HasTable("B") && !db.HasTable("C"));
            Assert.Equal(1, finalizer.Runs);
            Assert.Equal(V(1, 1), db.GetSchemaVersion());
            Assert.Equal(1, completed);

            // Without an argument, Update goes as far as the chain reaches, here 2.0.
            db.Update();
            Assert.True(db.HasTable("C"));
            Assert.Equal(V(2, 0), db.GetSchemaVersion());
            Assert.False(db.CanUpdate());
            // With nothing left to apply, Update raises no UpgradeCompleted, so the count stays at
            // 2 from the two earlier runs.
            db.Update();
            Assert.Equal(2, completed);
        }

        [Fact]
        public void AFailingStatementThrowsAndDisposesTheDatabase()
        {
            using var temp = TempDirectory.Create();
            var db = new SQLiteDatabaseCreator().CreateDatabase<TestDatabase>(temp.GetFile("db"));
            db.Updates = new SchemaUpdateList { SchemaUpdates = new List<SchemaUpdate> { new SchemaUpdate(V(1, 0), V(1, 1), "NOT SQL;") } };
            db.Open();

            // The SQLite error from the invalid statement comes wrapped in
            // SqlCeSchemaUpdateException, and the database ends up disposed, as the next two
            // assertions show.
            var error = Assert.Throws<SqlCeSchemaUpdateException>(() => db.Update());
            Assert.IsType<System.Data.SQLite.SQLiteException>(error.InnerException);
            Assert.False(db.IsConnectionPoolOpen);
            Assert.Throws<ObjectDisposedException>(() => db.KeyValueStore);
        }

        [Fact]
        public void GetSchemaWithoutASchemaThrowsInvalidOperationException()
        {
            // GetSchema throws when the schema name resolves to nothing and when it is null; the
            // (string)null cast selects the constructor overload whose fourth parameter is a
            // string instead of a finalizer.
            Assert.Throws<InvalidOperationException>(() => new SchemaUpdate(V(1, 0), V(1, 1), "No.Such.Schema", (string)null).GetSchema());
            Assert.Throws<InvalidOperationException>(() => new SchemaUpdate(V(1, 0), V(1, 1), null, (string)null).GetSchema());
        }

        [Fact]
        public void VersionsCompareByMajorThenMinorAndFormatByCount()
        {
            // Minor parts compare as numbers, so 1.10 is greater than 1.9, and the major part
            // outranks the minor part.
            Assert.True(V(1, 10) > V(1, 9));
            Assert.True(V(2, 0) > V(1, 10));
            Assert.True(V(1, 9) < V(1, 10) && V(1, 9) <= V(1, 9) && V(1, 9) >= V(1, 9));
            Assert.True(V(1, 0) == new SchemaVersion(1, 0) && V(1, 0) != V(0, 1));
            // Any version compares greater than null.
            Assert.True(V(0, 0) > null);
            // CompareTo rejects an object that is not a SchemaVersion, even a string that spells
            // the same version.
            Assert.Throws<ArgumentException>(() => V(1, 0).CompareTo("1.0"));

            var version = V(3, 4);
            // ToString(count) gives the major part alone for 1 and -1; for 0, 2 or more it gives
            // major and minor joined by an underscore.
            Assert.Equal("3", version.ToString(1));
            Assert.Equal("3", version.ToString(-1));
            Assert.Equal("3_4", version.ToString(0));
            Assert.Equal("3_4", version.ToString(2));
            Assert.Equal("3_4", version.ToString(5));
        }
    }
}
