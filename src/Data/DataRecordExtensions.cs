using System;
using System.Data;


namespace SELVEREN.Common.Data
{
	public static class DataRecordExtensions
	{
		public static bool TryGetOrdinal(this IDataRecord record, string columName, out int ordinal)
		{
			try
			{
				ordinal = record.GetOrdinal(columName);
				return true;
			}
			catch (IndexOutOfRangeException)
			{
				ordinal = -1;
				return false;
			}
		}
	}
}
