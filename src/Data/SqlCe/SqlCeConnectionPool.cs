/*
 * Gives each managed thread its own SqlCeConnection, keyed by ManagedThreadId and created lazily
 * on that thread's first Connection access, and tracks at most one transaction per thread in a
 * second dictionary. Both dictionaries and IsDisposed are touched only under one lock object, so
 * Connection, BeginTransaction, CommitTransaction's lookup and Dispose run one at a time. When an
 * open fails with an error the handler classifies as a file-sharing exception, the pool closes
 * other open connections that hold no transaction and retries once. After Dispose, Connection and
 * BeginTransaction throw InvalidOperationException.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Threading;
using SELVEREN.Common.Data.SqlCe.Exceptions;
using System.Collections.Generic;

namespace SELVEREN.Common.Data.SqlCe
{
    public class SqlCeConnectionPool : IDisposable
    {
        /// <summary>
        /// C# lock is reentrant, so BeginTransaction can read Connection while already holding this
        /// lock.
        /// </summary>
        private readonly object _connectionsPadlock = new object();
        private readonly SqlCeErrorHandler _errorHandler = new SqlCeErrorHandler();
        /// <summary>
        /// Entries are added only after a successful open and never removed before Dispose.
        /// </summary>
        private Dictionary<int, SqlCeConnection> _connections;
        /// <summary>
        /// Entries are added by BeginTransaction and removed by CommitTransaction;
        /// OpenExclusiveConnection reads them to spare those threads' connections.
        /// </summary>
        private Dictionary<int, SqlCeTransaction> _transactions;

        public SqlCeConnectionPool(string connectionString)
        {
            _connections = new Dictionary<int, SqlCeConnection>();
            _transactions = new Dictionary<int, SqlCeTransaction>();
            ConnectionString = connectionString;
        }

        public string ConnectionString
        {
            get;
            private set;
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public SqlCeConnection Connection
        {
            get
            {
                lock (_connectionsPadlock)
                {
                    if (IsDisposed)
                    {
                        throw new InvalidOperationException("The connection pool has been disposed");
                    }

                    var currentThreadId = Thread.CurrentThread.ManagedThreadId;

                    // A stored connection may have been closed by another thread's
                    // OpenExclusiveConnection; any state other than Open triggers a reopen here.
                    if (_connections.ContainsKey(currentThreadId))
                    {
                        var connection = _connections[currentThreadId];

                        if (connection.State != ConnectionState.Open)
                        {
                            try
                            {
                                connection.Open();
                            }
                            catch (SqlCeException ex)
                            {
                                // Only a file-sharing exception is retried; any other is thrown as
                                // the mapped exception in place of the original SqlCeException.
                                var exception = _errorHandler.GetDatabaseException(ex);

                                if (exception is DatabaseFileSharingException)
                                {
                                    // If this retry fails, its SqlCeException leaves unmapped and
                                    // the connection stays stored, so the next call tries to
                                    // reopen it.
                                    OpenExclusiveConnection(connection);
                                }
                                else
                                {
                                    throw exception;
                                }
                            }
                        }

                        return connection;
                    }

                    // A connection that does not open is disposed and not stored, so the next call
                    // tries a new one.
                    var newConnection = new SqlCeConnection(ConnectionString);

                    try
                    {
                        newConnection.Open();
                    }
                    catch (SqlCeException ex)
                    {
                        var exception = _errorHandler.GetDatabaseException(ex);

                        if (exception is DatabaseFileSharingException)
                        {
                            try
                            {
                                // A failed retry disposes the new connection and rethrows the
                                // retry's own exception, leaving the dictionary unchanged.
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
                            throw exception;
                        }
                    }

                    _connections.Add(currentThreadId, newConnection);

                    return newConnection;
                }
            }
        }

        /// <summary>
        /// Closes every open pooled connection, including other threads' ones, before retrying;
        /// those threads reopen on their next Connection access. A connection whose thread holds
        /// a transaction stays open, as closing it would roll the transaction back.
        /// </summary>
        private void OpenExclusiveConnection(SqlCeConnection connection)
        {
            // Runs inside the caller's lock; the connection being opened is not open yet, so it is
            // never closed here.
            foreach (var conn in _connections)
            {
                if (conn.Value.State == ConnectionState.Open && !_transactions.ContainsKey(conn.Key))
                {
                    conn.Value.Close();
                }
            }

            // A single retry; any exception goes to the caller.
            connection.Open();
        }

        public void BeginTransaction()
        {
            lock (_connectionsPadlock)
            {
                // A second BeginTransaction on the same thread is ignored, so nested calls share
                // one transaction and the first CommitTransaction commits it.
                if (_transactions.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                {
                    return;
                }

                // Connection takes the same lock again and creates or reopens this thread's
                // connection before the transaction starts.
                var transaction = Connection.BeginTransaction();
                // Once registered, this thread's connection is no longer closed by
                // OpenExclusiveConnection.
                _transactions.Add(Thread.CurrentThread.ManagedThreadId, transaction);
            }
        }

        public void CommitTransaction()
        {
            SqlCeTransaction transaction;

            lock (_connectionsPadlock)
            {
                if (!_transactions.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                {
                    return;
                }

                // The entry is removed before committing, so even a failed commit clears it and
                // the next BeginTransaction starts a new transaction.
                transaction = _transactions[Thread.CurrentThread.ManagedThreadId];
                _transactions.Remove(Thread.CurrentThread.ManagedThreadId);
            }

            // Committed outside the lock so other threads are not blocked meanwhile; only this
            // thread can reach this transaction.
            transaction.Commit();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its body once; later calls see IsDisposed and do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            lock (_connectionsPadlock)
            {
                if (disposing && !IsDisposed)
                {
                    foreach (var connection in _connections)
                    {
                        if (connection.Value != null)
                        {
                            connection.Value.Dispose();
                        }
                    }

                    // Later access relies on the IsDisposed check in Connection throwing before
                    // the null dictionary is read.
                    _connections = null;

                    IsDisposed = true;
                }
            }

        }
    }
}
