/*
 * Creates a SQL Server Compact database file, optionally runs schema statements against it, then
 * builds an instance of a caller-chosen SqlCeDatabase subclass for that file. Both public methods
 * create the file first. The schema variant then opens the new file and runs each statement. A
 * SqlCeException from either step is passed to the shared SqlCeErrorHandler, which turns it into a
 * DatabaseException and throws it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace SELVEREN.Common.SqlCe
{
    public class SqlCeDatabaseCreator
    {
        private readonly SqlCeErrorHandler _errorHandler = new SqlCeErrorHandler();

        public T CreateDatabase<T>(string fileName) where T : SqlCeDatabase
        {
            CreateDatabaseFile(fileName);
            // Activator needs a public constructor on T that takes the file name string; without
            // one it throws MissingMethodException, and the already created file is not removed
            // here.
            return (T) Activator.CreateInstance(typeof (T), fileName);
        }

        public T CreateDatabase<T>(string fileName, IList<string> schemaSqlQueries) where T : SqlCeDatabase
        {
            CreateDatabaseFile(fileName);
            // The schema is loaded before T is constructed, so T's constructor sees the finished
            // tables.
            LoadSchema(fileName, schemaSqlQueries);
            return (T) Activator.CreateInstance(typeof (T), fileName);
        }

        private void CreateDatabaseFile(string fileName)
        {
            var sqlCeCreationParameters = new SqlCeCreationParameters(fileName);
            var sqlCreationConnectionString = SqlCeConnectionStringFactory.GetSqlCeCreationString(sqlCeCreationParameters);

            try
            {
                using (var sqlCeEngine = new SqlCeEngine(sqlCreationConnectionString))
                {
                    sqlCeEngine.CreateDatabase();
                }
            }
            catch (SqlCeException sqlCeException)
            {
                // ThrowDatabaseException always throws, so on failure nothing after this catch
                // runs.
                _errorHandler.ThrowDatabaseException(sqlCeException);
            }
        }

        private void LoadSchema(string fileName, IEnumerable<string> schemaSqlQueries)
        {
            var sqlCeConnectionParameter = new SqlCeConnectionParameters(fileName, SqlCeFileMode.Exclusive);
            var sqlCeConnectionString = SqlCeConnectionStringFactory.GetSqlCeConnectionString(sqlCeConnectionParameter);

            try
            {
                using (var sqlCeConnection = new SqlCeConnection(sqlCeConnectionString))
                {
                    sqlCeConnection.Open();
                    // Statements run in list order on one connection with no transaction, so a
                    // failure partway leaves the earlier statements applied. A null list or a null
                    // entry throws NullReferenceException, which this catch does not translate.
                    foreach (var schemaSqlQuery in schemaSqlQueries)
                    {
                        var sqlText = schemaSqlQuery.Trim();

                        // Entries holding only whitespace, such as "  \r\n", trim to "" and are
                        // skipped.
                        if (!string.IsNullOrEmpty(sqlText))
                        {
                            using (var sqlCeCommand = sqlCeConnection.CreateCommand())
                            {
                                sqlCeCommand.CommandType = System.Data.CommandType.Text;
                                // The untrimmed text is what gets executed; trimming only decides
                                // whether the statement runs.
                                sqlCeCommand.CommandText = schemaSqlQuery;
                                sqlCeCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (SqlCeException sqlCeException)
            {
                _errorHandler.ThrowDatabaseException(sqlCeException);
            }
        }
    }
}
