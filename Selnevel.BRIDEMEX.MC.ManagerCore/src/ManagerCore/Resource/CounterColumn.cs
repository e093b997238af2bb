/*
 * Pairs a counter column key with its display value for JSON output, and derives a numeric index
 * from the key's digits.
 */
using System.Text.RegularExpressions;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Resource
{
    public class CounterColumn
    {
        public CounterColumn(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; private set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; private set; }

        public int Index
        {
            get
            {
                // Every non-digit is stripped and the rest is parsed, so "col12" gives 12 and
                // "a1b2" also gives 12; a key with no digits gives -1.
                var columnIndex = re.Replace(Key, "");
                if (!string.IsNullOrEmpty(columnIndex))
                {
                    return int.Parse(columnIndex);
                }
                return -1;
            }
        }

        private static Regex re = new Regex("[^0-9]");
    }
}
