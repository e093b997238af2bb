namespace Selnevel.BRIDEMEX.MC.Commons.ConfigProvider
{
    /// <summary>
    /// External config provider interface. Exists to abstract config access of all types, key/value (ConfigMgr), 
    /// RegistryKey, text file, etc.
    /// Anybody who wants to add config providers should implement this interface and plug into ConfigMgr     
    /// </summary>
    public interface IConfigProvider
    {
        /// <summary>
        /// Gets the config value with the specified key
        /// </summary>
        /// <param name="key">Config key</param>
        string GetConfig(string key);

        /// <summary>
        /// Saves the config 
        /// </summary>
        /// <param name="key">Config key</param>
        /// <param name="value">Config value</param>
        void SetConfig(string key, string value);
    }
}
