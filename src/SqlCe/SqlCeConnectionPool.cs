using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using SELVEREN.Common.SqlCe.Exceptions;
using System.Threading;
using System.Data;


namespace SELVEREN.Common.SqlCe
{
    /// <summary>
    /// A <see cref="http://en.wikipedia.org/wiki/Connection_pool">connection pool</see> for SQL Server Compact connections.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Contains a pool of connections for each thread.
    /// </para>
    /// <para>
    /// If a database file sharing violation occurs, an atttempt is made to close all open connections
    /// and open an exclusive connection.
    /// </para>
    /// </remarks>
    public class SqlCeConnectionPool : IDisposable
    {
        private Dictionary<Int32, SqlCeConnection> _connections;
        private readonly object _connectionsPadlock = new object();
        private readonly SqlCeErrorHandler _errorHandler = new SqlCeErrorHandler();

        /// <summary>
        /// Gets the connection string used by pooled connections.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// A value indicating whether the connection pool has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlCeConnectionPool"/> class using the specified connection string.
        /// </summary>
        public SqlCeConnectionPool(string connectionString)
        {
            _connections = new Dictionary<int, SqlCeConnection>();
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Returns an open connection for the specified pooled connection string.
        /// </summary>
        public SqlCeConnection Connection
        {
            get
            {
                // One lock covers every thread, so closing other threads' connections during a
                // sharing retry cannot overlap another open made through the pool.
                lock (_connectionsPadlock)
                {
                    if (IsDisposed)
                        throw new InvalidOperationException("The connection pool has been disposed");

                    // Connections are keyed by managed thread id, giving each thread its own
                    // connection.
                    Int32 threadId = Thread.CurrentThread.ManagedThreadId;
                    if (_connections.ContainsKey(threadId))
                    {
                        SqlCeConnection pooledConnection = _connections[threadId];
                        // A pooled connection can be found closed, for example after another
                        // thread's sharing retry, so it is reopened here rather than replaced.
                        if (pooledConnection.State != ConnectionState.Open)
                        {
                            try
                            {
                                pooledConnection.Open();
                            }
                            catch (SqlCeException e)
                            {
                                DatabaseException dbException = _errorHandler.GetDatabaseException(e);
                                if (dbException is DatabaseFileSharingException)
                                    OpenExclusiveConnection(pooledConnection);
                                else
                                    throw dbException;
                            }
                        }
                    }
                    else
                    {
                        SqlCeConnection newConnection = new SqlCeConnection(ConnectionString);
                        try
                        {
                            newConnection.Open();
                        }
                        catch (SqlCeException e)
                        {
                            DatabaseException dbException = _errorHandler.GetDatabaseException(e);
                            // A connection that does not open is disposed, not stored.
                            if (dbException is DatabaseFileSharingException)
                            {
                                try
                                {
                                    OpenExclusiveConnection(newConnection);
                                }
                                catch
                                {
                                    newConnection.Dispose();
                                    throw;
                                }
                            }
                            else
                            {
                                newConnection.Dispose();
                                throw dbException;
                            }
                        }

                        // The new connection is stored only after the open attempt, so a sharing
                        // retry never closes the connection it is trying to open.
                        _connections.Add(threadId, newConnection);
                    }
                    return _connections[threadId];
                }
            }
        }

        /// <summary>
        /// Closes every open pooled connection, including those keyed to other threads, then
        /// retries the open once. Those threads get their connection reopened on their next
        /// Connection read. A second failure propagates to the caller. The loop only closes
        /// connections and never removes them, so the dictionary is not modified while it is
        /// enumerated.
        /// </summary>
        private void OpenExclusiveConnection(SqlCeConnection connection)
        {
            // Attempt to resolve the issue by closing all pooled connections and open an exclusive connection
            foreach (KeyValuePair<Int32, SqlCeConnection> kvp in _connections)
            {
                if (kvp.Value.State == ConnectionState.Open)
                    kvp.Value.Close();
            }

            connection.Open();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="SqlCeConnectionPool"/> and optionally
        /// releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="SqlCeConnectionPool"/> and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, this method releases all unmanaged
        /// and managed resources. If disposing equals false, this method releases only unmanaged
        /// resource.
        /// </param>
        protected void Dispose(bool disposing)
        {
            lock (_connectionsPadlock)
            {
                // Calling with disposing false does nothing. The IsDisposed flag makes repeated
                // calls a no-op.
                if (disposing && !IsDisposed)
                {
                    foreach (KeyValuePair<Int32, SqlCeConnection> kvp in _connections)
                    {
                        if (kvp.Value != null)
                        {
                            SqlCeConnection connection = kvp.Value;
                            connection.Dispose();
                        }
                    }
                    // The Connection getter checks IsDisposed under the same lock, so it never
                    // reads the dictionary after it is set to null.
                    _connections = null;
                    IsDisposed = true;
                }
            }
        }
    }
}
