/*
 * Loads function definitions, each an id and an l10n string, from every .json file in
 * resource/functions once, when the class is first used. Every call returns that same sequence, so
 * files added later are not seen until the process restarts.
 */
using System.Collections.Generic;
using System.IO;

using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Resource
{
    public class Functions
    {
        private static readonly string s_functionsPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "resource", "functions");
        private static IEnumerable<Function> s_functions = JsonHelper.FromFilesMultiple<Function>(s_functionsPath, "*.json");

        public class Function
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "l10n")]
            public string L10n { get; set; }
        }
        public static IEnumerable<Function> GetFunctions()
        {
            return s_functions;
        }
    }
}
