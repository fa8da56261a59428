/*
 * Declares a contract for writing values into a record's columns, each addressed by its ordinal.
 * It has a typed setter for each common value type, SetBytes and SetChars that take a slice of an
 * array, SetValue and SetValues for untyped objects, and SetDefault.
 */
using System;

namespace SELVEREN.Common.SqlCe
{
	public interface ISettableRecord
	{
		void SetBoolean(int ordinal, bool value);
		void SetByte(int ordinal, byte value);
		void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length);
		void SetChar(int ordinal, char value);
		void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length);
		void SetDateTime(int ordinal, DateTime value);
		void SetDecimal(int ordinal, Decimal value);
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
	}
}
