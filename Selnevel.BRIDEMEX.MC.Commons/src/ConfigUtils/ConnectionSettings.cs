/*
 * Resolves and updates named connection strings, first in the application's loaded configuration
 * and then in a file found by walking up from the directory of the application's configuration
 * file. Lookups never return null: a name found nowhere gives settings with an empty connection
 * string and provider name. Writers change the first matching file on that walk, or a given file,
 * and throw ConfigurationErrorsException when there is none.
 */
using System;
using System.Configuration;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Commons.ConfigUtils
{
    public static class ConnectionSettings
    {
        /// <summary>
        /// Default file name searched for in each directory; the leading separator lets it be
        /// appended straight to a directory path.
        /// </summary>
        internal const string FilenameWebConfig = "\\Web.config";
        private static readonly string PathSeparator = new string(Path.DirectorySeparatorChar, 1);

        public static ConnectionStringSettings GetConnectionSettings(string i_name)
        {
            return GetConnectionSettings(i_name, FilenameWebConfig);
        }

        public static ConnectionStringSettings GetConnectionSettings(string i_name, string i_configFileName)
        {
            if (string.IsNullOrEmpty(i_name))
            {
                throw new ArgumentException("null or empty name");
            }

            var postFix = AddPathSeparatorPostFix(i_configFileName);

            try
            {
                // A broken configuration throws ConfigurationErrorsException, which is caught so
                // the lookup falls through to the directory walk.
                var css = ConfigurationManager.ConnectionStrings[i_name];
                if (css != null)
                {
                    // Returns a new instance built from the found values rather than the object
                    // held by the loaded configuration.
                    return new ConnectionStringSettings(i_name, css.ConnectionString, css.ProviderName);
                }
            }
            catch (ConfigurationErrorsException)
            {
            }

            // Starting at the configuration file's own directory and moving to each parent, the
            // first file that defines the name with a non-empty connection string wins. With
            // C:\app\bin\app.exe.config and the default name, C:\app\bin\Web.config is checked
            // before C:\app\Web.config.
            var di = new FileInfo(GetConfigutaionFilePath()).Directory;
            do
            {
                var settings = GetConnectionSettingsFrom(i_name, di.FullName + postFix);
                if (!string.IsNullOrEmpty(settings.ConnectionString))
                {
                    return settings;
                }
                di = di.Parent;
            } while (di != null);

            return new ConnectionStringSettings(i_name, string.Empty, string.Empty);
        }

        private static string AddPathSeparatorPostFix(string i_configFileName)
        {
            // On Windows "Web.config" becomes "\Web.config", while "\Web.config" is kept as it is.
            return i_configFileName.StartsWith(PathSeparator) ? i_configFileName : PathSeparator + i_configFileName;
        }

        public static ConnectionStringSettings GetConnectionSettingsFrom(string i_name, string i_path)
        {
            // A missing file, a name the file does not define, or a file that fails to load all
            // give empty settings rather than an error.
            if (!File.Exists(i_path))
            {
                return new ConnectionStringSettings(i_name, string.Empty, string.Empty);
            }

            var settings = new ConnectionStringSettings(i_name, string.Empty, string.Empty);
            if (File.Exists(i_path))
            {
                try
                {
                    var connections = GetConfiguration(i_path).ConnectionStrings;
                    if (connections.ConnectionStrings[i_name] != null)
                    {
                        settings.ConnectionString = connections.ConnectionStrings[i_name].ConnectionString;
                        settings.ProviderName = connections.ConnectionStrings[i_name].ProviderName;
                    }
                }
                catch (ConfigurationErrorsException)
                {
                }
            }
            return settings;
        }

        public static void SetConnectionString(string i_connectionName, string i_connectionString, string i_providerName, bool i_overwrite)
        {
            SetConnectionString(i_connectionName, i_connectionString, i_providerName, i_overwrite, FilenameWebConfig);
        }

        public static void SetConnectionString(string i_connectionName, string i_connectionString, string i_providerName, bool i_overwrite, string i_configFileName)
        {
            var postFix = AddPathSeparatorPostFix(i_configFileName);

            // Walks the same directory chain as the lookup and writes only into the first file
            // that exists, even if a file higher up already defines the name.
            var di = new FileInfo(GetConfigutaionFilePath()).Directory;
            do
            {
                var configurationFile = new FileInfo(di.FullName + postFix);
                if (configurationFile.Exists)
                {
                    SetConnectionStringTo(i_connectionName, i_connectionString, i_providerName, i_overwrite, configurationFile.FullName);
                    return;
                }
                di = di.Parent;
            } while (di != null);
            // No file with that name exists in the configuration directory or any parent up to the
            // root.
            throw new ConfigurationErrorsException();
        }

        public static void SetConnectionStringTo(string i_connectionName, string i_connectionString, string i_providerName, bool i_overwrite)
        {
            SetConnectionStringTo(i_connectionName, i_connectionString, i_providerName, i_overwrite, null);
        }

        public static void SetConnectionStringTo(string i_connectionName, string i_connectionString, string i_providerName, bool i_overwrite, string i_configFilePath)
        {
            // A null path means the application's own configuration file.
            var configurationfile = new FileInfo(i_configFilePath ?? GetConfigutaionFilePath());
            if (!configurationfile.Exists)
            {
                throw new ConfigurationErrorsException();
            }

            var configuration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap {ExeConfigFilename = configurationfile.FullName},
                ConfigurationUserLevel.None);

            // An existing entry is changed only when i_overwrite is true and is otherwise left
            // untouched; a missing entry is added.
            if (configuration.ConnectionStrings.ConnectionStrings[i_connectionName] != null)
            {
                if (i_overwrite)
                {
                    configuration.ConnectionStrings.ConnectionStrings[i_connectionName].ConnectionString = i_connectionString;
                    configuration.ConnectionStrings.ConnectionStrings[i_connectionName].ProviderName = i_providerName;
                }
            }
            else
            {
                var css = new ConnectionStringSettings(i_connectionName, i_connectionString, i_providerName);
                configuration.ConnectionStrings.ConnectionStrings.Add(css);
            }
            configuration.Save();
        }

        private static System.Configuration.Configuration GetConfiguration(string i_path)
        {
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = i_path },
                ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Every directory walk in this class starts from the directory of this file.
        /// </summary>
        private static string GetConfigutaionFilePath()
        {
            return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        }
    }
}
