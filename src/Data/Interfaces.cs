/*
 * Declares contracts shared by the data, schema, SqlCe and licensing namespaces, with no
 * implementations here. IDataContainer wraps a storage object of type T that can be opened,
 * closed, updated and asked for project version info, and is disposable. IKeyValueStore keeps
 * values under string keys, with the caller supplying converters to and from string.
 * IPostSchemaUpdateFinalizer is a hook that receives a Database after a schema update.
 * ISettableRecord pairs a readable IDataRecord with typed setters, and IRegistrationProvider
 * supplies a registration number and checks unlock codes against it.
 */
using System;
using System.Data;
using SELVEREN.Common.Data.Schema;
using SELVEREN.Common.Data.SqlCe;

// ReSharper disable once CheckNamespace
namespace SELVEREN.Common.Data
{
    public interface IDataContainer<T> : IDisposable
    {
        T Storage { get; }
        bool IsOpen { get; }
        bool CanUpdate();
        ProjectVersionInfo GetProjectVersionInfo();
        void Update();
        void Open();
        void Close();
    }

    public interface IKeyValueStore
    {
        /// <summary>
        /// The store holds only strings, so every typed value passes through the caller's converter
        /// on write and read.
        /// </summary>
        void Set<T>(string key, T value, Func<T, string> valueConverter);
        bool TryGet<T>(string key, Func<string, T> converter, out T value);
        void Remove(string key);
    }
}

namespace SELVEREN.Common.Data.Schema
{
    public interface IPostSchemaUpdateFinalizer
    {
        void FinalizeSchemaUpdate(Database database);
    }
}

namespace SELVEREN.Common.Data.SqlCe
{
    public interface ISettableRecord
    {
        IDataRecord Record { get; }
        void SetBoolean(int ordinal, bool value);
        void SetByte(int ordinal, byte value);
        /// <summary>
        /// The offsets follow the IDataRecord.GetBytes shape: dataIndex is the offset inside the
        /// field, and bufferIndex and length select the slice of the buffer.
        /// </summary>
        void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length);
        void SetChar(int ordinal, char value);
        void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length);
        void SetDateTime(int ordinal, DateTime value);
        void SetDecimal(int ordinal, decimal value);
        void SetDefault(int ordinal);
        void SetDouble(int ordinal, double value);
        void SetFloat(int ordinal, float value);
        void SetGuid(int ordinal, Guid value);
        void SetInt16(int ordinal, short value);
        void SetInt32(int ordinal, int value);
        void SetInt64(int ordinal, long value);
        void SetString(int ordinal, string value);
        void SetValue(int ordinal, object value);
        void SetValues(object[] values);
        /// <summary>
        /// Unlike the ordinal setters, these take a column name and report success as a bool
        /// instead of returning nothing.
        /// </summary>
        bool TrySetBoolean(string fieldName, bool value);
        bool TrySetInt16(string fieldName, short value);
        bool TrySetString(string fieldName, string value);
    }
}

namespace SELVEREN.Common.Licensing
{
    public interface IRegistrationProvider
    {
        string GetRegistrationNumber();        
        bool IsUnlockCodeValid(string registrationNumber, string unlockCode);
    }
}
