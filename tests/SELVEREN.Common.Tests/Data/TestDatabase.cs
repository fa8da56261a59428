/*
 * Provides the SQLiteDatabase subclass the tests use. It stores the schema version and the
 * provisioned version as separate ".Major" and ".Minor" int entries in the database's
 * KeyValueStore, and takes its available updates from the settable Updates property. All four
 * version overrides go through Read and Write, so both versions share one key layout.
 */
using SELVEREN.Common.Data;
using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Data.SQLite;

namespace SELVEREN.Common.Tests.Data
{
    /// <summary>
    /// The library's caller: a SQLiteDatabase that keeps its schema versions in its KeyValueStore.
    /// </summary>
    public class TestDatabase : SQLiteDatabase
    {
        public TestDatabase(string fileName) : base(fileName)
        {
        }

        /// <summary>
        /// The tests set this before calling Update; GetAvailableUpdates returns it unchanged,
        /// including null.
        /// </summary>
        public SchemaUpdateList Updates { get; set; }

        public override SchemaVersion GetProvisionedSchemaVersion() => Read("Provisioned");

        public override SchemaVersion GetSchemaVersion() => Read("Schema");

        public override void SetProvisionedSchemaVersion(SchemaVersion schemaVersion) => Write("Provisioned", schemaVersion);

        protected override void SetSchemaVersion(SchemaVersion schemaVersion) => Write("Schema", schemaVersion);

        protected override SchemaUpdateList GetAvailableUpdates() => Updates;

        /// <summary>
        /// Returns null unless both parts are stored; when Major is absent, the Minor lookup is
        /// skipped.
        /// </summary>
        private SchemaVersion Read(string key)
        {
            return KeyValueStore.TryGet(key + ".Major", KeyValueStubs.IntOut, out var major)
                   && KeyValueStore.TryGet(key + ".Minor", KeyValueStubs.IntOut, out var minor)
                ? new SchemaVersion(major, minor)
                : null;
        }

        /// <summary>
        /// version must not be null; Major and Minor are written as two separate Set calls.
        /// </summary>
        private void Write(string key, SchemaVersion version)
        {
            KeyValueStore.Set(key + ".Major", version.Major, KeyValueStubs.IntIn);
            KeyValueStore.Set(key + ".Minor", version.Minor, KeyValueStubs.IntIn);
        }
    }
}
