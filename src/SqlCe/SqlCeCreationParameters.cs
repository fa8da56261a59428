/*
 * Adds the settings used only when creating a database, and fixes the file mode to Exclusive at
 * construction. Because Exclusive differs from the ReadWrite attribute default, a new instance
 * emits Mode = "Exclusive", while its added properties start at their defaults and are left out.
 */
namespace SELVEREN.Common.SqlCe
{
    public class SqlCeCreationParameters : SqlCeConnectionParameters
    {
        public SqlCeCreationParameters(string dataSource)
            : base(dataSource, SqlCeFileMode.Exclusive){ }
        
        [SqlCeConnectionStringProperty("Encryption Mode", SqlCeEncryptionMode.PlatformDefault)]
        public SqlCeEncryptionMode EncryptionMode { get; set; }
        [SqlCeConnectionStringProperty("Encrypt", false)]
        public bool Encrypt { get; set; }
        [SqlCeConnectionStringProperty("LCID", 0)]
        public int LocaleId { get; set; }
        [SqlCeConnectionStringProperty("Case Sensitive", false)]
        public bool CaseSensitive { get; set; }
    }
}
