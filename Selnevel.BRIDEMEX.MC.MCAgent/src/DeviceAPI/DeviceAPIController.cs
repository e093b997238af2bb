using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential;
using Selnevel.BRIDEMEX.MC.MCAgent.DeviceSourceAPI;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceAPI
{
    /// <summary>
    /// Routable "DeviceAPI" of the tasks: devices and settings come from the Manager
    /// (DeviceSourceAPIController) and are kept until the Manager notifies a change (OnUpdate*);
    /// credentials are kept in the agent's database (CredentialProvider).
    /// </summary>
    public class DeviceAPIController : AgentController, IDeviceApi
    {
        private const string ConfigCommSettings = "commsettings";
        private const string ConfigServicePeriod = "serviceperiod";
        private const string ConfigDefaultCredentials = "defaultcredentials";

        private readonly IDeviceSourceApi m_source = new DeviceSourceAPIController();
        private ICollection<DeviceDTO> m_devices;
        private CommSettingsDTO m_commSettings;
        private ServicePeriodDTO m_servicePeriod;
        private readonly ConcurrentDictionary<Guid, DevStatus> m_powerStates = new ConcurrentDictionary<Guid, DevStatus>();
        // Tasks started together (e.g. the ability checks after a discovery) fill the credential cache at once; one at a time, a row is added once.
        private static readonly object s_credentialLock = new object();

        [Routable]
        public void OnUpdateDevices() { m_devices = null; }

        [Routable]
        public void OnUpdateCredentials()
        {
            using (var provider = new CredentialProvider())
                provider.RemoveAll();
        }

        [Routable]
        public void OnUpdateCommSettings() { m_commSettings = null; }

        [Routable]
        public void OnUpdateServicePeriod() { m_servicePeriod = null; }

        [Routable]
        public ICollection<DeviceDTO> GetDevices()
        {
            return m_devices ?? (m_devices = m_source.GetDevices() ?? new List<DeviceDTO>());
        }

        [Routable]
        public ICollection<DeviceDTO> GetDevices(string i_deviceType)
        {
            return GetDevices().Where(d => d.DeviceType == i_deviceType).ToList();
        }

        [Routable]
        public DeviceDTO GetDevice(Guid i_deviceId)
        {
            return GetDevices().FirstOrDefault(d => d.DeviceId == i_deviceId);
        }

        [Routable]
        public void AddOrUpdateDevices(string i_deviceType, string i_devices)
        {
            m_source.AddOrUpdateDevices(i_deviceType, i_devices);
        }

        [Routable]
        public void UpdateDevice(string i_deviceType, string i_devices)
        {
            m_source.UpdateDevice(i_deviceType, i_devices);
        }

        /// <summary>
        /// Asked of the Manager only when the agent's database has none, then kept there.
        /// </summary>
        [Routable]
        public DeviceAuthInfoDto GetDeviceCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            lock (s_credentialLock)
            using (var provider = new CredentialProvider())
            {
                var credential = provider.GetDeviceCredential(i_deviceId, i_protocol, i_privilege);
                if (credential == null && (credential = m_source.GetDeviceCredential(i_deviceId, i_protocol, i_privilege)) != null)
                    provider.SetDeviceCredential(credential);
                return credential;
            }
        }

        [Routable]
        public void SetDeviceCredential(DeviceAuthInfoDto i_credential)
        {
            lock (s_credentialLock)
            using (var provider = new CredentialProvider())
                provider.SetDeviceCredential(i_credential);
            m_source.SetDeviceCredential(i_credential);
        }

        [Routable]
        public string GetDefaultCredentials(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            return m_source.GetConfig($"{ConfigDefaultCredentials}-{i_protocol}-{i_privilege}");
        }

        /// <summary>
        /// True when the state changed.
        /// </summary>
        [Routable]
        public bool SetDevicePowerState(Guid i_deviceId, DevStatus i_state)
        {
            var changed = !m_powerStates.TryGetValue(i_deviceId, out DevStatus old) || old != i_state;
            m_powerStates[i_deviceId] = i_state;
            return changed;
        }

        [Routable]
        public DevStatus GetDevicePowerState(Guid i_deviceId)
        {
            // A device no power message has told of is Unknown (default(DevStatus) is Down, which the status monitor skips).
            return m_powerStates.TryGetValue(i_deviceId, out DevStatus state) ? state : DevStatus.Unknown;
        }

        [Routable]
        public string GetConcreteDevice(Guid i_deviceId)
        {
            return m_source.GetConcreteDevice(i_deviceId);
        }

        [Routable]
        public string GetConcreteDevices(string i_deviceType)
        {
            return m_source.GetConcreteDevices(i_deviceType);
        }

        [Routable]
        public Guid GetDeviceId(PhysicalAddress i_addr)
        {
            return GetDevices().FirstOrDefault(d => Equals(d.PhysicalAddress, i_addr))?.DeviceId ?? Guid.Empty;
        }

        /// <summary>
        /// With no weekly plan the agent is always in service; otherwise the day's periods
        /// ("HH:mm" start inclusive, end exclusive) decide.
        /// </summary>
        [Routable]
        public bool IsInServicePeriods(DateTime i_local)
        {
            var plan = m_servicePeriod ?? (m_servicePeriod = FromConfig<ServicePeriodDTO>(ConfigServicePeriod) ?? new ServicePeriodDTO());
            if (!plan.WeeklyPlan.Any())
                return true;
            var time = i_local.ToString("HH:mm");
            return plan.WeeklyPlan.Where(d => d.Weekday == (int)i_local.DayOfWeek).SelectMany(d => d.Periods ?? new List<ServicePeriodDTO.Period>())
                .Any(p => string.CompareOrdinal(p.Start, time) <= 0 && string.CompareOrdinal(time, p.End) < 0);
        }

        [Routable]
        public CommSettingsDTO GetCommSettings()
        {
            return m_commSettings ?? (m_commSettings = FromConfig<CommSettingsDTO>(ConfigCommSettings));
        }

        private T FromConfig<T>(string i_name) where T : class
        {
            var json = m_source.GetConfig(i_name);
            return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
