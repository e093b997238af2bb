/*
 * Client side of the manager's device REST API, using relative routes under v1/. Reads go through
 * GetObjectOf, which borrows a MaHttpClient from a static pool of five shared by all instances and
 * returns it in finally, even when the call throws. Writes are not sent directly: each is handed
 * to the Postman singleton with a route, a category, an id and a string body. The id is the
 * configured agent id for devices and the device id for credentials.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.DeviceAPI;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceSourceAPI
{
    public class DeviceSourceAPIController : IDeviceSourceApi
    {
        private static readonly Pool<MaHttpClient> s_clientPool
            = new Pool<MaHttpClient>(ClientPoolSize, () => new MaHttpClient());


        private const string RestAPIVersion = "v1/";
        private const string APIPath = RestAPIVersion + "devices/";
        private const string CategoryDevice = "device";
        /// <summary>
        /// Category string sent with credential posts; it is passed on exactly as written.
        /// </summary>
        private const string CategoryDeviceCredential = "devcieCredential";
        private const string PathAddOrUpdateDevices = RestAPIVersion + "devices/";
        private const string PathUpdateDevice = RestAPIVersion + "devices/update/";
        private const string PathGetConcreteDevice = RestAPIVersion + @"devices/concretes/{0}";
        /// <summary>
        /// Templates filled by string.Format: GetConcreteDevices with type T and agent id A
        /// requests v1/devices/concretes/T/A.
        /// </summary>
        private const string PathGetConcreteDevices = RestAPIVersion + @"devices/concretes/{0}/{1}";
        /// <summary>
        /// {0} is the device id, {1} the protocol as given, {2} the privilege enum name from
        /// ToString.
        /// </summary>
        private const string PathGetDeviceCredential = RestAPIVersion + @"devices/{0}/credentials/cca/{1}/{2}";
        private const string PathSetDeviceCredential = RestAPIVersion + "devices/credentials/";
        private const string PathGetDevices = RestAPIVersion + "devices/agents/{0}";
        private const string PathGetConfig = RestAPIVersion + "devices/config/{0}";
        private const int ClientPoolSize = 5;

        public T GetObjectOf<T>(string path) where T : class
        {
            var client = s_clientPool.Acquire();
            try
            {
                return client.GetObjectOf<T>(path);
            }
            finally
            {
                s_clientPool.Release(client);
            }
        }
        /// <summary>
        /// devices is an already serialized body; the device type is appended to the route, so type
        /// T posts to v1/devices/T.
        /// </summary>
        public void AddOrUpdateDevices(string deviceType, string devices)
        {
            var routePath = PathAddOrUpdateDevices + deviceType;
            Postman.Instance.Post(routePath, CategoryDevice, GetAgentId(), devices);
        }

        public void UpdateDevice(string deviceType, string device)
        {
            var routePath = PathUpdateDevice + deviceType;
            Postman.Instance.Post(routePath, CategoryDevice, GetAgentId(), device);
        }

        public string GetConcreteDevice(Guid deviceId)
        {
            // The single-device lookup uses the device id alone, while the plural form also adds
            // the agent id.
            string routePath = string.Format(PathGetConcreteDevice, deviceId.ToString());
            var device = this.GetObjectOf<string>(routePath);
            return device;
        }

        public string GetConcreteDevices(string deviceType)
        {
            string routePath = string.Format(PathGetConcreteDevices, deviceType, GetAgentId());
            var devices = this.GetObjectOf<string>(routePath);
            return devices;
        }

        public DeviceAuthInfoDto GetDeviceCredential(Guid deviceId, string protocol, DeviceAuthInfoDto.AccessPrivilege privilege)
        {
            string routePath = string.Format(PathGetDeviceCredential, deviceId.ToString(), protocol, privilege.ToString());
            var cred = this.GetObjectOf<DeviceAuthInfoDto>(routePath);
            return cred;
        }

        public void SetDeviceCredential(DeviceAuthInfoDto credential)
        {
            // Posts the whole DTO as JSON, AuthData included, with the device id rather than the
            // agent id as identifier.
            var routePath = PathSetDeviceCredential;
            Postman.Instance.Post(routePath, CategoryDeviceCredential, credential.DeviceId.ToString(), JsonConvert.SerializeObject(credential));
        }

        public ICollection<DeviceDTO> GetDevices()
        {
            string routePath = string.Format(PathGetDevices, GetAgentId());
            var collection = this.GetObjectOf<ICollection<DeviceDTO>>(routePath);
            return collection;
        }

        public string GetConfig(string name)
        {
            string routePath = string.Format(PathGetConfig, name);
            var config = GetObjectOf<string>(routePath);
            return config;
        }

        /// <summary>
        /// Read through the config provider on every call rather than cached here.
        /// </summary>
        private static string GetAgentId()
        {
            return Program.ConfigProvider.GetConfig("AgentId");
        }
    }
}
