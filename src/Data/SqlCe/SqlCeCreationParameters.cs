namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// Provides connection parameters used in SQLCE connections. For more information see:
    /// http://msdn.microsoft.com/en-us/library/system.data.sqlserverce.sqlceconnectionstringbuilder_properties.aspx
    /// </summary>
    public class SqlCeCreationParameters : SqlCeConnectionParameters
    {
        /// <summary>
        /// Gets or sets the Encryption Mode end element in the ConnectionString.
        /// Indicates the encryption algorithm to use to encrypt the database.
        /// </summary>
        [SqlCeConnectionStringProperty("Encryption Mode", SqlCeEncryptionMode.PlatformDefault)]
        public SqlCeEncryptionMode EncryptionMode
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Encrypt end element in the ConnectionString.
        /// </summary>
        [SqlCeConnectionStringProperty("Encrypt", false)]
        public bool Encrypt
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the LocaleId end element in the ConnectionString.
        ///
        /// Indicates the locale identifier used when creating a new database.
        /// </summary>
        [SqlCeConnectionStringProperty("LCID", 0)]
        public int LocaleId
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the CaseSensitive end element in the ConnectionString.
        ///
        /// Indicates whether the database is case sensitive.
        /// </summary>
        [SqlCeConnectionStringProperty("Case Sensitive", false)]
        public bool CaseSensitive
        {
            get; set;
        }
    }
}
