namespace SELVEREN.Common.Data.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Threading;

    /// <summary>
    /// One connection per managed thread id, created on demand and reused. SQLite connections must
    /// not be shared between threads.
    /// </summary>
    public class SQLiteConnectionPool : IDisposable
    {
        private Dictionary<int, SQLiteConnection> _connections;
        private readonly object _connectionsPadlock = new object();

        #region Constructors

        public SQLiteConnectionPool(string connectionString)
        {
            _connections = new Dictionary<int, SQLiteConnection>();
            ConnectionString = connectionString;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the connection.
        /// </summary>
        public SQLiteConnection Connection
        {
            get
            {
                lock (_connectionsPadlock)
                {
                    if (IsDisposed)
                    {
                        // All access is under the lock, so no new connection starts once Dispose
                        // has run.
                        throw new ObjectDisposedException("The connection pool has been disposed.");
                    }
                    int id = Thread.CurrentThread.ManagedThreadId;
                    SQLiteConnection connection;
                    if (_connections.ContainsKey(id))
                    {
                        connection = _connections[id];
                        // A closed connection for this thread is reopened. The Trace handler added
                        // when it was created stays subscribed.
                        if (connection.State != System.Data.ConnectionState.Open)
                        {
                            connection.Open();
                            LoadExtensions(connection);
                        }
                    }
                    else
                    {
                        connection = new SQLiteConnection(ConnectionString);
                        connection.Trace += SqlTrace;
                        try
                        {
                            connection.Open();
                            LoadExtensions(connection);
                        }
                        catch
                        {
                            connection.Dispose();
                            throw;
                        }
                        // An entry is added only after Open succeeds, so a failing open leaves no
                        // broken entry; the connection is disposed instead.
                        _connections.Add(id, connection);
                    }
                    return connection;
                }
            }
        }

        private void SqlTrace(object sender, TraceEventArgs e)
        {
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the connections.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> this object is disposing.</param>
        protected void Dispose(bool disposing)
        {
            lock (_connectionsPadlock)
            {
                if (disposing && !IsDisposed)
                {
                    // Disposes every thread's connection from this thread, including ones other
                    // threads may still hold.
                    foreach (KeyValuePair<int, SQLiteConnection> kvp in _connections)
                    {
                        SQLiteConnection connection = kvp.Value;
                        if (connection != null)
                        {
                            connection.Trace -= SqlTrace;
                            connection.Dispose();
                        }
                    }
                    // Nulling the map guards against later use, together with the IsDisposed check
                    // in Connection.
                    _connections = null;
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Hook that runs after each open, for example to load SQLite extensions.
        /// </summary>
        protected virtual void LoadExtensions(SQLiteConnection connection)
        {
        }

        #endregion Methods
    }
}
