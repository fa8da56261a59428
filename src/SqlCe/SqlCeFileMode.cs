/*
 * Lists the modes in which a SQL Server Compact database file can be opened.
 */
namespace SELVEREN.Common.SqlCe
{
	public enum SqlCeFileMode
	{
		ReadWrite,
		ReadOnly,
		Exclusive,
		SharedRead
	}
}
