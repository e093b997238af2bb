/*
 * Serves the map endpoints: listing, reading, updating and deleting maps, linking a map to a
 * device at an X/Y position, and listing a map's devices with their current status. Map data comes
 * from ManagerProvider, and NodeProvider supplies the caller's region settings and each device's
 * status. When the caller's region setting is enabled and not marked as any region, GetMap,
 * UpdateMap, DeleteMap, GetDevices and the unfiltered map list only work with maps whose RegionId
 * is one of the caller's regions. Updates and deletes first pass that check, then write an audit
 * entry, then change the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [RoutePrefix("api/v1/maps")]
    [McWebApiHandleError]
    public class MapsController : ApiController
    {
        #region Map
        // GET api/<controller>
        [Route("")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User")]
        public IEnumerable<Map> GetMaps([FromUri]string region = null)
        {
            // A region query value must be a GUID. A malformed value gets a 400 before any
            // provider is opened.
            if (region != null)
            {
                Guid regionId;
                if (!Guid.TryParse(region, out regionId))
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, "invalid region id.");
                }
                
                return GetMaps(regionId).OrderBy(r => r.Name);
            }
            
            using (var nodeProvider = new NodeProvider())
            {
                var userRegion = nodeProvider.GetUserRegionInfo(this.User.Identity.Name);
                // Restricted users get only the maps of their assigned regions. For example, a
                // user assigned to regions A and B gets the maps of A and B, sorted by Name.
                if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
                {
                    Guid[] regionIds = userRegion.RegionInfo.Regions.Select(r => r.RegionId).ToArray();
                    return GetMaps(regionIds).OrderBy(r => r.Name);
                }

                // The cast selects the Guid[] overload, because a bare null would match both it
                // and the public string overload. Passing a null array is how this method asks for
                // the list when no region restriction applies.
                return GetMaps((Guid[]) null);
            }
        }

        private IEnumerable<Map> GetMaps(Guid regionId)
        {
            using (var provider = new ManagerProvider())
            {
                return provider.GetMaps(regionId).OrderBy(r => r.Name);
            }
        }
        
        private IEnumerable<Map> GetMaps(Guid[] regionIds)
        {
            // Null and empty mean different things here. An empty array, such as a restricted user
            // with no regions, returns an empty result without opening a provider. Null is passed
            // on to the provider.
            if (regionIds != null && !regionIds.Any())
            {
                return Array.Empty<Map>();
            }
            
            using (var provider = new ManagerProvider())
            {
                return provider.GetMaps(regionIds).OrderBy(r => r.Name);
            }
            
        }

        // GET api/<controller>/5
        [Route("{id}")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User")]
        public Map GetMap(Guid id) 
        {
            using (var provider = new ManagerProvider()) 
            {
                var map = provider.GetMap(id);

                using (var nodeProvider = new NodeProvider())
                {
                    var user = this.User.Identity.Name;
                    var userRegion = nodeProvider.GetUserRegionInfo(user);

                    // A restricted user may read only maps in one of their regions. Any other map
                    // gets a 400, not a 403.
                    if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
                    {
                        if (userRegion.RegionInfo.Regions.All(r => r.RegionId != map.RegionId))
                        {
                            throw new McWebApiException(HttpStatusCode.BadRequest, "user cannot access to the map's region.");
                        }
                    }
                }

                return map;
            }
        }

        // POST api/<controller>/5
        [Route("{id}")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager")]
        public Map UpdateMap(Guid id, Map map) 
        {
            // The route ID must equal the body's MapId, so the URL cannot name one map while the
            // body updates another.
            if (id != map.MapId) 
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "map ID mismatch.");
            }

            using (var provider = new ManagerProvider()) 
            {
                var current = provider.GetMap(map.MapId);
                if (current == null) 
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "specified map does not exist.");
                }

                using (var nodeProvider = new NodeProvider())
                {
                    var user = this.User.Identity.Name;
                    var userRegion = nodeProvider.GetUserRegionInfo(user);

                    if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
                    {
                        // Both the incoming RegionId and the stored one must belong to the user.
                        // This way a restricted user can neither move a map into a region they
                        // lack nor move one out of it.
                        if (userRegion.RegionInfo.Regions.All(r => r.RegionId != map.RegionId) ||
                            userRegion.RegionInfo.Regions.All(r => r.RegionId != current.RegionId))
                        {
                            throw new McWebApiException(HttpStatusCode.BadRequest,
                                "user cannot access to the current and/or new map's region.");
                        }
                    }
                }

                // The audit call runs only after every check has passed and before the update
                // itself. Its only parameter is the map ID.
                Helper.AddAudit(
                    Helper.GetClientAddress(Request),
                    User,
                    "Map",
                    "UpdateMap",
                    "base",
                    "audit.map.update.properties",
                    new List<string>() { map.MapId.ToString() });

                return provider.UpdateMap(map);
            }
        }

        // DELETE api/<controller>/5
        [Route("{id}")]
        [HttpDelete]
        [Authorize(Roles = "Admin, Manager")]
        public void DeleteMap(Guid id) 
        {
            using (var provider = new ManagerProvider()) 
            {
                var map = provider.GetMap(id);
                // A missing map is not an error. The request returns without any region check,
                // audit entry or delete.
                if (map != null)
                {
                    using (var nodeProvider = new NodeProvider())
                    {
                        var user = this.User.Identity.Name;
                        var userRegion = nodeProvider.GetUserRegionInfo(user);

                        if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
                        {
                            if (userRegion.RegionInfo.Regions.All(r => r.RegionId != map.RegionId))
                            {
                                throw new McWebApiException(HttpStatusCode.BadRequest,
                                    "user cannot access to the map's region.");
                            }
                        }
                    }

                    Helper.AddAudit(
                        Helper.GetClientAddress(Request),
                        User,
                        "Map",
                        "DeleteMap",
                        "base",
                        "audit.map.delete",
                        new List<string>() {map.MapId.ToString()});
                    
                    provider.DeleteMap(id);
                }

            }
        }
        #endregion

        #region MapOfDevice
        // GET api/<controller>/link/5
        [Route("link/{id}")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User")]
        public MapOfDevice GetMapOfDevice(Guid id) 
        {
            using (var provider = new ManagerProvider()) 
            {
                // The route id is the only input. No region check is made on the link endpoints.
                return provider.GetMapOfDevice(id);
            }
        }

        // POST api/<controller>/link/5
        [Route("link/{id}")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager")]
        public void AssignMapToDevice(Guid id, MapOfDevice map) 
        {
            using (var provider = new ManagerProvider()) 
            {
                // The route id is passed first, followed by the MapId and the X/Y position taken
                // from the body.
                provider.AssignMapToDevice(id, map.MapId, map.X, map.Y);
            }
        }

        // DELETE api/<controller>/link/5
        [Route("link/{id}")]
        [HttpDelete]
        [Authorize(Roles = "Admin, Manager")]
        public void ClearMapFromDevice(Guid id)
        {
            using (var provider = new ManagerProvider()) 
            {
                provider.ClearMapFromDevice(id);
            }
        }
        #endregion

        #region Devices
        /// <summary>
        /// Both routes lead to this handler, so the plain URL and the dashboard URL return the same
        /// data.
        /// </summary>
        [Route("devices/{id}")]
        [Route("devices/dashboard/{id}")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User")]
        public IEnumerable<DeviceNPositionNAlertDesc> GetDevices(Guid id) 
        {
            bool allowEntireDevices = true;
            UserRegionDto userRegion;

            // The region info is read in its own NodeProvider scope, which is closed before
            // ManagerProvider opens.
            using (var nodeProvider = new NodeProvider())
            {
                userRegion = nodeProvider.GetUserRegionInfo(this.User.Identity.Name);
            }

            if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
            {
                allowEntireDevices = false;
            }

            using (var provider = new ManagerProvider()) 
            {

                // For a restricted user, a map outside their regions returns an empty list, not
                // the 400 that GetMap throws.
                if (!allowEntireDevices)
                {
                    var theMap = provider.GetMap(id);
                    if (userRegion.RegionInfo.Regions.All(r => r.RegionId != theMap.RegionId))
                    {
                        return Array.Empty<DeviceNPositionNAlertDesc>();
                    }
                }
                
                using (var nodeProvider = new NodeProvider())
                {
                    // ToList runs the projection while the NodeProvider is still open, because
                    // deferred enumeration would query status after disposal. The status is the
                    // string form of the popup status, or null when none is returned.
                    return provider.GetDevices(id).Select(d =>
                    {
                        var state = nodeProvider.GetDeviceStatusForPopup(d.Device.DeviceId)?.ToString();
                        return new DeviceNPositionNAlertDesc(d, state);
                    }).ToList();
                }
            }
        }
        #endregion
    }
}
