/*
 * Builds a SQL CE connection string from a parameters object by reading its public properties
 * through reflection. Each property that carries SqlCeConnectionStringPropertyAttribute is written
 * as key = "value"; unless its value is null or equals the attribute default. SqlCeFileMode and
 * SqlCeEncryptionMode values are first turned into their spaced forms. The entries are joined with
 * no separator other than their trailing semicolons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace SELVEREN.Common.SqlCe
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

        public static string GetSqlCeConnectionString(SqlCeConnectionParameters parameters)
        {
            return GetStringForSqlCeConnectionParameters(parameters);
        }

        /// <summary>
        /// GetProperties on a creation object already includes the inherited connection properties.
        /// </summary>
        public static string GetSqlCeCreationString(SqlCeCreationParameters parameters)
        {
            return GetStringForSqlCeCreationParameters(parameters);
        }      

        private static string GetStringForSqlCeCreationParameters(SqlCeCreationParameters parameters)
        {
            return ParseSqlCeConnectionProperties(parameters, parameters.GetType().GetProperties());
        }

        /// <summary>
        /// This also uses the runtime type, so a SqlCeCreationParameters passed here emits its
        /// encryption, LCID and case-sensitivity keys as well.
        /// </summary>
        private static string GetStringForSqlCeConnectionParameters(SqlCeConnectionParameters parameters)
        {
            return ParseSqlCeConnectionProperties(parameters, parameters.GetType().GetProperties());
        }

        /// <summary>
        /// The default check uses object.Equals on boxed values, so a value is dropped only when
        /// both its type and its value match the attribute default. For example, new
        /// SqlCeConnectionParameters("db.sdf", SqlCeFileMode.ReadOnly) with MaxBufferSize set to
        /// 1024 yields Data Source = "db.sdf";Max Buffer Size = "1024";Mode = "Read Only"; in the
        /// order GetProperties returns, which reflection does not guarantee.
        /// </summary>
        private static string ParseSqlCeConnectionProperties(object source, IEnumerable<PropertyInfo> properties)
        {
            var sb = new StringBuilder();
            foreach (var pi in properties)
            {
                var sqlCeConnectionStringPropertyAttribute = 
                    (SqlCeConnectionStringPropertyAttribute) Attribute.GetCustomAttribute(pi, 
                        typeof(SqlCeConnectionStringPropertyAttribute));
                
                if (sqlCeConnectionStringPropertyAttribute != null)
                {
                    // A property left null, such as Password assigned null, is left out like a
                    // default one.
                    var value = pi.GetValue(source, null);
                    if(value != null && !value.Equals(sqlCeConnectionStringPropertyAttribute.DefaultPropertyValue))
                    {
                        var paramValue = value.ToString();
                        // These checks compare the exact property type, so only properties
                        // declared as these enums get spaced names; a bool such as Encrypt is
                        // written through ToString as True.
                        if(pi.PropertyType == typeof(SqlCeEncryptionMode))
                        {
                            paramValue = GetStringForSqlCeEncryptionMode((SqlCeEncryptionMode)value);
                        }
                        if(pi.PropertyType == typeof(SqlCeFileMode))
                        {
                            paramValue = GetStringForSqlCeFileMode((SqlCeFileMode)value);
                        }
                        // Invariant culture keeps numbers free of locale separators. A double
                        // quote inside the value is doubled, as connection strings escape it.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = \"{1}\";",
                            sqlCeConnectionStringPropertyAttribute.PropertyName,
                            paramValue.Replace("\"", "\"\""));
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// A value not named in the switch, such as an integer cast to the enum, returns an empty
        /// string, and the caller still writes it as Encryption Mode = "";.
        /// </summary>
        private static string GetStringForSqlCeEncryptionMode(SqlCeEncryptionMode encryptionMode)
        {
            var encryptionModeAsString = string.Empty;
            switch(encryptionMode)
            {
                case SqlCeEncryptionMode.EngineDefault:
                    encryptionModeAsString = "Engine Default";
                    break;
                case SqlCeEncryptionMode.PlatformDefault:
                    encryptionModeAsString = "Platform Default";
                    break;
                case SqlCeEncryptionMode.Ppc2003Compatibility:
                    encryptionModeAsString = "PPC2003 Compatibility";
                    break;
            }
            return encryptionModeAsString;
        }

        /// <summary>
        /// This has the same fallback as the encryption mapping: an unlisted value yields Mode =
        /// "";.
        /// </summary>
        private static string GetStringForSqlCeFileMode(SqlCeFileMode fileMode)
        {
            var fileModeAsString = string.Empty;
            switch(fileMode)
            {
                case SqlCeFileMode.Exclusive:
                    fileModeAsString = "Exclusive";
                    break;
                case SqlCeFileMode.ReadWrite:
                    fileModeAsString = "Read Write";
                    break;
                case SqlCeFileMode.SharedRead:
                    fileModeAsString = "Shared Read";
                    break;
                case SqlCeFileMode.ReadOnly:
                    fileModeAsString = "Read Only";
                    break;
            }
            return fileModeAsString;
        }
    }
}
