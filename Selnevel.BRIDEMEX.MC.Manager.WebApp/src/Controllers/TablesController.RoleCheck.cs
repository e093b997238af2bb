using System.Linq;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    public partial class TablesController
    {
        /// <summary>
        /// A table whose settings class carries [Authorize(Roles = ...)] is open only to those
        /// roles; others to every signed-in user the action lets in.
        /// </summary>
        private bool HasAuthorizedRoles(TableSettings i_settings)
        {
            return i_settings.GetType().GetCustomAttributes(typeof(AuthorizeAttribute), true).Cast<AuthorizeAttribute>()
                .All(a => string.IsNullOrEmpty(a.Roles) || a.Roles.Split(',').Any(r => User.IsInRole(r.Trim())));
        }
    }
}
