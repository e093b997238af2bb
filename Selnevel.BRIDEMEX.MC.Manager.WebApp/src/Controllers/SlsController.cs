/*
 * Serves software license information as files read from a resource/sls folder under the
 * application's base directory. GetList returns the license catalogue parsed from licenses.json
 * and sorted by name. GetLicense returns the text file whose name matches the route value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Help;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("api/v1/sls")]
    public class SlsController : ApiController
    {
        /// <summary>
        /// Both roots are built once, when the type is initialised.
        /// </summary>
        private static readonly string s_slsRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "resource", "sls");
        private static readonly string s_slsTextRoot = Path.Combine(s_slsRoot, "texts");

        [HttpGet]
        [Route("")]
        public ICollection<LicenseDTO> GetList()
        {
            var licenseFile = Path.Combine(s_slsRoot, "licenses.json");
            // A missing catalogue file gives 404 with a message rather than a file exception.
            if (!File.Exists(licenseFile))
                throw new McWebApiException(HttpStatusCode.NotFound, "Licenses not found.");

            var jsonString = File.ReadAllText(licenseFile);
            var list = JArray.Parse(jsonString).ToObject<LicenseDTO[]>();

            // Sorting by Name gives a stable display order whatever the order in the JSON array.
            return list.OrderBy(x => x.Name).ToArray();
        }

        [HttpGet]
        [Route("{name}")]
        public HttpResponseMessage GetLicense(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            // The route value gets ".txt" appended and is looked up only under the texts folder,
            // so "abc" maps to texts/abc.txt.
            var targetFileInfo = new FileInfo(Path.Combine(s_slsTextRoot, name + ".txt"));

            // Prevent browsing the directories
            if (targetFileInfo.Attributes.HasFlag(FileAttributes.Directory))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            // The texts root is passed along with the full path so the helper knows which base
            // directory the file belongs to.
            return Helper.ReturnFileAsContent(targetFileInfo.FullName, s_slsTextRoot);
        }
    }
}
