/*
 * Lists the encryption modes a SQL Server Compact database can use.
 */
namespace SELVEREN.Common.SqlCe
{
	public enum SqlCeEncryptionMode
	{
		EngineDefault,
		PlatformDefault,
		Ppc2003Compatibility
	}
}
