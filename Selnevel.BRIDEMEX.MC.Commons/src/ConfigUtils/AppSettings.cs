/*
 * Reads and writes named entries in the appSettings section of the application's own configuration
 * file. Three properties can be set and persist the new value to the file. The other three are
 * read-only, and every getter returns null when its entry is missing.
 */
using System.Collections.Concurrent;
using System.Configuration;

namespace Selnevel.BRIDEMEX.MC.Commons.ConfigUtils
{
    public static class AppSettings
    {
        private static void SetAppSettings(string key, string value)
        {
            // Edits go through a separately opened Configuration object, while the existence check
            // below uses the cached ConfigurationManager.AppSettings.
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A new key is added and an existing one updated; Save with Modified writes only the
            // changed settings.
            if (ConfigurationManager.AppSettings.Get(key) == null)
            {
                configuration.AppSettings.Settings.Add(key, value);
            }
            else
            {
                configuration.AppSettings.Settings[key].Value = value;
            }
            configuration.Save(ConfigurationSaveMode.Modified);
            // After the refresh, the next ConfigurationManager.AppSettings read sees the value
            // just saved, including the existence check of a later call.
            ConfigurationManager.RefreshSection("appSettings");
        }
        public static string HttpPort
        {
            get
            {
                return ConfigurationManager.AppSettings.Get("HttpPort");
            }
            set
            {
                SetAppSettings("HttpPort", value);
            }
        }
        public static string HttpsPort
        {
            get
            {
                return ConfigurationManager.AppSettings.Get("HttpsPort");
            }
            set
            {
                SetAppSettings("HttpsPort", value);
            }
        }
        public static string SiteAddress
        {
            get
            {
                return ConfigurationManager.AppSettings.Get("SiteAddress");
            }
            set
            {
                SetAppSettings("SiteAddress", value);
            }
        }
        public static string L10NResourcePath
        {
            get
            {
                return ConfigurationManager.AppSettings.Get("L10NResourcePath");
            }
        }
        public static string DbDefPath
        {
            get
            {
                return ConfigurationManager.AppSettings.Get("DbDefPath");
            }
        }
        public static string ResoucePath
        {
            get
            {
                return ConfigurationManager.AppSettings.Get("ResoucePath");
            }
        }
    }
}
