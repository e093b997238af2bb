/*
 * Reads and writes one appSettings entry in a config file given by path; a missing file yields
 * null from reads and makes writes do nothing.
 */
using System.Configuration;
using System.IO;

namespace ChangeHttpsCertificate
{
	internal static class Config
	{
		public static string GetAppSettings(string path, string key)
		{
			return GetConfig(path)?.AppSettings.Settings[key]?.Value;
		}

		public static void SetAppSettings(string path, string key, string value)
		{
			Configuration config = GetConfig(path);
			if (config != null)
			{
				// Removing first means the key ends up holding exactly the new value, whether or
				// not it existed before.
				config.AppSettings.Settings.Remove(key);
				config.AppSettings.Settings.Add(new KeyValueConfigurationElement(key, value));
				config.Save();
			}
		}

		private static Configuration GetConfig(string path)
		{
			FileInfo file = new FileInfo(path);
			if (!file.Exists)
			{
				return null;
			}
			return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
			{
				ExeConfigFilename = file.FullName
			}, ConfigurationUserLevel.None);
		}
	}
}
