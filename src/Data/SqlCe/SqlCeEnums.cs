/*
 * Option values for SQL Server Compact encryption and for how a database file is opened.
 */
namespace SELVEREN.Common.Data.SqlCe
{

    public enum SqlCeEncryptionMode
    {
        EngineDefault = 0,
        PlatformDefault = 1,
        Ppc2003Compatibility = 2
    }

    public enum SqlCeFileMode
    {
        ReadWrite = 0,
        ReadOnly = 1,
        Exclusive = 2,
        SharedRead = 3,
    }
}
