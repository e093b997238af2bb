using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// The device source of the agents (the Agent's DeviceSourceAPIController): concrete devices by
    /// type, the devices of an agent, device credentials and the device configs the agents read.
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
