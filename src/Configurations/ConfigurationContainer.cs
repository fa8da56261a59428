/*
 * Keeps device configurations in a tree of groups keyed by integers, rooted at a built-in group
 * with key -1. Groups must be registered, parents before children, before configurations can be
 * placed in them. Each configuration is recorded both in its group's list and in a dictionary that
 * maps it back to that group, so removal can find where it sits. Save walks every registered
 * configuration and lets the ones that persist themselves write to the given store.
 */
using System.Collections.Generic;
using System.Linq;
using SELVEREN.Common.Logging;

namespace SELVEREN.Common.Configurations
{
    public class ConfigurationContainer : IConfigurationManagerContainer
    {
        private readonly ILogger _logger;

        public ConfigurationContainer(ILogger logger)
        {
            _logger = logger;
            // Puts the root in the lookup so RootGroup can be passed as a group key like any
            // other.
            _groups.Add(RootGroup, _root);
        }

        public void RegisterConfigurationGroup(int groupKey, string displayName, int parentKey = RootGroup, int sortOrder = 0)
        {
            // Re-registering a known key only renames and reorders the group. parentKey is ignored
            // here, so a group never moves to another parent.
            if (_groups.ContainsKey(groupKey))
            {
                _logger.DebugFormatted("Configuration group {0} existed previously. Updating with name {1}", groupKey, displayName);
                ConfigurationGroup group = _groups[groupKey];
                group.DisplayName = displayName;
                group.SortOrder = sortOrder;
                return;
            }

            var newGroup = new ConfigurationGroup(groupKey, displayName, sortOrder);
            if (parentKey == RootGroup)
            {
                _root.Children.Add(newGroup);
            }
            else
            {
                // An unregistered parentKey throws KeyNotFoundException here, before anything has
                // been added.
                ConfigurationGroup parent = _groups[parentKey];
                parent.Children.Add(newGroup);
            }
            _groups.Add(groupKey, newGroup);
        }

        public bool HasConfigurationGroup(int groupKey)
        {
            return _groups.ContainsKey(groupKey);
        }

        public ConfigurationGroup Configurations => _root;

        public int TotalConfigurations => _configurations.Count;

        public bool HasConfiguration(int configurationKey)
        {
            // Matches on Key alone with a linear scan, unlike the dictionary lookups, which also
            // compare the runtime type.
            return _configurations.Keys.Any(item => item.Key == configurationKey);
        }



        public void Register(DeviceConfiguration configuration, int groupKey)
        {
            if (!_groups.ContainsKey(groupKey))
            {
                throw new System.InvalidOperationException(
                    $"Configuration {configuration} cannot be registered because group {groupKey} was not registered previously");
            }

            // Equality is Key plus exact runtime type, so a different object with the same key and
            // type counts as a duplicate. It is detached from the group it was recorded under
            // before being added to groupKey.
            if (_configurations.ContainsKey(configuration))
            {
                DeviceConfiguration existing = _configurations.Keys.FirstOrDefault(config => config.Key == configuration.Key);
                _logger.WarnFormatted("Configuration {0} already existed in the container previously.  Removing previous {1} and re-adding {0}.", configuration, existing);
                RemoveConfiguration(configuration, _configurations[configuration].GroupKey);
            }

            ConfigurationGroup group = _groups[groupKey];
            _configurations.Add(configuration, group);
            group.Configurations.Add(configuration);
        }

        public bool RemoveConfiguration(DeviceConfiguration configuration, int groupKey)
        {

            if (_groups.ContainsKey(groupKey))
            {
                ConfigurationGroup group = _groups[groupKey];
                if (!group.Configurations.Remove(configuration))
                {
                    _logger.WarnFormatted("Configuration {0} did not exist in the group {1}", configuration, group);
                }
            }
            else
            {
                // Shouldn't really happen but if it actually does, continue to see if removing from Configurations is successful
                _logger.WarnFormatted("Configuration group {0} did not exist to remove configuration {1} from", groupKey, configuration);
            }

            // Returns false only when the dictionary lacked the configuration. A missing group, or
            // a configuration missing from its group, is only logged.
            if (!_configurations.Remove(configuration))
            {
                _logger.WarnFormatted("Configuration {0} was not registered previously and cannot be removed", configuration);
                return false;
            }

            return true;
        }

        public ConfigurationContainer Container => this;

        public void Save(ISettingStore settingStore)
        {
            // Only configurations that implement IPersistableConfiguration write anything. All
            // others are skipped.
            foreach (var config in _configurations.Keys)
            {
                if (config is IPersistableConfiguration persistableConfiguration)
                {
                    persistableConfiguration.OnPersistData(settingStore);
                }
            }
        }

        public DeviceConfiguration GetConfiguration(int key)
        {
            // Returns null when no configuration has that key.
            return _configurations.Keys.FirstOrDefault(config => config.Key == key);

        }

        public const int RootGroup = -1;
        private readonly ConfigurationGroup _root = new ConfigurationGroup(RootGroup, "Configurations", 0);
        private readonly Dictionary<DeviceConfiguration, ConfigurationGroup> _configurations = new Dictionary<DeviceConfiguration, ConfigurationGroup>();
        private readonly Dictionary<int, ConfigurationGroup> _groups = new Dictionary<int, ConfigurationGroup>();
    }
}
