/*
 * Carries one EULA text with its culture name, a fallback display name and a file index. It also
 * derives the culture's native name for JSON output.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Model
{
    public class EulaData
    {
        [JsonProperty(PropertyName = "culture")]
        public string Culture { get; set; }
        /// <summary>
        /// Read-only and computed on each get: null when Culture is null, and the framework's
        /// native name when the culture is known (for example "de-DE" gives "Deutsch
        /// (Deutschland)"). It falls back to DefaultName when the lookup throws.
        /// </summary>
        [JsonProperty(PropertyName = "nativeName")]
        public string NativeName
        {
            get
            {
                if (Culture == null)
                {
                    return null;
                }

                try
                {
                    return CultureInfo.GetCultureInfo(Culture).NativeName;
                }
                catch
                {
                    return DefaultName;
                }
            }
        }

        [JsonProperty(PropertyName = "defaultName")]
        public string DefaultName { get; set; }

        [JsonProperty(PropertyName = "fileIndex")]
        public int FileIndex { get; set; }

        [JsonProperty(PropertyName = "eula")]
        public string Eula { get; set; }
    }
}
