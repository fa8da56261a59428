/*
 * Combines the container and persistence contracts into one manager interface. Extension methods
 * forward group and configuration registration to the manager's Container.
 */
namespace SELVEREN.Common.Configurations
{
    public interface IConfigurationManager: IConfigurationManagerContainer, IPersistableConfiguration
    {
    }

    public static class ConfigurationManagerExtensions
    {
        public static void RegisterGroup(this IConfigurationManager manager, int groupKey, string displayName, int parentKey = ConfigurationContainer.RootGroup, int sortOrder = 0)
        {
            // Follows the container's rules: an existing key is renamed and reordered, not moved
            // to a new parent.
            manager.Container.RegisterConfigurationGroup(groupKey, displayName, parentKey, sortOrder);
        }

        public static void Register(this IConfigurationManager manager, DeviceConfiguration configuration, int groupKey)
        {
            manager.Container.Register(configuration, groupKey);
        }

        public static bool HasConfigurationGroup(this IConfigurationManager manager, int groupKey)
        {
            return manager.Container.HasConfigurationGroup(groupKey);
        }
    }
}
