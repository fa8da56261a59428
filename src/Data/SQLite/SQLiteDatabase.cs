namespace SELVEREN.Common.Data.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// SQLite implementation of Database. The file must exist at construction, and the pool is
    /// opened separately.
    /// </summary>
    public abstract class SQLiteDatabase : Database
    {
        private SQLiteConnectionPool _connectionPool;

        private Dictionary<int, SQLiteKeyValueTable> _keyValueTables;

        private readonly object _keyValueGate = new object();

        protected SQLiteDatabase(string fileName)
        {
            // An empty name also throws ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            // ":memory:" is exempt because it names no file.
            if (!Equals(fileName, ":memory:") && !File.Exists(fileName))
            {
                throw new ArgumentException("The specified project file does not exist.", "fileName");
            }
            FileName = fileName;
            _keyValueTables = new Dictionary<int, SQLiteKeyValueTable>();
        }

        /// <summary>
        /// Clears/disposes managed fields
        /// </summary>
        protected override void DisposeManagedFields()
        {
            // Key-value tables are disposed before the base class, which may close the pool they
            // use.
            lock (_keyValueGate)
            {
                if (_keyValueTables != null)
                {
                    foreach (SQLiteKeyValueTable table in _keyValueTables.Values)
                    {
                        table.Dispose();
                    }
                    _keyValueTables.Clear();
                    _keyValueTables = null;
                }
            }
            base.DisposeManagedFields();
        }

        /// <summary>
        /// Gets the key value store for this database.
        /// </summary>
        public override IKeyValueStore KeyValueStore
        {
            get
            {
                ThrowIfDisposed();

                // One key-value table per managed thread, matching the pool's per-thread
                // connections.
                lock (_keyValueGate)
                {
                    if (_keyValueTables == null)
                    {
                        // Returns null after disposal of managed fields rather than throwing.
                        return null;
                    }
                    int id = Thread.CurrentThread.ManagedThreadId;
                    IKeyValueStore keyValueStore;
                    if (!_keyValueTables.ContainsKey(id))
                    {
                        var table = new SQLiteKeyValueTable("KeyValueStore", this);
                        _keyValueTables.Add(id, table);
                        keyValueStore = table;
                    }
                    else
                    {
                        keyValueStore = _keyValueTables[id];
                    }
                    return keyValueStore;
                }
            }
        }

        public SQLiteConnectionPool ConnectionPool
        {
            get { return _connectionPool; }
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string FileName { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the connection pool is open.
        /// </summary>
        public bool IsConnectionPoolOpen
        {
            get { return _connectionPool != null && !_connectionPool.IsDisposed; }
        }

        /// <summary>
        /// Compacts the database to reclaim space.
        /// </summary>
        public override void Compact()
        {
            Vacuum();
        }

        /// <summary>
        /// Executes an action within a transaction.
        /// </summary>
        /// <param name="action">The action.</param>
        public override void ExecuteInTransaction(Action action)
        {
            ExecuteInTransaction(transaction => action());
        }

        /// <summary>
        /// Executes an action within a transaction
        /// </summary>
        /// <param name="action">The action.</param>
        public void ExecuteInTransaction(Action<SQLiteTransaction> action)
        {
            // Runs on the calling thread's pooled connection. The action must use this transaction
            // on the same thread.
            using (SQLiteTransaction transaction = ConnectionPool.Connection.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    action.Invoke(transaction);
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // Rolls back on any exception, then rethrows with the original stack.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Verifies that all tables required for this database implementation are defined
        /// </summary>
        protected virtual void VerifyTables()
        {
        }

        /// <summary>
        /// Checks if a table exists in the database
        /// </summary>
        /// <param name="tableName">The table name to check</param>
        public override bool HasTable(string tableName)
        {
            using (SQLiteCommand command = GetTextCommand())
            {
                // Parameterized so table names with quotes cannot change the query.
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @tableName;";
                command.Parameters.AddWithValue("@tableName", tableName);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Loads the schema (table definitions) into the database
        /// </summary>
        /// <param name="schemaSqlQueries">The list of schema load queries</param>
        public override void LoadSchema(IList<string> schemaSqlQueries)
        {
            if ((schemaSqlQueries == null) || (schemaSqlQueries.Count == 0))
            {
                return;
            }
            // Uses the open pool when possible, so an open :memory: database gets the schema on
            // its own connection.
            if (IsConnectionPoolOpen && ConnectionPool.Connection != null)
            {
                SQLiteConnection connection = ConnectionPool.Connection;
                LoadSchema(connection, schemaSqlQueries);
            }
            else
            {
                // Without a pool, a short-lived connection is used with no ForeignKeys setting.
                var builder = new SQLiteConnectionStringBuilder
                {
                    DataSource = FileName
                };
                using (var connection = new SQLiteConnection(builder.ToString()))
                {
                    connection.Open();

                    LoadSchema(connection, schemaSqlQueries);
                }
            }
        }

        /// <summary>
        /// Closes the connection pool.
        /// </summary>
        public void CloseConnectionPool()
        {
            if (_connectionPool != null)
            {
                _connectionPool.Dispose();
                _connectionPool = null;
                // Clears the provider's internal pool as well, so the file handle is released and
                // can be moved or deleted.
                SQLiteConnection.ClearAllPools();
            }
        }

        /// <summary>
        /// Gets a new SQLiteCommand
        /// </summary>
        public SQLiteCommand GetCommand()
        {
            ThrowIfNotOpen();
            return _connectionPool.Connection.CreateCommand();
        }

        /// <summary>
        /// Gets a SQLiteDataReader given a specific command
        /// </summary>
        /// <param name="command">The command to run</param>
        public SQLiteDataReader GetReaderForSqlCommand(SQLiteCommand command)
        {
            return command.ExecuteReader();
        }

        /// <summary>
        /// Gets a command with CommandType CommandType.TableDirect
        /// </summary>
        public SQLiteCommand GetTableDirectCommand()
        {
            SQLiteCommand command = GetCommand();
            command.CommandType = CommandType.TableDirect;
            return command;
        }

        /// <summary>
        /// Gets a text command (non-stored procedure, plain default command)
        /// </summary>
        public SQLiteCommand GetTextCommand()
        {
            SQLiteCommand command = GetCommand();
            command.CommandType = CommandType.Text;
            return command;
        }

        /// <summary>
        /// Opens the database object
        /// </summary>
        protected override void OpenDatabase()
        {
            OpenConnectionPool();
        }

        protected override void CloseDatabase()
        {
            CloseConnectionPool();
        }

        /// <summary>
        /// Opens the connection pool.
        /// </summary>
        protected void OpenConnectionPool()
        {
            var builder = new SQLiteConnectionStringBuilder
                          {
                              DataSource = FileName,
                              Pooling = true,
                              ForeignKeys = true
                          };
            OpenConnectionPool(builder);
            VerifyTables();
        }

        /// <summary>
        /// Opens the connection pool.
        /// </summary>
        /// <param name="builder">The builder.</param>
        public virtual void OpenConnectionPool(SQLiteConnectionStringBuilder builder)
        {
            // A second call keeps the existing pool and ignores new builder settings.
            if (IsConnectionPoolOpen)
            {
                return;
            }
            // DataSource is always forced to FileName, overriding any value in the caller's
            // builder.
            builder.DataSource = FileName;
            _connectionPool = GetConnectionPool(builder);
        }

        /// <summary>
        /// Override to supply a pool subclass, for example one that loads extensions.
        /// </summary>
        protected virtual SQLiteConnectionPool GetConnectionPool(SQLiteConnectionStringBuilder builder)
        {
            return new SQLiteConnectionPool(builder.ToString());
        }

        private void LoadSchema(SQLiteConnection connection, IEnumerable<string> schemaSqlQueries)
        {
            foreach (string schemaSqlQuery in schemaSqlQueries)
            {
                string sql = schemaSqlQuery.Trim();
                if (!string.IsNullOrEmpty(sql))
                {
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the Vacuum query on a database, compacting it (Sqlite Only)
        /// </summary>
        private void Vacuum()
        {
            using (SQLiteCommand command = GetTextCommand())
            {
                command.CommandText = "vacuum;";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Throws if not open.
        /// </summary>
        /// <exception cref="System.InvalidOperationException"></exception>
        protected void ThrowIfNotOpen()
        {
            ThrowIfDisposed();
            if (!IsConnectionPoolOpen)
            {
                throw new InvalidOperationException("The database isn't open.");
            }
        }

        /// <summary>
        /// Deletes the contents of a table, that is "DELETE FROM {table};"
        /// </summary>
        public void ClearTable(string table)
        {
            using (SQLiteCommand command = GetTextCommand())
            {
                // Double quotes inside the name are doubled, so it stays one quoted identifier.
                // Null gives an empty name, which SQLite rejects.
                command.CommandText = string.Format("DELETE FROM \"{0}\"", (table ?? string.Empty).Replace("\"", "\"\""));
                command.ExecuteNonQuery();
            }
        }
    }
}
