/*
 * Declares a string-keyed setting store with string, object and typed reads and writes, and hooks
 * that let a configuration save into it or reload from it.
 */
namespace SELVEREN.Common.Configurations
{
    public interface IPersistableConfiguration
    {
        void OnPersistData(ISettingStore settingStorage);
        void OnRefresh(ISettingStore settingStore);
    }

    public interface ISettingStore
    {
        void Save(string setting, string value);
        void Save(string setting, object value);

        string Get(string setting);
        T Get<T>(string setting);
    }
}
