using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace SELVEREN.Common.Data.SQLite
{
    /// <summary>
    /// This class manages a SQLite database table to save and retrieve a collection of key/value string pairs for settings.
    /// </summary>
    public class SQLiteKeyValueTable : IKeyValueStore, IDisposable
    {
        #region Private query strings

        private const string CreateQueryStub = "CREATE TABLE {0} (Key TEXT PRIMARY KEY, Value TEXT);";
        private const string DeleteQueryStub = "DELETE FROM {0} WHERE Key = @key;";
        private const string GetValueQueryStub = "SELECT Value FROM {0} WHERE Key = @key";
        private const string InsertQueryStub = "INSERT INTO {0} (Key, Value) VALUES (@key, @value);";
        /// <summary>
        /// COUNT(*) always returns one row, so HasKey can turn the scalar straight into a bool
        /// without checking for an empty result.
        /// </summary>
        private const string KeyExistsQueryStub = "SELECT COUNT(*) FROM {0} WHERE Key = @key;";
        private const string UpdateQueryStub = "UPDATE {0} SET Value = @value WHERE Key = @key;";
        private const string KeyValueName = "@key";
        private const string ValueValueName = "@value";

        #endregion

        #region Private readonly members

        private readonly string _createQuery;
        /// <summary>
        /// Caches whether each key is present, so repeat calls skip the COUNT query. It stays
        /// correct only while this instance is the one changing the table, because Set and Remove
        /// update it after each write.
        /// </summary>
        private readonly Dictionary<string, bool> _existsMap = new Dictionary<string, bool>();
        private readonly string _deleteQuery;
        private readonly string _getValueQuery;
        private readonly string _insertQuery;
        private readonly string _keyExistsQuery;
        private readonly string _tableName;
        private readonly string _updateQuery;

        #endregion

        #region Private fields

        /// <summary>
        /// Once true, VerifyTable stops checking the database. Clean resets it, so after the
        /// database closes the table is checked again on next use.
        /// </summary>
        private bool _hasTable;
        /// <summary>
        /// The commands are created and prepared on first use, then reused. Clean disposes all of
        /// them and sets them to null, so they are rebuilt against whatever connection the database
        /// has next.
        /// </summary>
        private SQLiteCommand _updateCommand;
        private SQLiteCommand _insertCommand;
        private SQLiteCommand _deleteCommand;
        private SQLiteCommand _getValueCommand;
        private SQLiteCommand _keyExistsCommand;
        private SQLiteDatabase _database;

        #endregion

        #region Disposable

        /// <summary>
        /// Releases any managed or unmanaged resources that are being used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is the main and only necessary disposal method that will release all managed and unmanaged resources being
        /// used by this instance.
        /// </summary>
        /// <param name="disposing">Set to true if this is a general disposal call; otherwise, false.</param>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is touched, because the database and commands are
            // managed objects that may already have been finalized.
            if (!disposing) 
                return;

            if (_database != null)
            {
                // Unhooking first stops a later Closed event from calling Clean on a disposed
                // instance, and lets the database release its reference to this object.
                _database.Closed -= WhenDatabaseCloses;
                _database = null;
            }

            Clean();
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteKeyValueTable" /> class.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="database">The database.</param>
        /// <exception cref="System.ArgumentNullException">
        /// database
        /// or
        /// tableName
        /// </exception>
        public SQLiteKeyValueTable(string tableName, SQLiteDatabase database)
        {
            if (database == null)
                throw new ArgumentNullException("database");

            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");

            _tableName = tableName;
            _database = database;
            // The table listens for Closed so that prepared commands and the key cache never
            // outlive the connection they were built for.
            _database.Closed += WhenDatabaseCloses;
            _createQuery = string.Format(CreateQueryStub, tableName);
            _insertQuery = string.Format(InsertQueryStub, tableName);
            _updateQuery = string.Format(UpdateQueryStub, tableName);
            _keyExistsQuery = string.Format(KeyExistsQueryStub, tableName);
            _getValueQuery = string.Format(GetValueQueryStub, tableName);
            _deleteQuery = string.Format(DeleteQueryStub, tableName);
        }

        #region IKeyValueStore

        /// <summary>
        /// Removes the specified key from the store.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <exception cref="System.ArgumentNullException">key</exception>
        public virtual void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            VerifyTable();

            // A key that is not present is ignored, so removing an absent key does nothing and
            // does not throw.
            if (HasKey(key))
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = _database.GetTextCommand();
                    _deleteCommand.CommandText = _deleteQuery;
                    _deleteCommand.Parameters.Add(KeyValueName, DbType.String);
                    _deleteCommand.Prepare();
                }

                _deleteCommand.Parameters[KeyValueName].Value = key;
                _deleteCommand.ExecuteNonQuery();

                // The key is cached as absent rather than dropped from the cache, which saves a
                // COUNT query on the next lookup of the same key.
                _existsMap.Override(key, false);
            }
        }

        /// <summary>
        /// Sets the specified key with the provided value. The value will be converted to a string using the specified <paramref name="valueConverter" />.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueConverter">The value converter.</param>
        /// <exception cref="System.ArgumentNullException">key</exception>
        public virtual void Set<T>(string key, T value, Func<T, string> valueConverter)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            VerifyTable();

            // An existing key takes UPDATE and a new key takes INSERT. This keeps the Key primary
            // key from raising a duplicate error, and the cache only needs changing on insert.
            if (HasKey(key))
            {
                if (_updateCommand == null)
                {
                    _updateCommand = _database.GetTextCommand();
                    _updateCommand.CommandText = _updateQuery;
                    _updateCommand.Parameters.Add(KeyValueName, DbType.String);
                    _updateCommand.Parameters.Add(ValueValueName, DbType.String);
                    _updateCommand.Prepare();
                }

                _updateCommand.Parameters[KeyValueName].Value = key;
                // valueConverter is not checked for null, so a null converter throws here, after
                // the table has already been created if it was missing.
                _updateCommand.Parameters[ValueValueName].Value = valueConverter.Invoke(value);
                _updateCommand.ExecuteNonQuery();
            }
            else
            {
                if (_insertCommand == null)
                {
                    _insertCommand = _database.GetTextCommand();
                    _insertCommand.CommandText = _insertQuery;
                    _insertCommand.Parameters.Add(KeyValueName, DbType.String);
                    _insertCommand.Parameters.Add(ValueValueName, DbType.String);
                    _insertCommand.Prepare();
                }

                _insertCommand.Parameters[KeyValueName].Value = key;
                _insertCommand.Parameters[ValueValueName].Value = valueConverter.Invoke(value);
                _insertCommand.ExecuteNonQuery();

                _existsMap.Override(key, true);
            }
        }

        /// <summary>
        /// Attempts to get a value from the specified key. The retrieved value will be converted from a string type
        /// using the specified <paramref name="converter" />.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="converter">The converter.</param>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// converter
        /// or
        /// key
        /// </exception>
        public virtual bool TryGet<T>(string key, Func<string, T> converter, out T value)
        {
            if (converter == null)
                throw new ArgumentNullException("converter");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            VerifyTable();

            // For an unknown key the value query never runs. value is set to default(T) and the
            // method returns false.
            if (HasKey(key))
            {
                if (_getValueCommand == null)
                {
                    _getValueCommand = _database.GetTextCommand();
                    _getValueCommand.CommandText = _getValueQuery;
                    _getValueCommand.Parameters.Add(KeyValueName, DbType.String);
                    _getValueCommand.Prepare();
                }

                _getValueCommand.Parameters[KeyValueName].Value = key;

                using (var result = _getValueCommand.ExecuteReader())
                {
                    if (result.Read())
                    {
                        // Conversion happens before returning true. If the converter throws, the
                        // exception goes to the caller and the reader is still disposed by the
                        // using block.
                        value = converter.Invoke(DbDataHandler.GetString(0, result));
                        return true;
                    }
                }
            }

            value = default(T);

            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called when the database is closing.
        /// </summary>
        private void WhenDatabaseCloses(object sender, EventArgs e)
        {
            Clean();
        }

        /// <summary>
        /// Called both on Dispose and when the database closes. It leaves the instance able to
        /// rebuild its commands, cache and table check on the next call.
        /// </summary>
        private void Clean()
        {
            if (_keyExistsCommand != null)
            {
                _keyExistsCommand.Dispose();
                _keyExistsCommand = null;
            }

            if (_updateCommand != null)
            {
                _updateCommand.Dispose();
                _updateCommand = null;
            }

            if (_getValueCommand != null)
            {
                _getValueCommand.Dispose();
                _getValueCommand = null;
            }

            if (_insertCommand != null)
            {
                _insertCommand.Dispose();
                _insertCommand = null;
            }

            if (_deleteCommand != null)
            {
                _deleteCommand.Dispose();
                _deleteCommand = null;
            }

            _existsMap.Clear();
            _hasTable = false;
        }

        /// <summary>
        /// Verifies that the table exists in the database or creates a new one when needed.
        /// </summary>
        private void VerifyTable()
        {
            // The check and the create statement run only once per open connection. Later calls
            // rely on _hasTable.
            if (_hasTable) return;

            if (!_database.HasTable(_tableName))
            {
                using (var command = _database.GetTextCommand())
                {
                    command.CommandText = _createQuery;
                    command.ExecuteNonQuery();
                }
            }

            _hasTable = true;
        }

        /// <summary>
        /// Determines if the database table has the specified key.
        /// </summary>
        private bool HasKey(string key)
        {
            if (!_existsMap.ContainsKey(key))
            {
                if (_keyExistsCommand == null)
                {
                    _keyExistsCommand = _database.GetTextCommand();
                    _keyExistsCommand.CommandText = _keyExistsQuery;
                    _keyExistsCommand.Parameters.Add(KeyValueName, DbType.String);
                    _keyExistsCommand.Prepare();
                }

                _keyExistsCommand.CommandText = _keyExistsQuery;
                _keyExistsCommand.Parameters[KeyValueName].Value = key;

                var result = Convert.ToInt32(_keyExistsCommand.ExecuteScalar()) > 0;

                // The result is cached even when it is false, so a missing key also costs only one
                // query.
                _existsMap.Add(key, result);

                return result;
            }

            return _existsMap[key];
        }

        #endregion
    }
}
