/*
 * Stores string settings in one JSON file shared by all instances through static state, merged
 * over a defaults file. The first instance loads the file under a lock, and each SetConfig updates
 * the shared dictionary and rewrites the whole file. Values whose key has the secure prefix are
 * reversed, encrypted with their own key name as password and Base64-encoded; reading undoes those
 * steps in the opposite order.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Commons.ConfigProvider
{
    public class JsonConfigProvider : IConfigProvider
    {
        #region Consts
        private const string DataDirectoryName = "app_data";
        private const string DefaultDataFileName = "configs.default.json";
        private const string DataFileName = "configs.json";
        #endregion

        #region Variables
        private static FileInfo s_jsonFile = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataDirectoryName, DataFileName));
        #endregion

        #region Set Path
        public static void SetConfigFile(string path)
        {
            // The path can change only before the first instance has loaded the settings.
            if (s_configs != null)
            {
                throw new InvalidOperationException("default path is already used.");
            }
            // A relative path is resolved against the base directory, and Path.Combine keeps an
            // absolute path as it is. The defaults file stays at app_data/configs.default.json
            // either way.
            s_jsonFile = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }
        #endregion

        #region Variables
        private static IDictionary<string, string> s_configs;

        private static object s_locker = new object();
        #endregion

        #region Initialization
        public JsonConfigProvider()
        {
            if (s_configs == null)
            {
                lock (s_locker)
                {
                    if (s_configs == null)
                    {
                        Load(this);
                    }
                }
            }
        }

        private static void Load(IConfigProvider provider)
        {
            if (s_jsonFile.Exists)
            {
                var json = File.ReadAllText(s_jsonFile.FullName);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    // Entries from the settings file replace defaults that have the same key.
                    s_configs = GetDefaults();
                    var source = JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(json);
                    foreach (var key in source.Keys)
                    {
                        s_configs[key] = source[key];
                    }

                    // The crypto values come from the merged entries, so secure values written in
                    // an earlier run decrypt again.
                    ConfigProvider.LoadInitialData(provider);
                    return;
                }
            }

            // The dictionary must exist before Initialize, because Initialize writes its generated
            // entries through SetConfig, which also saves the file.
            s_configs = new ConcurrentDictionary<string, string>();

            ConfigProvider.Initialize(provider);

            // Defaults are merged in memory after Initialize, so a default with the same key
            // replaces the generated value. They are not saved here, but every later load merges
            // them again.
            foreach (var kvp in GetDefaults())
            {
                s_configs[kvp.Key] = kvp.Value;
            }
        }

        private static ConcurrentDictionary<string, string> GetDefaults()
        {
            var f = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataDirectoryName, DefaultDataFileName));
            if (f.Exists)
            {
                var json = File.ReadAllText(f.FullName);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    return JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(json);
                }
            }
            return new ConcurrentDictionary<string, string>();
        }

        private void Save()
        {
            if (!s_jsonFile.Directory.Exists)
            {
                s_jsonFile.Directory.Create();
            }
            // Escaped CRLF sequences inside JSON string values become real line breaks in the file
            // text.
            var json = JsonConvert.SerializeObject(s_configs, Formatting.Indented).Replace("\\r\\n", "\r\n");
            // The write is tried at most four times, with i running from 3 down to 0, and stops at
            // the first success; if every attempt fails, the exception is dropped.
            for (int i = 3; i >= 0; --i)
            {
                try
                {
                    File.WriteAllText(s_jsonFile.FullName, json);
                    break;
                }
                catch
                {
                }
            }
        }
        #endregion

        public string GetConfig(string key)
        {
            string value;
            if (!s_configs.TryGetValue(key, out value))
            {
                return null;
            }

            if (ConfigProvider.IsSecureKey(key) && value != null)
            {
                // For example, SetConfig("$pw", "abc") stores the Base64 of the encrypted "cba",
                // and this branch decrypts it, decodes it and reverses it back to "abc".
                var d = Convert.FromBase64String(value);
                var v = Encoding.UTF8.GetString(Dec(key, d));
                value = new string(v.Reverse().ToArray());
            }

            return value;
        }

        public void SetConfig(string key, string value)
        {
            if (value != null)
            {
                var setting = value;
                if (ConfigProvider.IsSecureKey(key))
                {
                    var v = new string(value.Reverse().ToArray());
                    var d = Encoding.UTF8.GetBytes(v);
                    setting = Convert.ToBase64String(Enc(key, d));
                }

                s_configs[key] = setting;
            }
            else
            {
                // A null value removes the key, and the file is rewritten in both cases.
                s_configs.Remove(key);
            }
            Save();
        }

        private static byte[] Enc(string pass, byte[] data)
        {
            return ConfigProvider.En(pass, data);
        }

        private static byte[] Dec(string pass, byte[] data)
        {
            return ConfigProvider.De(pass, data);
        }
    }
}
