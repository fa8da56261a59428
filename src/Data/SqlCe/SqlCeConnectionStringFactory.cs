/*
 * Builds SQL Server Compact connection strings from parameter objects by reflection. Every public
 * property of the runtime type that carries SqlCeConnectionStringPropertyAttribute and whose value
 * is neither null nor equal to that attribute's default becomes a pair of the form Name =
 * "value";. Both public methods lead into ParseSqlCeConnectionProperties, and the creation variant
 * also emits the inherited connection settings. Encryption and file mode enums are spelled with
 * spaced names; other values use ToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace SELVEREN.Common.Data.SqlCe
{
    public static class SqlCeConnectionStringFactory
    {
        private const string DataSourceFormat = "Data Source = '{0}';";
        private const string PasswordFormat = "Password = '{0}';";
        private const string EnlistFormat = "Enlist = '{0}';";
        private const string EncryptionModeFormat = "Encryption Mode = '{0}';";
        private const string EncryptFormat = "Encrypt = '{0}';";
        private const string MaxBufferSizeFormat = "Max Buffer Size = {0};";
        private const string MaxDatabaseSizeFormat = "Max Database Size = {0}";
        private const string FileModeFormat = "File Mode = '{0}';";
        private const string DefaultLockTimeoutFormat = "Default Lock Timeout = {0};";
        private const string DefaultLockEscalationFormat = "Default Lock Escalation = {0};";
        private const string FlushIntervalFormat = "Flush Interval = {0};";
        private const string AutoshrinkThresholdFormat = "Autoshrink Threshold = {0};";
        private const string TempPathFormat = "Temp Path = '{0}';";
        private const string TempFileMaxSizeFormat = "Temp File Max Size = {0};";
        private const string PersistSecurityInfoFormat = "Persist Security Info = '{0}';";
        private const string LocaleIdentifierFormat = "LCID = {0};";
        private const string CaseSensitiveFormat = "Case Sensitive = '{0}';";
        
        /// <summary>
        /// A fresh instance, whose constructor sets every attributed property to its default, gives
        /// an empty string; only changed settings appear.
        /// </summary>
        public static string GetSqlCeConnectionString(SqlCeConnectionParameters parameters)
        {
            return GetStringForSqlCeConnectionParameters(parameters);
        }

        /// <summary>
        /// The result also covers the settings declared on SqlCeCreationParameters itself.
        /// </summary>
        public static string GetSqlCeCreationString(SqlCeCreationParameters parameters)
        {
            return GetStringForSqlCeCreationParameters(parameters);
        }

        private static string GetStringForSqlCeCreationParameters(SqlCeCreationParameters parameters)
        {
            // GetProperties on the runtime type returns both derived and inherited properties, so
            // the connection settings are listed too.
            return ParseSqlCeConnectionProperties(parameters, parameters.GetType().GetProperties());
        }

        private static string GetStringForSqlCeConnectionParameters(SqlCeConnectionParameters parameters)
        {
            // Uses the runtime type, so a SqlCeCreationParameters passed here also yields its
            // creation settings.
            return ParseSqlCeConnectionProperties(parameters, parameters.GetType().GetProperties());
        }

        private static string ParseSqlCeConnectionProperties(object source, IEnumerable<PropertyInfo> properties)
        {
            var sb = new StringBuilder();

            // Pairs follow the order GetProperties returns, which reflection does not guarantee.
            foreach (var property in properties)
            {
                var attribute = Attribute.GetCustomAttribute(property, typeof(SqlCeConnectionStringPropertyAttribute)) as SqlCeConnectionStringPropertyAttribute;

                if (attribute != null)
                {
                    // Boxed values are compared with Equals, so types must match: FlushInterval
                    // set to 10 equals the attribute's boxed int 10 and is skipped, while 20 gives
                    // Flush Interval = "20";.
                    var propertyValue = property.GetValue(source, null);

                    // A null property value is left out, like a default one.
                    if (propertyValue != null && !propertyValue.Equals(attribute.DefaultPropertyValue))
                    {
                        // Booleans become True or False here.
                        var stringValue = propertyValue.ToString();

                        // Enums get their spaced spellings, e.g. ReadOnly becomes Read Only.
                        if (property.PropertyType == typeof(SqlCeEncryptionMode))
                        {
                            stringValue = GetStringForSqlCeEncryptionMode((SqlCeEncryptionMode)propertyValue);
                        }

                        if (property.PropertyType == typeof(SqlCeFileMode))
                        {
                            stringValue = GetStringForSqlCeFileMode((SqlCeFileMode)propertyValue);
                        }

                        // A double quote inside the quoted value is doubled, as connection strings
                        // escape it.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = \"{1}\";", attribute.PropertyName, stringValue.Replace("\"", "\"\""));
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// A value outside the listed cases yields an empty string, written as an empty quoted
        /// value.
        /// </summary>
        private static string GetStringForSqlCeEncryptionMode(SqlCeEncryptionMode encryptionMode)
        {
            var result = string.Empty;

            switch (encryptionMode)
            {
                case SqlCeEncryptionMode.EngineDefault:
                    result = "Engine Default";
                    break;
                case SqlCeEncryptionMode.PlatformDefault:
                    result = "Platform Default";
                    break;
                case SqlCeEncryptionMode.Ppc2003Compatibility:
                    result = "PPC2003 Compatibility";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Same mapping rule as for encryption modes: an unlisted value gives an empty string.
        /// </summary>
        private static string GetStringForSqlCeFileMode(SqlCeFileMode fileMode)
        {
            var result = string.Empty;

            switch (fileMode)
            {
                case SqlCeFileMode.Exclusive:
                    result = "Exclusive";
                    break;
                case SqlCeFileMode.ReadWrite:
                    result = "Read Write";
                    break;
                case SqlCeFileMode.SharedRead:
                    result = "Shared Read";
                    break;
                case SqlCeFileMode.ReadOnly:
                    result = "Read Only";
                    break;
            }

            return result;
        }
    }
}
