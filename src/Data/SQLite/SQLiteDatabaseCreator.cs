namespace SELVEREN.Common.Data.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;

    /// <summary>
    /// Makes the file first, then runs the schema, then builds the typed wrapper. The wrapper
    /// constructor requires the file to exist.
    /// </summary>
    public class SQLiteDatabaseCreator
    {
        /// <summary>
        /// Creates a Sqlite database file
        /// </summary>
        /// <typeparam name="T"> An implementation of <see cref="SQLiteDatabase"/> </typeparam>
        /// <param name="fileName">The output file name</param>
        public T CreateDatabase<T>(string fileName) where T : SQLiteDatabase
        {
            CreateDatabaseFile(fileName);
            // T must have a public constructor taking a single string, or Activator throws
            // MissingMethodException.
            return (T)Activator.CreateInstance(typeof(T), fileName);
        }

        /// <summary>
        /// Creates a Sqlite database file and loads the schema into it
        /// </summary>
        /// <typeparam name="T"> An implementation of <see cref="SQLiteDatabase"/> </typeparam>
        /// <param name="fileName">The output file name</param>
        /// <param name="schemaSqlQueries">The schema, as a list of Sql Queries</param>
        public T CreateDatabase<T>(string fileName, IList<string> schemaSqlQueries) where T : SQLiteDatabase
        {
            CreateDatabaseFile(fileName);
            LoadSchema(fileName, schemaSqlQueries);
            return (T)Activator.CreateInstance(typeof(T), fileName);
        }

        /// <summary>
        /// Creates a Sqlite database file and loads the schema into it
        /// </summary>
        /// <param name="fileName">The output file name</param>
        /// <param name="schemaSqlQueries">The schema, as a list of Sql Queries</param>
        public void CreateDatabase(string fileName, IList<string> schemaSqlQueries)
        {
            CreateDatabaseFile(fileName);
            LoadSchema(fileName, schemaSqlQueries);
        }

        /// <summary>
        /// Creates the database, if it doesn't exist, by either making a specific file or simply establishing a :memory: database connection
        /// </summary>
        /// <param name="fileName">The file to create, or ':memory:' to just open the connection</param>
        protected virtual void CreateDatabaseFile(string fileName)
        {
            // ":memory:" has no file, so creation is skipped. The schema then goes to a connection
            // that is disposed after loading.
            if (!Equals(fileName, ":memory:"))
            {
                // CreateFile overwrites an existing file with an empty one.
                SQLiteConnection.CreateFile(fileName);
            }
        }

        /// <summary>
        /// Loads the database schema from a list of Sql queries
        /// </summary>
        /// <param name="fileName">The database file name</param>
        /// <param name="schemaSqlQueries">The list of schema Sql queries</param>
        private static void LoadSchema(string fileName, IEnumerable<string> schemaSqlQueries)
        {
            // Foreign keys are enabled so the schema's constraints apply while it loads.
            using (var connection = new SQLiteConnection(string.Format("Data Source = {0}; Pooling = True; ForeignKeys = True;", fileName)))
            {
                connection.Open();
                foreach (string schemaSqlQuery in schemaSqlQueries)
                {
                    // Blank or whitespace-only entries are skipped, so a script split on ';' may
                    // leave empty pieces.
                    string sql = schemaSqlQuery.Trim();
                    if (!string.IsNullOrEmpty(sql))
                    {
                        using (SQLiteCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandText = schemaSqlQuery;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
    }
}
