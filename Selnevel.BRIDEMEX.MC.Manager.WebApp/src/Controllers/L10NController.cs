/*
 * Exposes anonymous localization endpoints. The main one gathers all message resources for the
 * caller's language and adds product, brand, version, task-name and dashboard-color entries. It
 * then wraps the JSON in a small script that defines a global l10n lookup. Other routes return
 * plain message dictionaries for one resource or key prefix, the languages found as resource files
 * on disk, and a culture's native name. Product name and destination are read from the JSON config
 * once per process, with built-in defaults when they are unset.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.CoreBase.Log;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.ManagerCore.MaObject;
using Selnevel.BRIDEMEX.MC.ManagerCore.MaService;
using Selnevel.BRIDEMEX.MC.ManagerCore.MaTask;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Scheduler;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Tasks;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [AllowAnonymous]
    [RoutePrefix("api/v1/l10n")]
    public class L10NController : ApiController
    {

        /// <summary>
        /// Built by scanning the resource folder each time a controller instance is created, not
        /// cached across requests.
        /// </summary>
        private readonly IDictionary<String, String> Languages = GetLangs();

        private static String closure_pre =
            @"
var l10n = (function() {
var msgs = ";

        /// <summary>
        /// Closes the script: x(res, key) returns the message when present, including an empty
        /// string, and otherwise the text res:key, so a missing translation shows up visibly
        /// instead of as undefined.
        /// </summary>
        private static String closure_post = @";
return {
    x: function( res, key )
        {
        if ( msgs[ res ] && ( msgs[ res ][ key ] || msgs[ res ][ key ] == '' ) )
            {
            return msgs[ res ][ key ];
            }
        return res + ':' + key;
        }
    };
})();
";

        private static readonly String ProductName =
            new JsonConfigProvider().GetConfig("productName") ?? "imageWARE Enterprise Management Console";

        private static readonly String Destination = new JsonConfigProvider().GetConfig("destination") ?? "eu";

        private const string ResourcePathKey = "L10NResourcePath";

        private const string ResFiles = "base.*.resources";

        private const string ResFileRegEx = @"^base\.([\w-]+)\.resources$";

        [HttpGet]
        [Route("")]
        public HttpResponseMessage GetMessages()
        {
            String lang = NetUtils.GetUserLang(Request);
            var m = L10N.GetAllResourcesD(lang, Destination);
            m["base"].Add("browser-language", lang);
            m["base"].Add("productName", ProductName);
            m["base"].Add("destination", Destination);
            m["base"].Add("version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // Splits on the first space only: the default "imageWARE Enterprise Management
            // Console" gives brandName "imageWARE" and productWithoutBrand "Enterprise Management
            // Console", while a one-word name goes to the else branch.
            var parts = ProductName.Split(new char[] {' '}, 2);
            if (parts.Length == 2)
            {
                m["base"].Add("brandName", parts[0]);
                m["base"].Add("productWithoutBrand", parts[1]);
            }
            else
            {
                // The brand falls back by destination: "iW" for eu, otherwise "imageWARE".
                m["base"].Add("brandName", Destination == "eu" ? "iW" : "imageWARE");
                m["base"].Add("productWithoutBrand", "Enterprise Management Console");
            }
            m.Add("ownerClass", TaskControlProvider.GetL10NTaskNames(lang));
            m.Add("colors", ReadColorDefs());
            String s = JsonConvert.SerializeObject(m);
            // Splices the serialized dictionary between the two script fragments, so the JSON
            // becomes the value of msgs inside the closure.
            String r = closure_pre + s + closure_post;
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(r, Encoding.UTF8, "application/javascript");
            return response;
        }

        private IDictionary<String, String> ReadColorDefs()
        {
            var filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"resource\dashboards\colors.json");
            // Any failure while reading or parsing colors.json, such as a missing file or invalid
            // JSON, yields the built-in palette below so the script still carries colors.
            try
            {
                var json = File.ReadAllText(filepath);
                return
                    JsonConvert.DeserializeObject<IDictionary<String, String>>(json);
            }
            catch (Exception ex)
            {
                return
                    new Dictionary<String, String>
                    {
                        {"print_color", "#DFC641"},
                        {"print_bw", "#68B39F"},
                        {"print_simplex", "#EAC081"},
                        {"print_duplex", "#6CACCC"},

                        {"status_normal", "#55D2BA"},
                        {"status_warning", "#F6D820"},
                        {"status_error", "#F23E47"},
                        {"status_worst10_error", "#E87A7A"},
                        {"status_servicecall", "#A41713"},
                        {"power_on", "#55D2BA"},
                        {"power_sleep", "#449ECC"},
                        {"power_off", "#EA9754"},
                        {"power_noresponse", "#CD5D5D"},
                        {"power_unknown", "#D1D1D1"}
                    };
            }
        }

        [HttpGet]
        [Route("{res}")]
        public IDictionary<string, string> GetMessages(string res)
        {
            string lang = NetUtils.GetUserLang(Request);
            return L10N.GetAllResources(res, lang);
        }

        [HttpGet]
        [Route("{res}/{keyPrefix}")]
        public IDictionary<string, string> GetMessages(string res, string keyPrefix)
        {
            string lang = NetUtils.GetUserLang(Request);
            // Passes the configured destination along, which the single-resource route above does
            // not.
            return L10N.GetAllResourcesD(res, keyPrefix, lang, Destination);
        }

        public static IDictionary<String, String> GetLangs()
        {
            // The app setting holds a folder path relative to the application base directory.
            var basedir = ConfigurationManager.AppSettings[ResourcePathKey];
            var resDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, basedir);
            Regex regex = new Regex(ResFileRegEx, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // English is always listed first, whether or not a resource file exists for it.
            List<String> list = new List<string> {"en"};
            foreach (var resFile in Directory.GetFiles(resDir, ResFiles))
            {
                // Matches on the file name only: base.de-DE.resources captures de-DE, and names
                // the wildcard accepts but the pattern rejects are skipped.
                var matched = regex.Match(Path.GetFileName(resFile));
                if (matched.Success)
                {
                    list.Add(matched.Groups[1].Value);
                }
            }
            // Maps each tag to its native display name, e.g. en to English.
            return list.ToDictionary(l => l, l => CultureInfo.GetCultureInfo(l).NativeName);

        }

        [HttpGet]
        [Route("languages")]
        public IDictionary<string, string> GetLangulages()
        {
            return Languages;
        }

        [HttpGet]
        [Route("languageName/{lang}")]
        public String GetLanguageName(String lang)
        {
            try
            {
                // Unknown or malformed culture names throw, and the catch turns that into an empty
                // string instead of an error response.
                return CultureInfo.GetCultureInfo(lang).NativeName;
            }
            catch
            {
                return String.Empty;
            }
        }
    }

}
