/*
 * Represents one node of the configuration tree: a display name, a sort order, child groups and
 * the configurations placed directly in it, with both lists created empty. Two groups are equal
 * when they have the same GroupKey and the same runtime type. The hash is the key itself,
 * consistent with that equality.
 */
using System.Collections.Generic;

namespace SELVEREN.Common.Configurations
{
    public class ConfigurationGroup
    {
        /// <summary>
        /// Only this assembly or subclasses can create groups. ConfigurationContainer does so when
        /// a group is registered.
        /// </summary>
        protected internal ConfigurationGroup(int key, string displayName, int sortOrder)
        {
            GroupKey = key;
            DisplayName = displayName;
            SortOrder = sortOrder;
            Children = new List<ConfigurationGroup>();
            Configurations = new List<DeviceConfiguration>();
        }

        public string DisplayName { get; set; }

        public int GroupKey { get; private set; }

        public IList<ConfigurationGroup> Children { get; private set; }

        public IList<DeviceConfiguration> Configurations { get; private set; }

        public int SortOrder { get; protected internal set; }

        protected bool Equals(ConfigurationGroup other)
        {
            return GroupKey == other.GroupKey;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ConfigurationGroup)obj);
        }

        public override int GetHashCode()
        {
            return GroupKey;
        }

        public override string ToString()
        {
            return $"GroupKey: {GroupKey}, DisplayName: {DisplayName}";
        }
    }

}
