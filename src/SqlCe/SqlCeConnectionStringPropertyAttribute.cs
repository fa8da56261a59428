/*
 * Marks a parameters property with its connection-string key and its default value.
 * SetDefaultValues assigns that default, and the factory compares against it to decide whether to
 * emit the property.
 */
using System;

namespace SELVEREN.Common.SqlCe
{
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class SqlCeConnectionStringPropertyAttribute : Attribute
    {
        public SqlCeConnectionStringPropertyAttribute(string propertyName, object defaultProperyValue)
        {
            PropertyName = propertyName;
            DefaultPropertyValue = defaultProperyValue;            
        }

        public string PropertyName { get; private set; }
        public object DefaultPropertyValue { get; private set; }
    } 
}
