/*
 * Extends Package with one extra value, carried in JSON as "function".
 */
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Plugin
{
    public class Plugin : Package
    {
        [JsonProperty("function")]
        public string Function
        {
            get;
            set;
        }
    }
}
