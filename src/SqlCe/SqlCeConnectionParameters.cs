/*
 * Holds SQL CE connection settings, with each property tagged by its connection-string key and its
 * default value. The constructor first resets every tagged property to its attribute default
 * through reflection, then applies the data source and the file mode. SqlCeConnectionStringFactory
 * later reads the same attributes and emits only the properties whose value differs from that
 * default, so settings left untouched stay out of the string.
 */
using System;
using System.Reflection;

namespace SELVEREN.Common.SqlCe
{
    public class SqlCeConnectionParameters
    {
        public SqlCeConnectionParameters(string dataSource, SqlCeFileMode fileMode)
        {
            // This call must come before the two assignments below; otherwise the reset would
            // overwrite them with the attribute defaults "" and ReadWrite.
            SetDefaultValues();

            DataSource = dataSource;
            FileMode = fileMode;
        }

        [SqlCeConnectionStringProperty("Data Source", "")]
        public string DataSource { get; set; }
        [SqlCeConnectionStringProperty("Password", "")]
        public string Password { get; set; }
        [SqlCeConnectionStringProperty("Enlist", false)]
        public bool Enlist { get; set; }
        [SqlCeConnectionStringProperty("Max Buffer Size", 640)]
        public int MaxBufferSize { get; set; }
        [SqlCeConnectionStringProperty("Max Database Size", 128)]
        public int MaxDatabaseSize { get; set; }
        [SqlCeConnectionStringProperty("Mode", SqlCeFileMode.ReadWrite)]
        public SqlCeFileMode FileMode { get; set; }
        [SqlCeConnectionStringProperty("Default Lock Timeout", 2000)]
        public int DefaultLockTimeout { get; set; }
        [SqlCeConnectionStringProperty("Default Lock Escalation", 100)]
        public int DefaultLockEscalation { get; set; }
        [SqlCeConnectionStringProperty("Flush Interval", 10)]
        public int FlushInterval { get; set; }
        [SqlCeConnectionStringProperty("Autoshrink Threshold", 60)]
        public int AutoshrinkThreshold { get; set; }
        [SqlCeConnectionStringProperty("Temp Path", "")]
        public string TempPath { get; set; }       
        [SqlCeConnectionStringProperty("Temp File Max Size", 128)]
        public int TempFileMaxSize { get; set; }
        [SqlCeConnectionStringProperty("Persist Security Info", false)]
        public bool PersistSecurityInfo { get; set; }

        /// <summary>
        /// GetType() returns the runtime type, so when this runs from a SqlCeCreationParameters
        /// constructor, the derived properties are reset too. Each default is boxed in the
        /// attribute and must match its property's type; a default of 640 on a long property, for
        /// example, would make SetValue throw ArgumentException.
        /// </summary>
        protected void SetDefaultValues()
        {
            var properties = GetType().GetProperties();
            foreach (var pi in properties)
            {
                var sqlCeConnectionStringPropertyAttribute =
                    Attribute.GetCustomAttribute(pi, typeof(SqlCeConnectionStringPropertyAttribute)) 
                    as SqlCeConnectionStringPropertyAttribute;

                if(sqlCeConnectionStringPropertyAttribute != null)
                {
                    pi.SetValue(this, sqlCeConnectionStringPropertyAttribute.DefaultPropertyValue, null);
                }
            }
        }
    }
}
