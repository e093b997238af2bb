using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DeviceGroup;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Handle all web's requests about device group.
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/devicegroups")]
    public class DeviceGroupsController : ApiController
    {
        /// <summary>
        /// Maximum devices in static group.
        /// </summary>
        private const int MAX_DEVICES_IN_GROUP = 5000;

        /// <summary>
        /// Returns all device groups.
        /// </summary>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>A list of all device groups.</returns>
        [Route]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public IDictionary<DeviceGroupBase.DeviceGroupType, List<DeviceGroupBase>> GetDeviceGroups()
        {
            List<DeviceGroupBase> deviceGroups;

            using (var nodeProvider = new NodeProvider())
            {
                deviceGroups = nodeProvider.GetDeviceGroups()?.ToList();
                var userRegionDto = nodeProvider.GetUserRegionInfo(User.Identity.Name);

                if (userRegionDto.IsRegionEnable && !userRegionDto.RegionInfo.IsAnyRegion)
                {
                    // ToList forces CanAccess to run while nodeProvider is still open. A lazy
                    // query here would run after disposal.
                    deviceGroups = deviceGroups?.Where(d => DeviceGroupUtils.CanAccess(userRegionDto, d, nodeProvider)).ToList();
                }
            }

            // Every group that is not a StaticDeviceGroup counts as Dynamic. A type with no groups
            // is absent from the dictionary rather than mapped to an empty list. A null result
            // from the provider gives null.
            return deviceGroups?.GroupBy(deviceGroup => deviceGroup is StaticDeviceGroup ?  DeviceGroupBase.DeviceGroupType.Static : DeviceGroupBase.DeviceGroupType.Dynamic).ToDictionary(groupedGroup => groupedGroup.Key, groupedGroup => groupedGroup.ToList());
        }

        /// <summary>
        /// Returns all device groups.
        /// </summary>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>A list of all device groups.</returns>
        [Route]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public IDictionary<DeviceGroupBase.DeviceGroupType, List<DeviceGroupBase>> GetDeviceGroups([FromBody] Guid[] regionIds)
        {
            // An empty array means no regions were requested and yields an empty result. Null
            // means no region filter.
            if(regionIds != null && !regionIds.Any())
            {
                return new Dictionary<DeviceGroupBase.DeviceGroupType, List<DeviceGroupBase>>();
            }

            List<DeviceGroupBase> deviceGroups;

            using (var nodeProvider = new NodeProvider())
            {
                deviceGroups = nodeProvider.GetDeviceGroups()?.ToList();
                var userRegionDto = nodeProvider.GetUserRegionInfo(User.Identity.Name);

                if (userRegionDto.IsRegionEnable && !userRegionDto.RegionInfo.IsAnyRegion)
                {
                    deviceGroups = deviceGroups?.Where(d => DeviceGroupUtils.CanAccess(userRegionDto, d, nodeProvider)).ToList();
                }

                if (regionIds != null)
                {
                    // AnyRegion groups are always excluded here. The others must pass
                    // RegionUtils.IsContainsAll with the requested ids and the group's stored
                    // regions.
                    deviceGroups = deviceGroups.Where(g => !g.AnyRegion && RegionUtils.IsContainsAll(regionIds, nodeProvider.GetDeviceGroupRegions(g.GroupId).Select(r => r.RegionId))).ToList();
                }
            }

            return deviceGroups?.GroupBy(deviceGroup => deviceGroup is StaticDeviceGroup ? DeviceGroupBase.DeviceGroupType.Static : DeviceGroupBase.DeviceGroupType.Dynamic).ToDictionary(groupedGroup => groupedGroup.Key, groupedGroup => groupedGroup.ToList());
        }

        /// <summary>
        /// Retrieves device groups.
        /// </summary>
        /// <param name="type">The type of the device groups.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>The device groups of the specified type.</returns>
        [Route("{type}/")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public ICollection<DeviceGroupBase> GetDeviceGroups(DeviceGroupBase.DeviceGroupType type)
        {
            using (var nodeProvider = new NodeProvider())
            {
                var userRegionDto = nodeProvider.GetUserRegionInfo(User.Identity.Name);

                // The result is null when no accessible group has the requested type. The query is
                // materialized inside the using block while nodeProvider is still open.
                return nodeProvider.GetDeviceGroups().Where(d => CanAccessDeviceGroup(userRegionDto, d, nodeProvider)).GroupBy(deviceGroup => deviceGroup is StaticDeviceGroup ? DeviceGroupBase.DeviceGroupType.Static : DeviceGroupBase.DeviceGroupType.Dynamic).FirstOrDefault(groupedGroup => groupedGroup.Key == type)?.ToList();
            }
        }

        /// <summary>
        /// Retrieves a single device group.
        /// </summary>
        /// <param name="deviceGroupId">ID of the device group.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>The device group object.</returns>
        [Route("{type}/{deviceGroupId}/")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public DeviceGroupAndRegions GetDeviceGroup(DeviceGroupBase.DeviceGroupType type, Guid deviceGroupId)
        {
            DeviceGroupAndRegions deviceGroupAndRegions;

            using (var nodeProvider = new NodeProvider())
            {
                var deviceGroup = nodeProvider.GetDeviceGroup(deviceGroupId);

                // A group whose class does not match the type in the route is answered with 404,
                // as if it did not exist.
                if (deviceGroup == null || ((deviceGroup is StaticDeviceGroup && type != DeviceGroupBase.DeviceGroupType.Static) || (deviceGroup is DynamicDeviceGroup && type != DeviceGroupBase.DeviceGroupType.Dynamic)))
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                var userRegionDto = nodeProvider.GetUserRegionInfo(User.Identity.Name);

                // A group outside the user's regions also gives 404 rather than 403, so its
                // existence is not revealed.
                if (!CanAccessDeviceGroup(userRegionDto, deviceGroup, nodeProvider))
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                deviceGroupAndRegions = new DeviceGroupAndRegions {DeviceGroup = deviceGroup};

                // RegionsIds stays null for AnyRegion groups.
                if (!deviceGroup.AnyRegion)
                {
                    deviceGroupAndRegions.RegionsIds = nodeProvider.GetDeviceGroupRegions(deviceGroupId)?.Select(r => r.RegionId).ToArray();
                }
            }

            return deviceGroupAndRegions;
        }

        /// <summary>
        /// Returns all device groups as node tree.
        /// </summary>
        /// <param name="settings">The selected settings </param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>The device group tree.</returns>
        [Route("treenodes/")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public ICollection<DeviceGroupNodeTree> GetDeviceGroupNodeTrees([FromBody] DeviceGroupSettings settings)
        {
            ICollection<DeviceGroupNodeTree> deviceGroupTreeNode;

            using (var nodeProvider = new NodeProvider())
            {
                // Separator is null when no settings were posted.
                var deviceGroups = nodeProvider.GetDeviceGroupNodeTrees(settings?.Separator);
                var userRegionDto = nodeProvider.GetUserRegionInfo(User.Identity.Name);

                if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
                {
                    deviceGroupTreeNode = deviceGroups?.ToList();
                }
                else
                {
                    // Trees the user cannot see at all come back as null and are dropped. ToList
                    // runs before nodeProvider is disposed.
                    deviceGroupTreeNode = deviceGroups.Select(d => DeviceGroupUtils.RemoveNoAccessDeviceGroup(userRegionDto, d, nodeProvider)).Where(d => d != null)?.ToList();
                }
            }

            return deviceGroupTreeNode;
        }

        /// <summary>
        /// Returns specific device groups as node tree.
        /// </summary>
        /// <param name="sandr">The selected settings and regionIds </param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>The device group tree.</returns>
        [Route("treenodes/regions/")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public ICollection<DeviceGroupNodeTree> GetDeviceGroupNodeTrees([FromBody] _SandR sandr)
        {
            // An empty RegionIds array yields no trees. Null skips the request's region filter and
            // applies only the user's own.
            if (sandr.RegionIds != null && !sandr.RegionIds.Any())
            {
                return Array.Empty<DeviceGroupNodeTree>();
            }

            ICollection<DeviceGroupNodeTree> deviceGroupTreeNode;

            using (var nodeProvider = new NodeProvider())
            {
                var deviceGroups = nodeProvider.GetDeviceGroupNodeTrees(sandr.Settings?.Separator);

                if (sandr.RegionIds != null)
                {
                    // Builds a restricted user limited to exactly the requested regions. This lets
                    // the same pruning routine filter the trees by the request. The caller's own
                    // region restriction is then applied on top below.
                    var userRegion = GenerateUserRegionDto(sandr.RegionIds);
                    // This only reassigns a lazy sequence. It must be materialized before
                    // nodeProvider is disposed, which the ToList calls below do inside the using
                    // block.
                    deviceGroups = deviceGroups.Select(d => DeviceGroupUtils.RemoveNoAccessDeviceGroup(userRegion, d, nodeProvider)).Where(d => d != null);
                }

                var userRegionDto = nodeProvider.GetUserRegionInfo(User.Identity.Name);

                if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
                {
                    deviceGroupTreeNode = deviceGroups?.ToList();
                }
                else
                {
                    deviceGroupTreeNode = deviceGroups.Select(d => DeviceGroupUtils.RemoveNoAccessDeviceGroup(userRegionDto, d, nodeProvider)).Where(d => d != null)?.ToList();
                }
            }

            return deviceGroupTreeNode;
        }

        /// <summary>
        /// IsRegionEnable true and IsAnyRegion false make the result count as a restricted user.
        /// Without them, callers would skip region filtering for it.
        /// </summary>
        private UserRegionDto GenerateUserRegionDto(Guid[] regionIds)
        {
            var regions = regionIds.Select(r => new Region()
            {
                RegionId = r
            });

            return new UserRegionDto()
            {
                IsRegionEnable = true,
                RegionInfo = new RegionInfo()
                {
                    IsAnyRegion = false,
                    Regions = regions.ToList()
                }
            };
        }

        /// <summary>
        /// Creates a new device group.
        /// </summary>
        /// <param name="type">The desired type of device group.</param>
        /// <param name="body">The device group object.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>HTTP status code and the device group that was created.</returns>
        [Route("create/{type}/")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceGroupBase CreateDeviceGroup(DeviceGroupBase.DeviceGroupType type, [FromBody] dynamic body)
        {
            DeviceGroupAndRegions deviceGroupAndRegions = FromJsonToGroup(type, body);

            if (deviceGroupAndRegions == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            var deviceGroup = deviceGroupAndRegions?.DeviceGroup;

            if (deviceGroup != null)
            {
                using (var nodeProvider = new NodeProvider())
                {
                    ValidateUserRegions(deviceGroup.AnyRegion, deviceGroupAndRegions.RegionsIds, nodeProvider);

                    var groups = nodeProvider.GetDeviceGroups();
                    // Name uniqueness is an exact, case-sensitive string comparison, checked
                    // before the transaction opens.
                    var existedGroup = groups?.FirstOrDefault(g => g.Name == deviceGroup.Name);

                    if (existedGroup != null)
                    {
                        throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.name.exist");
                    }

                    using (var transaction = nodeProvider.BeginTransaction())
                    {
                        try
                        {
                            var updatedGroup = nodeProvider.AddDeviceGroup(deviceGroup);

                            // If AddDeviceGroup returns null, nothing is committed, and execution
                            // falls through to the final 400.
                            if (updatedGroup != null)
                            {
                                SetDeviceGroupRegions(nodeProvider, deviceGroup, deviceGroupAndRegions?.RegionsIds);
                                // The audit entry uses the same provider inside the transaction,
                                // before Commit.
                                Helper.AddAudit(Helper.GetClientAddress(Request), nodeProvider, User, "DeviceGroup", "CreateDeviceGroup", "base", "audit.deviceGroup.create", new List<string>() { updatedGroup.GroupId.ToString() });
                                transaction.Commit();

                                return updatedGroup;
                            }
                        }
                        catch (Exception exception)
                        {
                            transaction.Rollback();

                            // A McWebApiException is rethrown unchanged to keep its status and
                            // message. Any other error becomes a 400 with an empty message.
                            if(exception is McWebApiException)
                            {
                                throw;
                            }

                            throw new McWebApiException(HttpStatusCode.BadRequest, "");
                        }
                    }
                }
            }

            throw new McWebApiException(HttpStatusCode.BadRequest, "");
        }

        /// <summary>
        /// Creates a new device group included children groups.
        /// </summary>
        /// <param name="type">The desired type of device group.</param>
        /// <param name="body">The device group object.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>HTTP status code and the device group that was created.</returns>
        [Route("createtreegroup/{type}/")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceGroupBase CreateTreeDeviceGroup(DeviceGroupBase.DeviceGroupType type, [FromBody] dynamic body)
        {
            DeviceGroupAndRegions deviceGroupAndRegions = FromJsonToGroup(type, body);

            if (deviceGroupAndRegions == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            var deviceGroup = deviceGroupAndRegions?.DeviceGroup;

            if (deviceGroup != null)
            {
                // Uniqueness is checked on the full path name built here, not on the short name
                // that was submitted.
                deviceGroup.Name = GetDeviceFullName(deviceGroup);

                using (var nodeProvider = new NodeProvider())
                {
                    ValidateUserRegions(deviceGroup.AnyRegion, deviceGroupAndRegions.RegionsIds, nodeProvider);

                    var groups = nodeProvider.GetDeviceGroups();
                    var existedGroup = groups?.FirstOrDefault(g => g.Name == deviceGroup.Name);

                    if (existedGroup != null)
                    {
                        throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.name.exist");
                    }

                    using (var transaction = nodeProvider.BeginTransaction())
                    {
                        try
                        {
                            var updatedGroup = nodeProvider.AddDeviceGroup(deviceGroup);

                            if (updatedGroup != null)
                            {
                                SetDeviceGroupRegions(nodeProvider, deviceGroup, deviceGroupAndRegions?.RegionsIds);
                                Helper.AddAudit(Helper.GetClientAddress(Request), nodeProvider, User, "DeviceGroup", "CreateDeviceGroup", "base", "audit.deviceGroup.create", new List<string>() { updatedGroup.GroupId.ToString() });
                                transaction.Commit();

                                return updatedGroup;
                            }
                        }
                        catch (Exception exception)
                        {
                            transaction.Rollback();

                            if (exception is McWebApiException)
                            {
                                throw;
                            }

                            throw new McWebApiException(HttpStatusCode.BadRequest, "");
                        }
                    }
                }
            }

            throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.create");
        }
        /// <summary>
        /// Updates information regarding the specified device group.
        /// </summary>
        /// <param name="type">The desired type of device group.</param>
        /// <param name="deviceGroupId">The ID of the specific device group to update.</param>
        /// <param name="body">The device group object.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>HTTP status code and the device group that was updated.</returns>
        [Route("update/{type}/{deviceGroupId}/")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceGroupBase UpdateDeviceGroup(DeviceGroupBase.DeviceGroupType type, Guid deviceGroupId, [FromBody] dynamic body)
        {
            DeviceGroupAndRegions deviceGroupAndRegions = FromJsonToGroup(type, body);

            if (deviceGroupAndRegions == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            var deviceGroup = deviceGroupAndRegions?.DeviceGroup;

            // The id in the route must match the GroupId in the body, otherwise 400.
            if (deviceGroup != null && deviceGroupId == deviceGroup.GroupId)
            {
                using (var nodeProvider = new NodeProvider())
                {
                    // Checks the regions the group will have after the update.
                    ValidateUserRegions(deviceGroup.AnyRegion, deviceGroupAndRegions.RegionsIds, nodeProvider);

                    var storedGroup = nodeProvider.GetDeviceGroup(deviceGroupId);

                    if (storedGroup != null)
                    {
                        // The stored regions are checked as well as the submitted ones. A
                        // restricted user can neither edit a group outside their regions nor move
                        // their group into one.
                        ValidateUserRegions(storedGroup.AnyRegion, nodeProvider.GetDeviceGroupRegions(deviceGroupId)?.Select(r => r.RegionId).ToArray(), nodeProvider);
                    }

                    var groups = nodeProvider.GetDeviceGroups();

                    // The group itself is excluded, so keeping the current name is allowed.
                    var existedGroup = groups?.FirstOrDefault(g => g.Name == deviceGroup.Name && g.GroupId != deviceGroup.GroupId);

                    if (existedGroup != null)
                    {
                        throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.name.exist");
                    }

                    using (var transaction = nodeProvider.BeginTransaction())
                    {
                        try
                        {
                            var updatedGroup = nodeProvider.UpdateDeviceGroup(deviceGroup);

                            if (updatedGroup != null)
                            {
                                SetDeviceGroupRegions(nodeProvider, deviceGroup, deviceGroupAndRegions?.RegionsIds);
                                Helper.AddAudit(Helper.GetClientAddress(Request), nodeProvider, User, "DeviceGroup", "UpdateDeviceGroup", "base", "audit.deviceGroup.update", new List<string>() { updatedGroup.GroupId.ToString() });
                                transaction.Commit();

                                return updatedGroup;
                            }

                            // Thrown inside the try, so the transaction is rolled back, and the
                            // 404 is then rethrown unchanged.
                            throw new McWebApiException(HttpStatusCode.NotFound, "");
                        }
                        catch (Exception exception)
                        {
                            transaction.Rollback();

                            if (exception is McWebApiException)
                            {
                                throw;
                            }

                            throw new McWebApiException(HttpStatusCode.BadRequest, "");
                        }
                    }
                }
            }

            throw new McWebApiException(HttpStatusCode.BadRequest, "");
        }

        /// <summary>
        /// Updates information regarding the specified device group included children groups.
        /// </summary>
        /// <param name="type">The desired type of device group.</param>
        /// <param name="deviceGroupId">The ID of the specific device group to update.</param>
        /// <param name="body">The device group object.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>HTTP status code and the device group that was updated.</returns>
        [Route("updatetreegroup/{type}/{deviceGroupId}/")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceGroupBase UpdateTreeDeviceGroup(DeviceGroupBase.DeviceGroupType type, Guid deviceGroupId, [FromBody] dynamic body)
        {
            DeviceGroupAndRegions deviceGroupAndRegions = FromJsonToGroup(type, body);

            if (deviceGroupAndRegions == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            var deviceGroup = deviceGroupAndRegions?.DeviceGroup;

            if (deviceGroup != null && deviceGroupId == deviceGroup.GroupId)
            {
                using (var nodeProvider = new NodeProvider())
                {
                    ValidateUserRegions(deviceGroup.AnyRegion, deviceGroupAndRegions.RegionsIds, nodeProvider);

                    var storedGroup = nodeProvider.GetDeviceGroup(deviceGroupId);

                    if (storedGroup != null)
                    {
                        ValidateUserRegions(storedGroup.AnyRegion, nodeProvider.GetDeviceGroupRegions(deviceGroupId)?.Select(r => r.RegionId).ToArray(), nodeProvider);
                    }

                    // The helper opens and commits its own transaction. The audit entry below is
                    // written after that commit, outside it.
                    DeviceGroupBase updatedGroup = UpdateDeviceGroupAndChild(deviceGroup, nodeProvider, deviceGroupAndRegions?.RegionsIds);

                    if (updatedGroup != null)
                    {
                        Helper.AddAudit(Helper.GetClientAddress(Request), nodeProvider, User, "DeviceGroup", "UpdateDeviceGroup", "base", "audit.deviceGroup.update", new List<string>() { updatedGroup.GroupId.ToString() });
                        return updatedGroup;
                    }

                    throw new McWebApiException(HttpStatusCode.NotFound, "edit-device-group.component.error.update.group");
                }
            }

            throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.update.group");
        }

        /// <summary>
        /// Returns the list of devices in a specified Static Device Group.
        /// </summary>
        /// <param name="deviceGroupId">ID of the device group.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>A list of the devices in a specified Static Device Group.</returns>
        [Route("static/{deviceGroupId}/devices/")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, API")]
        public ICollection<DeviceBase> GetStaticDeviceGroupMembers(Guid deviceGroupId)
        {
            using (var nodeProvider = new NodeProvider())
            {
                var deviceGroup = nodeProvider.GetDeviceGroup(deviceGroupId);

                // The type test is false for null, so a missing group, a dynamic group and an
                // inaccessible group all end in the same 404.
                if (deviceGroup is StaticDeviceGroup && CanAccessDeviceGroup(nodeProvider.GetUserRegionInfo(User.Identity.Name), deviceGroup, nodeProvider))
                {
                    return nodeProvider.GetGroupMembers(deviceGroup).ToList();
                }
            }

            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        /// <summary>
        /// Returns the list of Device UUIDs in a specified Static Device Group.
        /// </summary>
        /// <param name="deviceGroupId">ID of the device group.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>A list of the devices in a specified Static Device Group.</returns>
        [Route("static/{deviceGroupId}/devices/allids/")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, API")]
        public ICollection<string> GetStaticDeviceGroupMemberIds(Guid deviceGroupId)
        {
            using (var nodeProvider = new NodeProvider())
            {
                var deviceGroup = nodeProvider.GetDeviceGroup(deviceGroupId);

                // A missing group, a dynamic group and an inaccessible group all give 404.
                if (deviceGroup is StaticDeviceGroup && CanAccessDeviceGroup(nodeProvider.GetUserRegionInfo(User.Identity.Name), deviceGroup, nodeProvider))
                {
                    return nodeProvider.GetGroupMembers(deviceGroupId).Select(d => d.UniqueId.ToString()).ToList();
                }
            }

            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        /// <summary>
        /// Sets the list of devices in a specified Static Device Group.
        /// </summary>
        /// <param name="deviceGroupId">ID of the device group.</param>
        /// <param name="deviceIds">A list of device's ID which are members of the group.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>HTTP status code.</returns>
        [Route("static/{deviceGroupId}/devices/")]
        [HttpPost]
        [Authorize(Roles = "Admin, Manager, API")]
        public HttpResponseMessage SetStaticDeviceGroupMembers(Guid deviceGroupId, [FromBody] ISet<Guid> deviceIds)
        {
            // A null body or more than MAX_DEVICES_IN_GROUP ids gives 400. Duplicate ids collapse
            // into the set during binding, so the limit counts distinct ids.
            if(deviceIds == null || deviceIds.Count > MAX_DEVICES_IN_GROUP)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.set.devices");
            }

            using (var nodeProvider = new NodeProvider())
            {
                var deviceGroup = nodeProvider.GetDeviceGroup(deviceGroupId);

                // Membership can be set only on static groups, so a dynamic group is reported as
                // not found.
                if (deviceGroup == null || deviceGroup is DynamicDeviceGroup)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "edit-device-group.component.error.get.group");
                }

                Guid[] regionIds = nodeProvider.GetDeviceGroupRegions(deviceGroupId)?.Select(r => r.RegionId).ToArray();

                // Region rights are checked against the group's stored regions before any
                // membership change.
                ValidateUserRegions(deviceGroup.AnyRegion, regionIds, nodeProvider);

                nodeProvider.SetGroupMembers(deviceGroup as StaticDeviceGroup, deviceIds);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Remove a device group.
        /// </summary>
        /// <param name="deviceGroupId">ID of the device group.</param>
        /// <response code="200">Request successful.</response>
        /// <response code="400">Submitted data is invalid.</response>
        /// <response code="404">Device group does not exist.</response>
        /// <response code="403">User does not have permission to access this resource.</response>
        /// <response code="500">An internal error has occurred. See the log for more details.</response>
        /// <returns>HTTP status code and the device group that was removed.</returns>
        [Route("{deviceGroupId}/")]
        [HttpDelete]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceGroupBase DeleteDeviceGroup(Guid deviceGroupId)
        {
            DeviceGroupBase deviceGroup;

            using (var nodeProvider = new NodeProvider())
            {
                deviceGroup = nodeProvider.GetDeviceGroup(deviceGroupId);

                if (deviceGroup == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                Guid[] regionIds = nodeProvider.GetDeviceGroupRegions(deviceGroupId)?.Select(r => r.RegionId).ToArray();

                // The region check runs before deletion, so a forbidden request deletes nothing.
                ValidateUserRegions(deviceGroup.AnyRegion, regionIds, nodeProvider);

                deviceGroup = nodeProvider.DeleteDeviceGroup(deviceGroupId);

                // Covers the group disappearing between the lookup and the delete.
                if (deviceGroup == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                Helper.AddAudit(Helper.GetClientAddress(Request), nodeProvider, User, "DeviceGroup", "DeleteDeviceGroup", "base", "audit.deviceGroup.delete", new List<string>() { deviceGroup.GroupId.ToString() });
            }

            return deviceGroup;
        }

        /// <summary>
        /// Round-trips the dynamic body through JSON into the concrete wrapper for the type. Any
        /// deserialization failure is swallowed. Both a failure and an unknown type give null,
        /// which every caller turns into 400.
        /// </summary>
        private DeviceGroupAndRegions FromJsonToGroup(DeviceGroupBase.DeviceGroupType type, dynamic json)
        {
            try
            {
                if(type == DeviceGroupBase.DeviceGroupType.Static)
                {
                    var deviceGroup = JsonConvert.DeserializeObject<StaticDeviceGroupAndRegions>(JsonConvert.SerializeObject(json));

                    return new DeviceGroupAndRegions(deviceGroup.DeviceGroup, deviceGroup.RegionsIds);
                }
                else if(type == DeviceGroupBase.DeviceGroupType.Dynamic)
                {
                    var deviceGroup = JsonConvert.DeserializeObject<DynamicDeviceGroupAndRegions>(JsonConvert.SerializeObject(json));

                    return new DeviceGroupAndRegions(deviceGroup.DeviceGroup, deviceGroup.RegionsIds);
                }
            }
            catch(Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Set the regions of device group.
        /// </summary>
        private void SetDeviceGroupRegions(NodeProvider nodeProvider, DeviceGroupBase deviceGroup, Guid[] regionsIds)
        {
            // For AnyRegion groups the region list is cleared by passing null, and any submitted
            // RegionsIds are ignored.
            if(deviceGroup.AnyRegion)
            {
                nodeProvider.UpdateDeviceGroupRegions(deviceGroup.GroupId, null);
            }
            else
            {
                nodeProvider.UpdateDeviceGroupRegions(deviceGroup.GroupId, regionsIds?.ToList());
            }
        }

        /// <summary>
        /// Updates information regarding the specified device group included children groups.
        /// </summary>
        private DeviceGroupBase UpdateDeviceGroupAndChild(DeviceGroupBase deviceGroup, NodeProvider nodeProvider, Guid[] regionsIds)
        {
            var groups = nodeProvider.GetDeviceGroups();
            var existedGroup = groups?.FirstOrDefault(g => g.GroupId == deviceGroup.GroupId);

            if(existedGroup == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.get.groups.notexist");
            }

            // The stored name is the full path, so the submitted short name is expanded first.
            // Only then can it be compared with existedGroup.Name and used to find descendants.
            deviceGroup.Name = GetDeviceFullName(deviceGroup);

            List<DeviceGroupBase> childGroups = null;

            // When the full name is unchanged, childGroups stays null and no descendant is
            // touched.
            if(deviceGroup.Name != existedGroup.Name)
            {
                var existGroup = groups.FirstOrDefault(g => g.Name == deviceGroup.Name);

                if (existGroup != null)
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.name.exist");
                }

                // Collects every descendant of the old full name, not just direct children,
                // because IsChild only checks the prefix plus the separator. With old name "A" and
                // separator "/", both "A/B" and "A/B/C" are collected. The separator comes from
                // the submitted group.
                childGroups = groups?.Where(g => IsChild(g.Name, existedGroup.Name, deviceGroup.Separator)).ToList();
                IEnumerable<string> newChildNames = childGroups.Select(c => GetNewChildName(c.Name, existedGroup.Name, deviceGroup.Name));

                // Each renamed descendant must not collide with an existing group. With old name
                // "A" renamed to "X", child "A/B" becomes "X/B", and an existing "X/B" rejects the
                // whole update before anything is written.
                if(IsChildExisted(newChildNames, groups))
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, "edit-device-group.component.error.name.exist");
                }
            }

            using (var transaction = nodeProvider.BeginTransaction())
            {
                try
                {
                    var updatedGroup = nodeProvider.UpdateDeviceGroup(deviceGroup);

                    if (updatedGroup != null)
                    {
                        SetDeviceGroupRegions(nodeProvider, deviceGroup, regionsIds);
                        Helper.AddAudit(Helper.GetClientAddress(Request), nodeProvider, User, "DeviceGroup", "UpdateDeviceGroup", "base", "audit.deviceGroup.update", new List<string>() { updatedGroup.GroupId.ToString() });

                        // Descendant renames run inside the same transaction as the parent update.
                        // A failure in any child rolls back the parent's rename and regions as
                        // well.
                        childGroups?.ForEach(g => { UpdateChildGroup(g, existedGroup.Name, deviceGroup.Name, nodeProvider); });
                    }

                    // Commit also runs when UpdateDeviceGroup returned null. The method then
                    // returns null, and UpdateTreeDeviceGroup answers 404.
                    transaction.Commit();
                    return updatedGroup;
                }
                catch (Exception exception)
                {
                    transaction.Rollback();

                    if (exception is McWebApiException)
                    {
                        throw;
                    }

                    throw new McWebApiException(HttpStatusCode.BadRequest, "");
                }
            }
        }

        /// <summary>
        /// Renames one descendant group after its ancestor's rename. The group object comes from
        /// the list loaded in UpdateDeviceGroupAndChild and is changed in place. A group whose
        /// computed name is unchanged gets no update and no audit entry.
        /// </summary>
        private void UpdateChildGroup(DeviceGroupBase deviceGroup, string oldGroupName, string newGroupName, NodeProvider nodeProvider)
        {
            string newChildName = GetNewChildName(deviceGroup.Name, oldGroupName, newGroupName);

            if (deviceGroup.Name != newChildName)
            {
                deviceGroup.Name = newChildName;

                var updateChildGroup = nodeProvider.UpdateDeviceGroup(deviceGroup);

                if (updateChildGroup != null)
                {
                    Helper.AddAudit(Helper.GetClientAddress(Request), nodeProvider, User, "DeviceGroup", "UpdateDeviceGroup", "base", "audit.deviceGroup.update", new List<string>() { updateChildGroup.GroupId.ToString() });
                }
            }
        }

        /// <summary>
        /// Swaps the leading oldGroupName in name for newGroupName. With name "A/B", old "A" and
        /// new "X/A", the result is "X/A/B". If name is shorter than the old name, Substring throws
        /// and the name is returned unchanged.
        /// </summary>
        private string GetNewChildName(string name, string oldGroupName, string newGroupName)
        {
            try
            {
                return newGroupName + name.Substring(oldGroupName.Length);
            }
            catch
            {
                return name;
            }
        }

        /// <summary>
        /// Returns true only when name starts with parentName and the rest begins with the
        /// separator. With parent "A" and separator "/", "A/B" is a child. "AB" is not, and "A"
        /// itself is not, because its suffix is empty.
        /// </summary>
        private bool IsChild(string name, string parentName, string separator)
        {
            if (name.IndexOf(parentName) == 0)
            {
                var suffix = name.Substring(parentName.Length);

                if (!string.IsNullOrEmpty(suffix) && suffix.StartsWith(separator))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsChildExisted(IEnumerable<string> newChildNames, IEnumerable<DeviceGroupBase> groups)
        {
            // Matching is exact. One collision is enough to reject the rename.
            if(newChildNames.Any(newName => groups.Any(g => g.Name == newName)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the full path name. With Parentpath "Root", separator "/" and Name "Leaf", the
        /// result is "Root/Leaf". A blank or whitespace Parentpath leaves Name as it is.
        /// </summary>
        private string GetDeviceFullName(DeviceGroupBase deviceGroup)
        {
            if (!string.IsNullOrWhiteSpace(deviceGroup.Parentpath))
            {
                return deviceGroup.Parentpath + deviceGroup.Separator + deviceGroup.Name;
            }

            return deviceGroup.Name;
        }

        private bool CanAccessDeviceGroup(UserRegionDto userRegionDto, DeviceGroupBase deviceGroup, NodeProvider nodeProvider)
        {
            // Unrestricted users pass without calling DeviceGroupUtils. Only restricted users are
            // checked group by group.
            return !userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion || DeviceGroupUtils.CanAccess(userRegionDto, deviceGroup, nodeProvider);
        }

        /// <summary>
        /// Only users with regions enabled and without any-region access are checked. Such a user
        /// may not touch an AnyRegion group, and every region id given must be one of the user's
        /// own regions. Otherwise the request is answered with 403.
        /// </summary>
        private void ValidateUserRegions(bool anyRegion, IEnumerable<Guid> regionIds, NodeProvider provider)
        {
            var userRegionDto = provider.GetUserRegionInfo(User.Identity.Name);

            if (userRegionDto.IsRegionEnable && !userRegionDto.RegionInfo.IsAnyRegion)
            {
                var userRegions = userRegionDto.RegionInfo.Regions.Select(r => r.RegionId).ToList();

                if (anyRegion || regionIds.Any(r => !userRegions.Contains(r)))
                {
                    throw new McWebApiException(HttpStatusCode.Forbidden, "user cannot edit this type of group.");
                }
            }
        }

        /// <summary>
        /// Body of the tree request filtered by regions. The JSON keys are "settings" and
        /// "regionIds".
        /// </summary>
        public class _SandR
        {
            [JsonProperty(PropertyName = "settings")]
            public DeviceGroupSettings Settings { get; set; }

            [JsonProperty(PropertyName = "regionIds")]
            public Guid[] RegionIds { get; set; }
        }
    }
}
