using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// The device source of the agents (the Agent's DeviceSourceAPIController): concrete devices by
    /// type, the devices of an agent, device credentials and the device configs the agents read;
    /// and a user's changes of a device's name and location and of the credentials.
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/devices")]
    public class DevicesController : ApiController
    {
        private const string DefaultCredentials = "defaultcredentials";

        /// <summary>
        /// The agents' config names and the "base" local configs they read.
        /// </summary>
        private static readonly IDictionary<string, string> Configs = new Dictionary<string, string>
        {
            { "commsettings", "commSettings" },
            { "serviceperiod", "servicePeriod" },
        };

        [HttpPost]
        [Route("{deviceType}")]
        [Authorize(Roles = "CCA")]
        public async Task<bool> AddOrUpdateDevices(string deviceType)
        {
            return NodeProvider.AddOrUpdateConcreteDevices(deviceType, await Request.Content.ReadAsStringAsync());
        }

        [HttpPost]
        [Route("update/{deviceType}")]
        [Authorize(Roles = "CCA")]
        public async Task<bool> UpdateDevice(string deviceType)
        {
            return NodeProvider.UpdateConcreteDevice(deviceType, await Request.Content.ReadAsStringAsync());
        }

        [HttpGet]
        [Route("concretes/{deviceId:guid}")]
        [Authorize(Roles = "CCA")]
        public string GetConcreteDevice(Guid deviceId)
        {
            return NodeProvider.GetConcreteDevice(deviceId);
        }

        [HttpGet]
        [Route("concretes/{deviceType}/{agentId:guid}")]
        [Authorize(Roles = "CCA")]
        public string GetConcreteDevices(string deviceType, Guid agentId)
        {
            return NodeProvider.GetConcreteDevices(deviceType, agentId);
        }

        [HttpGet]
        [Route("{deviceId:guid}/credentials/cca/{protocol}/{privilege}")]
        [Authorize(Roles = "CCA")]
        public DeviceAuthInfo GetDeviceCredential(Guid deviceId, string protocol, DeviceAuthInfoDto.AccessPrivilege privilege)
        {
            using (var provider = new NodeProvider())
            {
                return provider.GetDeviceCredential(deviceId, protocol, privilege);
            }
        }

        [HttpPost]
        [Route("credentials")]
        [Authorize(Roles = "CCA")]
        public DeviceAuthInfo SetDeviceCredential([FromBody] DeviceAuthInfo credential)
        {
            using (var provider = new NodeProvider())
            {
                return provider.SetDeviceCredential(credential);
            }
        }

        [HttpGet]
        [Route("agents/{agentId:guid}")]
        [Authorize(Roles = "CCA")]
        public IEnumerable<DeviceBase> GetDevices(Guid agentId)
        {
            using (var provider = new NodeProvider())
            {
                return provider.GetDevicesAsssignedToAgent(agentId).ToList();
            }
        }

        /// <summary>
        /// Stores the device's new name and location and starts the device attribute update,
        /// which writes them to the device.
        /// </summary>
        [HttpPost]
        [Route("{deviceId:guid}/attributes")]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceBase UpdateDeviceAttributes(Guid deviceId, [FromBody] DeviceDTO attributes)
        {
            DeviceBase device;
            using (var provider = new NodeProvider())
            {
                device = GetAccessibleDevice(provider, deviceId);
                device.DeviceName = attributes.DeviceName;
                device.Location = attributes.Location;
                device = provider.UpdateDevice(device);
                Helper.AddAudit(Helper.GetClientAddress(Request), provider, User, Helper.AuditCategories.Device, "UpdateDevice", "base", "audit.device.update", new List<string> { deviceId.ToString() });
            }
            Helper.SendOnUpdateDeviceAttributes(deviceId, device.AgentId);
            return device;
        }

        [HttpPost]
        [Route("{deviceId:guid}/credentials")]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceAuthInfo SetUserDeviceCredential(Guid deviceId, [FromBody] DeviceAuthInfo credential)
        {
            using (var provider = new NodeProvider())
            {
                GetAccessibleDevice(provider, deviceId);
                credential.DeviceId = deviceId;
                credential = provider.SetDeviceCredential(credential);
                Helper.AddAudit(Helper.GetClientAddress(Request), provider, User, Helper.AuditCategories.DeviceSettings, "UpdateCredential", "base", "audit.device.credential.update", new List<string> { deviceId.ToString() });
            }
            Helper.SendOnUpdateCredentialsNotifications();
            return credential;
        }

        [HttpPost]
        [Route(DefaultCredentials)]
        [Authorize(Roles = "Admin, Manager, API")]
        public DeviceDefaultAuthInfo SetDeviceDefaultCredential([FromBody] DeviceDefaultAuthInfoDto credential)
        {
            DeviceDefaultAuthInfo stored;
            using (var provider = new NodeProvider())
            {
                stored = provider.SetDeviceDefaultCredential(credential.ToAuthInfo());
                Helper.AddAudit(Helper.GetClientAddress(Request), provider, User, Helper.AuditCategories.DeviceSettings, "UpdateDefaultCredential", "base", "audit.device.defaultcredential.update", new List<string> { stored.CredentialId.ToString() });
            }
            Helper.SendOnUpdateCredentialsNotifications();
            return stored;
        }

        /// <summary>
        /// The device, when it is in one of the user's regions.
        /// </summary>
        private DeviceBase GetAccessibleDevice(NodeProvider provider, Guid deviceId)
        {
            var device = provider.GetDevice(deviceId) ?? throw new McWebApiException(HttpStatusCode.NotFound, "specified device does not exist.");
            if (!device.RegionId.RegionInUserRegions(provider.GetUserRegionInfo(User.Identity.Name), provider))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "user cannot access the device's region.");
            }
            return device;
        }

        /// <summary>
        /// "defaultcredentials-{protocol}-{privilege}" gives the default credentials for the
        /// asking agent; other names the "base" local config.
        /// </summary>
        [HttpGet]
        [Route("config/{name}")]
        [Authorize(Roles = "CCA")]
        public string GetConfig(string name)
        {
            var parts = name.Split('-');
            if (parts[0] == DefaultCredentials && parts.Length == 3
                && Enum.TryParse(parts[2], out DeviceAuthInfoDto.AccessPrivilege privilege))
            {
                using (var provider = new NodeProvider())
                {
                    return provider.GetDeviceDefaultCredentials(parts[1], privilege, Guid.Parse(User.Identity.Name));
                }
            }
            using (var provider = new LocalConfigProvider())
            {
                return provider.GetConfig("base", Configs.TryGetValue(name, out string key) ? key : name);
            }
        }
    }
}
