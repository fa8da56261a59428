/*
 * Ties a parameter property to its connection-string key and default; the parameters constructor
 * assigns that default by reflection, and the factory leaves out any property still equal to it.
 */
namespace SELVEREN.Common.Data.SqlCe
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class SqlCeConnectionStringPropertyAttribute : Attribute
    {
        public SqlCeConnectionStringPropertyAttribute(string propertyName, object defaultProperyValue)
        {
            PropertyName = propertyName;
            DefaultPropertyValue = defaultProperyValue;
        }

        public string PropertyName
        {
            get;
            private set;
        }

        public object DefaultPropertyValue
        {
            get;
            private set;
        }
    }
}
