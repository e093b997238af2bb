using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Facts about the Manager's machine that the account pages ask for.
    /// </summary>
    public class CommonsController : ApiController
    {
        /// <summary>
        /// The machine belongs to a directory domain (Windows integrated sign-in is possible).
        /// </summary>
        public static bool IsInDomain()
        {
            try
            {
                return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain() != null;
            }
            catch
            {
                return false;
            }
        }

        public class AuditCategory
        {
            public string Name { get; set; }
            /// <summary>"&lt;res&gt;:&lt;key&gt;" for L10N.X; no resource holds category texts, so the name itself.</summary>
            public string L10n { get; set; }
        }

        /// <summary>
        /// Audit categories by owner: "app" holds the Manager's own (Helper.AuditCategories).
        /// </summary>
        public static IDictionary<string, List<AuditCategory>> GetAuditCategories()
        {
            return new Dictionary<string, List<AuditCategory>>
            {
                ["app"] = typeof(Libraries.Helper.AuditCategories).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(f => (string)f.GetValue(null)).Select(n => new AuditCategory { Name = n, L10n = n }).ToList()
            };
        }
    }
}
