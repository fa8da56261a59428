/*
 * Creates SQL Server Compact database files and can run schema scripts on them. Every
 * CreateDatabase overload first creates the file with SqlCeEngine. The overloads that take queries
 * then open the file exclusively and run each query in turn. The generic overloads finally build a
 * T over the file name. Any SqlCeException is turned into a DatabaseException subtype by
 * SqlCeErrorHandler, and a failing schema query is also wrapped in SqlCeSchemaUpdateException
 * naming that query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using SELVEREN.Common.Data.SqlCe.Exceptions;

namespace SELVEREN.Common.Data.SqlCe
{
    public class SqlCeDatabaseCreator
    {
        private readonly SqlCeErrorHandler _errorHandler = new SqlCeErrorHandler();

        public T CreateDatabase<T>(string fileName) where T : SqlCeDatabase
        {
            CreateDatabaseFile(fileName);
            // Activator needs T to have a public constructor taking one string; if it has none,
            // the call fails at runtime after the file already exists.
            return (T) Activator.CreateInstance(typeof (T), fileName);
        }

        public T CreateDatabase<T>(string fileName, IList<string> schemaSqlQueries) where T : SqlCeDatabase
        {
            CreateDatabaseFile(fileName);
            // The schema is loaded before T is constructed, so the returned object sits over a
            // file that already holds its tables.
            LoadSchema(fileName, schemaSqlQueries);
            return (T) Activator.CreateInstance(typeof (T), fileName);
        }

        public void CreateDatabase(string fileName, IList<string> schemaSqlQueries)
        {
            CreateDatabaseFile(fileName);
            LoadSchema(fileName, schemaSqlQueries);
        }

        private void CreateDatabaseFile(string fileName)
        {
            var connectionString = SqlCeConnectionStringFactory.GetSqlCeCreationString(new SqlCeCreationParameters
            {
                DataSource = fileName
            });

            try
            {
                using (var engine = new SqlCeEngine(connectionString))
                {
                    engine.CreateDatabase();
                }
            }
            catch (SqlCeException sqlError)
            {
                // ThrowDatabaseException always throws, so this method never returns normally
                // after an engine error.
                _errorHandler.ThrowDatabaseException(sqlError);
            }
        }

        /// <summary>
        ///   Executes the given schema queries against an existing database file.
        /// </summary>
        public void LoadSchema(string fileName, IEnumerable<string> schemaSqlQueries)
        {
            // Exclusive mode keeps other connections off the file while the schema statements run.
            var connectionString = SqlCeConnectionStringFactory.GetSqlCeConnectionString(new SqlCeConnectionParameters
            {
                DataSource = fileName,
                FileMode = SqlCeFileMode.Exclusive
            });

            try
            {
                using (var connection = new SqlCeConnection(connectionString))
                {
                    connection.Open();

                    foreach (var schemaQuery in schemaSqlQueries)
                    {
                        // Empty or whitespace-only entries are skipped, so a script split on
                        // separators may leave blank pieces without causing an error.
                        var trimmedQuery = schemaQuery.Trim();
                        if (!string.IsNullOrEmpty(trimmedQuery))
                        {
                            try
                            {
                                using (var command = connection.CreateCommand())
                                {
                                    command.CommandType = CommandType.Text;
                                    // The untrimmed text is what runs; the trimmed copy serves
                                    // only the emptiness check and the error message.
                                    command.CommandText = schemaQuery;
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlCeException sqlCeError)
                            {
                                DatabaseException exc = _errorHandler.GetDatabaseException(sqlCeError);
                                // The wrapper is not a SqlCeException, so the outer catch lets it
                                // through to the caller. Queries that ran earlier stay applied,
                                // because no transaction wraps them.
                                throw new SqlCeSchemaUpdateException(string.Format("Unable to update schema. Error occurred with the following query: {0}",
                                                                                   trimmedQuery),
                                    exc);
                            }
                        }
                    }
                }
            }
            catch (SqlCeException sqlError)
            {
                // This catch handles errors outside the per-query block, chiefly the failure to
                // open the connection.
                _errorHandler.ThrowDatabaseException(sqlError);
            }
        }
    }
}
