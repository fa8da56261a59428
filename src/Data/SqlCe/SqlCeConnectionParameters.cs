using System;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// Provides connection parameters used in SQLCE connections. For more information see:
    /// http://msdn.microsoft.com/en-us/library/system.data.sqlserverce.sqlceconnectionstringbuilder_properties.aspx
    /// </summary>
    public class SqlCeConnectionParameters
    {
        /// <summary>
        /// Every property carrying a SqlCeConnectionStringProperty attribute starts at its
        /// attribute default, so a fresh instance produces an empty connection string.
        /// </summary>
        public SqlCeConnectionParameters()
        {
            // Runs through GetType(), so in a subclass such as SqlCeCreationParameters the derived
            // properties are also set before any derived constructor body runs.
            SetDefaultValues();
        }

        /// <summary>
        /// Gets or sets the DataSource end element in the ConnectionString.
        /// Contains the fully-qualified path of the database.
        /// </summary>
        [SqlCeConnectionStringProperty("Data Source", "")]
        public string DataSource
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Password end element in the ConnectionString.
        /// Contains the password for the database.
        /// </summary>
        [SqlCeConnectionStringProperty("Password", "")]
        public string Password
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Enlist end element in the ConnectionString.
        ///
        /// Indicates whether SQL Server_Compact Edition connection pooler automatically enlists the
        /// connection in the creation thread's current transaction context.
        /// The default is False.
        /// </summary>
        [SqlCeConnectionStringProperty("Enlist", false)]
        public bool Enlist
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Max Buffer Size end element in the ConnectionString.
        /// Managed resource limit.
        /// </summary>
        [SqlCeConnectionStringProperty("Max Buffer Size", 640)]
        public int MaxBufferSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Max Database Size end element in the ConnectionString.
        /// Managed resource limit.
        /// </summary>
        [SqlCeConnectionStringProperty("Max Database Size", 128)]
        public int MaxDatabaseSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Mode end element in the ConnectionString.
        ///
        /// Indicates the mode in which the database file is opened. The default is Read Write.
        /// </summary>
        [SqlCeConnectionStringProperty("Mode", SqlCeFileMode.ReadWrite)]
        public SqlCeFileMode FileMode
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Default Lock Timeout end element in the ConnectionString.
        /// Maximum time that it takes to resolve a write lock before rolling back the transaction.
        /// </summary>
        [SqlCeConnectionStringProperty("Default Lock Timeout", 2000)]
        public int DefaultLockTimeout
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Default Lock Escalation end element in the ConnectionString.
        /// </summary>
        [SqlCeConnectionStringProperty("Default Lock Escalation", 100)]
        public int DefaultLockEscalation
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Flush Interval end element in the ConnectionString.
        /// Managed resource limit. Commit frequency.
        /// </summary>
        [SqlCeConnectionStringProperty("Flush Interval", 10)]
        public int FlushInterval
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Autoshrink Threshold end element in the ConnectionString.
        /// Managed resource limit.
        /// </summary>
        [SqlCeConnectionStringProperty("Autoshrink Threshold", 60)]
        public int AutoshrinkThreshold
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Temp Path end element in the ConnectionString.
        /// Path within which temporary files are created when space is insufficient within temp directory.
        /// </summary>
        [SqlCeConnectionStringProperty("Temp Path", "")]
        public string TempPath
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Temp File Maximum Size end element in the ConnectionString.
        /// Managed resource limit.
        /// </summary>
        [SqlCeConnectionStringProperty("Temp File Max Size", 128)]
        public int TempFileMaxSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Persist Security Info end element in the ConnectionString.
        /// </summary>
        [SqlCeConnectionStringProperty("Persist Security Info", false)]
        public bool PersistSecurityInfo
        {
            get; set;
        }

        /// <summary>
        /// Reflects over the runtime type's public properties and copies each attribute default in,
        /// boxed as declared in the attribute.
        /// </summary>
        protected void SetDefaultValues()
        {
            foreach (var property in GetType().GetProperties())
            {
                // Properties without the attribute keep their language default and are never
                // written by the factory.
                var attribute = Attribute.GetCustomAttribute(property, typeof(SqlCeConnectionStringPropertyAttribute))
                    as SqlCeConnectionStringPropertyAttribute;

                if (attribute != null)
                {
                    // The attribute default must have exactly the property's type, because
                    // SetValue does not convert an int default into another numeric type.
                    property.SetValue(this, attribute.DefaultPropertyValue, null);
                }
            }
        }
    }
}
