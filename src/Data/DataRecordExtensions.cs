using System;
using System.Data;


namespace SELVEREN.Common.Data
{
	public static class DataRecordExtensions
	{
		/// <summary>
		/// Other providers throw for a missing column; that case is reported the same way, as -1
		/// and false.
		/// </summary>
		public static bool TryGetOrdinal(this IDataRecord record, string columName, out int ordinal)
		{
			try
			{
				ordinal = record.GetOrdinal(columName);
				// System.Data.SQLite's reader gives -1 for a missing column instead of throwing.
				return ordinal >= 0;
			}
			catch (IndexOutOfRangeException)
			{
				ordinal = -1;
				return false;
			}
		}
	}
}
