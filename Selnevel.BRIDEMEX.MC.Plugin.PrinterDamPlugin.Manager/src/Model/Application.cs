/*
 * Serializable description of an application package. Set fills the identity fields from a parsed
 * ManifestFile and chooses LoginApplication when the manifest declares a login service.
 * GetLogicalPath builds a storage path from the id and version. Set does not touch FileName,
 * LastModified or Eulas.
 */
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    public class Application
    {
        public const string APP_DA_ID = "e7654b49-3e65-4cd5-9d29-c4a5a436061a";
        public const string APP_DA_NAME = "Default Authentication/DepartmentID Authentication";

        public enum ApplicationType
        {
            /// <summary>
            /// Application
            /// </summary>
            Application,
            /// <summary>
            /// Login Application
            /// </summary>
            LoginApplication
        }

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "vendor")]
        public string Vendor { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum name, "Application" or "LoginApplication", instead
        /// of its number.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationType Type { get; set; }

        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Joins "public/", the id and the version with no separator. For example, id
        /// 11111111-1111-1111-1111-111111111111 with version "2.10" gives
        /// "public/11111111-1111-1111-1111-1111111111112.10".
        /// </summary>
        public string GetLogicalPath()
        {
            return "public/" + Id.ToString() + Version;
        }

        [JsonProperty(PropertyName = "eulas")]
        public IEnumerable<EulaData> Eulas { get; set; }

        public void Set(ManifestFile i_manifest)
        {
            Id = i_manifest.Id;
            Name = i_manifest.Name;
            Version = i_manifest.Version;
            Vendor = i_manifest.Vendor;
            // IsLoginService compares the manifest's type without regard to case, so
            // "loginservice" also selects LoginApplication.
            Type = (i_manifest.IsLoginService()) ?
                       ApplicationType.LoginApplication :
                       ApplicationType.Application;
        }
    }
}
