/*
 * Serves dashboard configuration over HTTP: dashboard kinds and the panel menu are read from JSON
 * files under resource/dashboards, common panels and per-user panels are stored and changed
 * through DashboardProvider, and dashboard data comes from a data source created by name. Kinds
 * are filtered by the caller's roles and disabled functions, and that filtered list also limits
 * which user panels are returned. Every create, update, move and delete runs under one static lock
 * shared by all controller instances, and each opens and disposes its own provider. User-panel
 * endpoints compare panel owners with the caller through IsAdminOrApiOrMyself, while common-panel
 * endpoints are limited to Admin and API by attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DashBoard;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Dashboard;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Common-panel endpoints are limited to Admin and API callers by attribute; user-panel and
    /// read endpoints also admit Manager and User, and their ownership rules are enforced in code.
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/dashboards")]
    public class DashBoardsController : ApiController
    {
        #region dashboard kinds
        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("kinds")]
        public ICollection<DashBoard> GetDashBoardkinds()
        {
            // Roles are lower-cased here and each kind's Role below, so matching ignores case.
            string[] roles;
            using (var accountProvider = new AccountProvider())
            {
                var user = accountProvider.GetUser(User.Identity.Name);
                // An unknown user leaves roles null, which the next check turns into an empty
                // result rather than an error.
                roles = user?.Roles.Select(r => r.ToLowerInvariant()).ToArray();
            }
            if (roles == null || !roles.Any())
                return Array.Empty<DashBoard>();
            // A kind with no Role is visible to everyone, and an admin sees every kind; for
            // example, roles {"manager"} keep a kind with Role "Manager" but drop one with Role
            // "User".
            var safe = ReadDashBoardKinds()
                .Where(b => string.IsNullOrEmpty(b.Role) || CanDisplayBords(roles, b.Role.ToLowerInvariant())).ToList();
            // Kinds left after the role filter are dropped again when their Function is disabled
            // for this user; kinds without a Function always stay.
            var disabled = Helper.DisabledFunctions(User.Identity.Name);
            if (disabled.Any())
            {
                safe = safe.Where(b => string.IsNullOrEmpty(b.Function) || !disabled.Contains(b.Function)).ToList();
            }
            return safe;
        }

        /// <summary>
        /// Expects both arguments already lower-cased, which is why "admin" is compared in lower
        /// case.
        /// </summary>
        private bool CanDisplayBords(string[] roles, string role)
        {
            return roles.Contains("admin") || roles.Contains(role);
        }

        /// <summary>
        /// Files are read on every call with no caching, and any failure such as a missing folder
        /// or bad JSON yields an empty list, so callers cannot tell an error from having no kinds.
        /// </summary>
        private static ICollection<DashBoard> ReadDashBoardKinds()
        {
            try
            {
                return JsonHelper.FromFilesMultiple<DashBoard>(Path.Combine("resource", "dashboards"), "*.json");
            }
            catch
            {
                return Array.Empty<DashBoard>();
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("settings/{name}")]
        public object GetDefaultSettings(string name)
        {
            return ReadDefaultSettings(name);
        }

        /// <summary>
        /// Returns null for a rejected name, an empty folder or any read error; First() throws on
        /// an empty result and the catch turns that into null as well.
        /// </summary>
        private static object ReadDefaultSettings(string name)
        {
            try
            {
                if (!IsSingleFolderName(name))
                {
                    return null;
                }
                // Only the first object read from the named settings folder is returned, even if
                // it holds several JSON files.
                return JsonHelper.FromFilesSingle<object>(Path.Combine("resource", "dashboards", "settings", name), "*.json").First();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts only a bare name that stays directly inside the settings folder: "sales" passes,
        /// "a/b" fails because GetFileName returns "b", and "." and ".." are rejected explicitly
        /// because GetFileName returns them unchanged.
        /// </summary>
        private static bool IsSingleFolderName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name == Path.GetFileName(name);
        }
        #endregion

        #region panel menu

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("panelmenu")]
        public ICollection<PanelMenu> GetPanelMenu()
        {
            return ReadPanelMenu();
        }
        /// <summary>
        /// Same failure rule as the kinds: any read error yields an empty menu. Unlike the kinds,
        /// the menu is not filtered by role.
        /// </summary>
        private static ICollection<PanelMenu> ReadPanelMenu()
        {
            try
            {
                return JsonHelper.FromFilesMultiple<PanelMenu>(Path.Combine("resource", "dashboards", "menu"), "*.json");
            }
            catch
            {
                return Array.Empty<PanelMenu>();
            }
        }
        #endregion

        #region: DashBoard Configuration

        [Authorize(Roles = "Admin, API")]
        [HttpGet]
        [Route("common/panels")]
        public ICollection<Panel> GetDashBoards()
        {
            using (var dashBoardProvider = new DashboardProvider())
            {
                // ToList runs inside the using block so the panels are fully read before the
                // provider is disposed.
                return dashBoardProvider.GetPanels().ToList();
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("user/{userId}")]
        public ICollection<UserPanel> GetUserDashBoards(Guid userId)
        {
            // Ownership is checked before anything is loaded, so a Manager or User asking for
            // another user's id gets 403.
            if (!IsAdminOrApiOrMyself(userId))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
            }
            // The visible kinds are those of the caller, not of the target user, so an admin
            // viewing someone else's panels sees those of every kind visible to the admin.
            var dashboardClasses = GetDashBoardkinds().Select(k => k.DataClassNamePrefix).ToList();
            ICollection<UserPanel> panels;
            using (var dashBoardProvider = new DashboardProvider())
            {
                panels = dashBoardProvider.GetUserPanels(userId)
                    .Where(p => dashboardClasses.Contains(p.DataClassNamePrefix)).ToList();
            }
            return panels;
        }

        [Authorize(Roles = "Admin, API")]
        [HttpGet]
        [Route("common/panels/{panelId}")]
        public Panel GetDashBoard(Guid panelId)
        {
            Panel panel;
            using (var dashBoardProvider = new DashboardProvider())
            {
                panel = dashBoardProvider.GetPanel(panelId);
            }
            // A missing panel is reported as 404 after the provider has been disposed.
            if (panel == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound);
            }
            return panel;
        }
        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("user/panels/{panelId}")]
        public UserPanel GetUserDashBoard(Guid panelId)
        {
            UserPanel panel;
            using (var dashBoardProvider = new DashboardProvider())
            {
                // Existence is checked before ownership, so a missing id yields 404 whatever the
                // caller's role.
                panel = dashBoardProvider.GetUserPanel(panelId);
            }
            if (panel == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound);
            }
            if (!IsAdminOrApiOrMyself(panel.UserId))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
            }
            return panel;
        }

        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("common/create")]
        public Panel AddDashBoard(Panel panel)
        {
            // AddPanel returning null falls out of the lock and ends in 400.
            lock (locker)
            {
                Panel newPanel;
                using (var dashBoardProvider = new DashboardProvider())
                {
                    newPanel = dashBoardProvider.AddPanel(panel);
                }
                if (newPanel != null)
                {
                    return newPanel;
                }
            }
            throw new McWebApiException(HttpStatusCode.BadRequest);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpPost]
        [Route("user/create")]
        public UserPanel AddUserDashBoard(UserPanel panel)
        {
            // A null body skips this check and is handed on to the provider; if nothing comes
            // back, the request ends in 400.
            if (panel != null && !IsAdminOrApiOrMyself(panel.UserId))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
            }
            lock (locker)
            {
                UserPanel newPanel;
                using (var dashBoardProvider = new DashboardProvider())
                {
                    // If a stored panel with the same id exists, it must also belong to the
                    // caller, so both the submitted owner and the stored owner are checked.
                    var storedPanel = panel == null ? null : dashBoardProvider.GetUserPanel(panel.PanelId);
                    if (storedPanel != null && !IsAdminOrApiOrMyself(storedPanel.UserId))
                    {
                        throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
                    }
                    newPanel = dashBoardProvider.AddUserPanel(panel);
                }
                if (newPanel != null)
                {
                    return newPanel;
                }
            }
            throw new McWebApiException(HttpStatusCode.BadRequest);
        }

        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("common/edit/{panelId}")]
        public Panel UpdateDashBoard(Guid panelId, Panel panel)
        {
            // The route id and the body's PanelId must match, otherwise 400 before any storage
            // access.
            if (panel == null || panelId != panel.PanelId)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest);
            }
            lock (locker)
            {
                Panel updatedPanel;
                using (var dashBoardProvider = new DashboardProvider())
                {
                    // Checked inside the lock, so no other locked operation of this controller can
                    // run between this check and the update.
                    if (dashBoardProvider.GetPanel(panel.PanelId) == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound);
                    }

                    try
                    {
                        updatedPanel = dashBoardProvider.UpdatePanel(panel);
                    }
                    catch (Exception ex)
                    {
                        // Any provider failure becomes a 500 carrying the exception message.
                        throw new McWebApiException(HttpStatusCode.InternalServerError, ex.Message);
                    }

                }
                return updatedPanel;
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpPost]
        [Route("user/edit/{panelId}")]
        public UserPanel UpdateUserDashBoard(Guid panelId, UserPanel panel)
        {
            if (panel == null || panelId != panel.PanelId)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest);
            }
            lock (locker)
            {
                UserPanel updatedPanel;
                using (var dashBoardProvider = new DashboardProvider())
                {
                    var storedPanel = dashBoardProvider.GetUserPanel(panel.PanelId);
                    if (storedPanel == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound);
                    }
                    // Both owners must pass: the stored one so a caller cannot edit another user's
                    // panel, the submitted one so a caller cannot hand a panel to another user.
                    if (!IsAdminOrApiOrMyself(storedPanel.UserId) || !IsAdminOrApiOrMyself(panel.UserId))
                    {
                        throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
                    }

                    try
                    {
                        updatedPanel = dashBoardProvider.UpdateUserPanel(panel);
                    }
                    catch (Exception ex)
                    {
                        throw new McWebApiException(HttpStatusCode.InternalServerError, ex.Message);
                    }

                }
                return updatedPanel;
            }
        }

        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("common/moveup/{panelId}")]
        public bool MoveUpDashBoard(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.Up);
        }

        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("common/movedown/{panelId}")]
        public bool MoveDownDashBoard(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.Down);
        }

        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("common/movetop/{panelId}")]
        public bool MoveDashBoardToTop(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.ToTop);
        }

        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("common/movebottom/{panelId}")]
        public bool MoveDashBoardToBottom(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.ToBottom);
        }

        [Authorize(Roles = "Admin, API")]
        [HttpDelete]
        [Route("common/delete/{panelId}")]
        public bool DeleteDashBoard(Guid panelId)
        {
            // Deletion goes through the move path with the Delete distance; -1 skips the order
            // check.
            return MoveDashboardPanel(panelId, -1, DashboardProvider.MoveDistance.Delete);
        }

        /// <summary>
        /// A positive currentOrder must equal the stored DisplayOrder, otherwise 400; for example,
        /// a client sending 3 for a panel now at 4 is refused, while 0 or a negative value skips
        /// the check.
        /// </summary>
        private bool MoveDashboardPanel(Guid panelId, int currentOrder, DashboardProvider.MoveDistance distance)
        {
            lock (locker)
            {
                using (var dashBoardProvider = new DashboardProvider())
                {
                    if (dashBoardProvider.GetPanel(panelId) == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound);
                    }
                    // The panel is read a second time here to compare its order.
                    if (currentOrder > 0 && dashBoardProvider.GetPanel(panelId).DisplayOrder != currentOrder)
                    {
                        throw new McWebApiException(HttpStatusCode.BadRequest);
                    }
                    try
                    {
                            // The provider's result is returned as the response body.
                            return dashBoardProvider.MovePanel(panelId, distance);
                    }
                    catch (Exception ex)
                    {
                        throw new McWebApiException(HttpStatusCode.InternalServerError, ex.Message);
                    }
                }
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpPost]
        [Route("user/moveup/{panelId}")]
        public bool MoveUpUserDashBoard(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveUserDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.Up);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpPost]
        [Route("user/movedown/{panelId}")]
        public bool MoveDownUserDashBoard(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveUserDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.Down);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpPost]
        [Route("user/movetop/{panelId}")]
        public bool MoveUserDashBoardToTop(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveUserDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.ToTop);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpPost]
        [Route("user/movebottom/{panelId}")]
        public bool MoveUserDashBoardToBottom(Guid panelId, [FromBody]int currentOrder)
        {
            return MoveUserDashboardPanel(panelId, currentOrder, DashboardProvider.MoveDistance.ToBottom);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpDelete]
        [Route("user/delete/{panelId}")]
        public bool DeleteUserDashBoard(Guid panelId)
        {
            return MoveUserDashboardPanel(panelId, -1, DashboardProvider.MoveDistance.Delete);
        }

        /// <summary>
        /// Same flow as MoveDashboardPanel but for user panels, with the ownership check placed
        /// after the not-found check and before the order check.
        /// </summary>
        private bool MoveUserDashboardPanel(Guid panelId, int currentOrder, DashboardProvider.MoveDistance distance)
        {
            lock (locker)
            {
                using (var dashBoardProvider = new DashboardProvider())
                {
                    var storedPanel = dashBoardProvider.GetUserPanel(panelId);
                    if (storedPanel == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound);
                    }
                    if (!IsAdminOrApiOrMyself(storedPanel.UserId))
                    {
                        throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
                    }
                    if (currentOrder > 0 && storedPanel.DisplayOrder != currentOrder)
                    {
                        throw new McWebApiException(HttpStatusCode.BadRequest);
                    }
                    try
                    {
                        return dashBoardProvider.MoveUserPanel(panelId, distance);
                    }
                    catch (Exception ex)
                    {
                        throw new McWebApiException(HttpStatusCode.InternalServerError, ex.Message);
                    }
                }
            }
        }

        private bool IsAdminOrApiOrMyself(Guid userId)
        {
            // User and Manager callers may act only on their own panels; Admin and API callers on
            // any user's.
            if (User.IsInRole("Admin") || User.IsInRole("API"))
            {
                return true;
            }
            // Manager and User callers are matched by login name to their account; an unknown
            // account yields false, so every ownership check fails.
            using (var accountProvider = new AccountProvider())
            {
                var user = accountProvider.GetUser(User.Identity.Name);
                return user != null && user.UserId == userId;
            }
        }

        #endregion

        #region: DashBoard Data
        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpPost]
        [Route("dashboard/data")]
        public string GetDashBoardData(DataSourceRequest dataRequest)
        {
            // Passes the first Accept-Language value to the data source, or null when the header
            // is absent.
            var language = Request.Headers.AcceptLanguage.FirstOrDefault()?.Value;
            DashboardDataSource dataSource;
            try
            {
                // Creation runs inside the try, so a null request or a prefix the factory cannot
                // create is caught and ends in 404 like a missing data source.
                dataSource = DefaultDashboardDataSource.Create(dataRequest.DataClassNamePrefix, language, User.Identity.Name);
            }
            catch
            {
                dataSource = null;
            }
            if (dataSource != null)
            {
                var data = dataSource.GetData(dataRequest);
                // An empty or null result is also reported as 404.
                if (string.IsNullOrEmpty(data))
                {
                    throw new McWebApiException(HttpStatusCode.NotFound);
                }
                return data;
            }
            throw new McWebApiException(HttpStatusCode.NotFound);
        }
        #endregion

        #region local field
        /// <summary>
        /// Static so it is shared by every controller instance; it serializes write operations only
        /// within this process.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// Static and read-only, shared by all requests; Create is called on it once per data
        /// request with the requested prefix.
        /// </summary>
        private static readonly NamedInstanceFactory<DashboardDataSource> DefaultDashboardDataSource = new NamedInstanceFactory<DashboardDataSource>("DashboardDataSource");
        #endregion
    }
}
