using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.ConfigUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.G10NUtils
{
    /// <summary>
    /// Localized texts. Each resource is a flat JSON object of key/text pairs in the folder named
    /// by the "L10NResourcePath" app setting (default "resource/l10n" under the base directory):
    /// "&lt;res&gt;.resources" holds the English texts, "&lt;res&gt;.&lt;lang&gt;.resources" another language.
    /// A key "&lt;key&gt;@&lt;destination&gt;" replaces "&lt;key&gt;" for that destination.
    /// </summary>
    public static class L10N
    {
        private const string DefaultPath = "resource/l10n";
        private const string Extension = ".resources";

        private static readonly ConcurrentDictionary<string, IDictionary<string, string>> s_files =
            new ConcurrentDictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private static string ResourceDir =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppSettings.L10NResourcePath ?? DefaultPath);

        /// <summary>
        /// Text of key in resource res for lang ("ja-JP" tries "ja-JP", "ja", then English); the key
        /// itself when no file holds it.
        /// </summary>
        public static string X(string res, string key, string lang)
        {
            if (res == null || key == null)
            {
                return key;
            }
            foreach (var name in FileNames(res, lang))
            {
                if (Load(name).TryGetValue(key, out var text))
                {
                    return text;
                }
            }
            return key;
        }

        /// <summary>
        /// resKey is "&lt;res&gt;:&lt;key&gt;".
        /// </summary>
        public static string X(string resKey, string lang)
        {
            var pos = resKey?.IndexOf(':') ?? -1;
            return pos < 0 ? resKey : X(resKey.Substring(0, pos), resKey.Substring(pos + 1), lang);
        }

        /// <summary>
        /// Every text of res for lang, English texts filling the gaps.
        /// </summary>
        public static IDictionary<string, string> GetAllResources(string res, string lang)
        {
            var all = new Dictionary<string, string>();
            foreach (var name in FileNames(res, lang).Reverse())
            {
                foreach (var pair in Load(name))
                {
                    all[pair.Key] = pair.Value;
                }
            }
            return all;
        }

        /// <summary>
        /// Texts of res whose key starts with keyPrefix, with the destination's own texts.
        /// </summary>
        public static IDictionary<string, string> GetAllResourcesD(string res, string keyPrefix, string lang, string destination)
        {
            var all = ForDestination(GetAllResources(res, lang), destination);
            return all.Where(p => p.Key.StartsWith(keyPrefix ?? "", StringComparison.Ordinal))
                      .ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// Texts of every resource in the folder, keyed by resource name.
        /// </summary>
        public static IDictionary<string, IDictionary<string, string>> GetAllResourcesD(string lang, string destination)
        {
            var result = new Dictionary<string, IDictionary<string, string>>();
            var dir = ResourceDir;
            if (!Directory.Exists(dir))
            {
                return result;
            }
            foreach (var file in Directory.GetFiles(dir, "*" + Extension))
            {
                var name = Path.GetFileName(file);
                var res = name.Substring(0, name.IndexOf('.'));
                if (!result.ContainsKey(res))
                {
                    result.Add(res, ForDestination(GetAllResources(res, lang), destination));
                }
            }
            return result;
        }

        private static IDictionary<string, string> ForDestination(IDictionary<string, string> all, string destination)
        {
            var result = all.Where(p => p.Key.IndexOf('@') < 0).ToDictionary(p => p.Key, p => p.Value);
            var suffix = "@" + destination;
            foreach (var pair in all.Where(p => p.Key.EndsWith(suffix, StringComparison.Ordinal)))
            {
                result[pair.Key.Substring(0, pair.Key.Length - suffix.Length)] = pair.Value;
            }
            return result;
        }

        /// <summary>
        /// File names from the most specific language to English.
        /// </summary>
        private static IEnumerable<string> FileNames(string res, string lang)
        {
            var names = new List<string>();
            if (!string.IsNullOrEmpty(lang))
            {
                names.Add(res + "." + lang + Extension);
                var dash = lang.IndexOf('-');
                if (dash > 0)
                {
                    names.Add(res + "." + lang.Substring(0, dash) + Extension);
                }
            }
            names.Add(res + Extension);
            return names;
        }

        private static IDictionary<string, string> Load(string fileName)
        {
            return s_files.GetOrAdd(fileName, name =>
            {
                var path = Path.Combine(ResourceDir, name);
                if (!File.Exists(path))
                {
                    return new Dictionary<string, string>();
                }
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                       ?? new Dictionary<string, string>();
            });
        }
    }
}
