/*
 * Two JSON-mapped carriers. The request holds a name, an id, a logical path and a password; the
 * result holds a numeric result, group and node names, and a label-to-value contents map.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    public class DscDataCreate
    {
        [JsonProperty(PropertyName = "name")]
        public string Name;

        /// <summary>
        /// The JSON key "id" binds to MonitorItemsId.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Guid MonitorItemsId;

        [JsonProperty(PropertyName = "path")]
        public string DcmDataLogicalPath;

        [JsonProperty(PropertyName = "pass")]
        public string DcmDataPassword;
    }

    public class DscDataCreateResult
    {
        [JsonProperty(PropertyName = "result")]
        public int Result;

        [JsonProperty(PropertyName = "groups")]
        public string[] Groups;

        [JsonProperty(PropertyName = "nodes")]
        public string[] Nodes;

        [JsonProperty(PropertyName = "contents")]
        public IDictionary<string, string> Contents;
    }
}
