/*
 * Part of NodeProvider that reads and writes device statuses, device credentials and default
 * credentials, typed device resources, and agents. Each method goes through the shared db object,
 * and ModelConverter turns database entities into models and back. The static s_agentStatusCache
 * holds the last known status per agent; every agent write path keeps it in step, and
 * UpdateAgentStatus reads it to skip redundant writes. Agent activation runs in order:
 * GenerateActivationMessage for a CREATED agent, ActivateAgent with the client's key, and later
 * DeactivateAgent, which resets the key and network settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public partial class NodeProvider : ProviderDisposable
    {
        /// <summary>
        /// Adds a "treeView" entry to the database usage counts. It is 1 when the
        /// "device-group-separator$" setting exists in the "base" config section, otherwise 0. The
        /// entry overwrites any "treeView" key the database already returned.
        /// </summary>
        public IDictionary<string, int> GetDeviceGroupUsage()
        {
            var usage = db.GetDeviceGroupUsage();
            using (var cfg = new LocalConfigProvider())
            {
                var sep = cfg.GetConfig("base", "device-group-separator$");
                usage["treeView"] = sep == null ? 0 : 1;
            }
            return usage;
        }

        public IEnumerable<DeviceStatus> GetDeviceStatuses(Guid i_id)
        {
            // AsEnumerable moves the conversion into memory, so ModelConverter runs on loaded
            // entities rather than inside the database query.
            return db.GetStatuses(i_id).AsEnumerable().Select(s => ModelConverter.EntityToDeviceStatus(s));
        }

        public IEnumerable<DeviceStatus> GetDeviceStatuses(Guid i_id, DateTime i_since)
        {
            // The date filter comes before AsEnumerable, so it is part of the database query. The
            // bound is inclusive: a status received exactly at i_since is returned.
            return db.GetStatuses(i_id).Where(s => i_since <= s.ReceivedDate).AsEnumerable().Select(s => ModelConverter.EntityToDeviceStatus(s));
        }

        public DeviceStatus GetLastDeviceStatus(Guid i_id)
        {
            return ModelConverter.EntityToDeviceStatus(db.GetLastStatus(i_id));
        }

        public DeviceStatus GetDeviceStatus(Guid i_statusId)
        {
            return ModelConverter.EntityToDeviceStatus(db.GetStatus(i_statusId));
        }

        public IDictionary<DeviceStatusDTO.ErrorLevel, int> GetDeviceStatusCount(Query query = null)
        {
            // Groups the devices that GetDevices(query) returns by the error level derived from
            // Severity and Training. Only levels with at least one device appear as keys; a level
            // with no devices is absent, not zero.
            return GetDevices(query).GroupBy(d => DeviceStatus.ToErrorLevel(d.Severity, d.Training))
                .ToDictionary(l => l.Key, g => g.Count());
        }

        public IDictionary<DevStatus, int> GetDevicePowerStatusCount(DeviceBase.DeviceState deviceState = DeviceBase.DeviceState.Managed, Query query = null)
        {
            // Counts only devices in the given state (Managed by default), after applying query.
            // The stored integer Status is cast to DevStatus for the key, and statuses with no
            // devices do not appear.
            return db.GetDevices().Where(d => d.State == (int)deviceState).ExecuteQuery(query).AsEnumerable().Select(d => d.Status)
                .GroupBy(s => s).ToDictionary(s => (DevStatus)s.Key, g => g.Count());
        }

        public DeviceStatus AddDeviceStatus(DeviceStatus i_status)
        {
            var e = ModelConverter.DeviceStatusToEntity(i_status, db);
            return ModelConverter.EntityToDeviceStatus(db.AddStatus(e));
        }

        public DeviceStatus UpdateDeviceStatus(Guid i_statusId, DeviceStatus i_status)
        {
            // Writes the id into the caller's own object before conversion, so the passed instance
            // is changed as a side effect.
            i_status.StatusId = i_statusId;
            var e = ModelConverter.DeviceStatusToEntity(i_status, db);
            return ModelConverter.EntityToDeviceStatus(db.UpdateStatus(e));
        }

        public void DeleteDeviceStatuses(Guid i_id)
        {
            // Uses the current UTC time as the cutoff for this device's statuses.
            DeleteDeviceStatuses(i_id, DateTime.UtcNow);
        }

        public void DeleteDeviceStatuses(Guid i_id, DateTime i_priorTo)
        {
            db.DeleteStatuses(i_id, i_priorTo);
        }

        /// <summary>
        /// Same cutoff rule as the per-device overload, applied to all devices' statuses.
        /// </summary>
        public void DeleteDeviceStatuses(DateTime i_priorTo)
        {
            db.DeleteStatuses(i_priorTo);
        }

        /// <summary>
        /// Resolves the stored AlertsClass name to a type through s_alertsFactory, then
        /// deserializes DeviceAlerts JSON into that type. Returns null if the status or its class
        /// is null, the type is unknown, or the result is not an IDeviceAlerts.
        /// </summary>
        internal static Object ConvertDeviceAlertsToUiModel(DeviceStatus i_status)
        {
            if (i_status?.AlertsClass == null)
            {
                return null;
            }
            var alertsType = s_alertsFactory.TypeOf(i_status.AlertsClass);
            if (alertsType != null)
            {
                return (JsonConvert.DeserializeObject(i_status.DeviceAlerts, alertsType) as IDeviceAlerts)?.ConvertToUIModel();
            }
            return null;
        }

        /// <summary>
        /// Follows the same resolve-and-deserialize path as ConvertDeviceAlertsToUiModel, but uses
        /// the latest status of the device and builds a popup message instead of the UI model.
        /// </summary>
        public Object GetDeviceStatusForPopup(Guid i_deviceId)
        {
            var status = GetLastDeviceStatus(i_deviceId);
            if (status?.AlertsClass == null)
            {
                return null;
            }
            var alertsType = s_alertsFactory.TypeOf(status.AlertsClass);
            if (alertsType != null)
            {
                return (JsonConvert.DeserializeObject(status.DeviceAlerts, alertsType) as IDeviceAlerts)?.ConvertToPopUpMsg();
            }
            return null;
        }

        public IDictionary<string, IDictionary<string, int>> GetDeviceUsage()
        {
            return db.GetDeviceUsage();
        }

        public IEnumerable<DeviceAuthInfo> GetDeviceCredentials(Guid i_deviceId)
        {
            return db.GetCredentials(i_deviceId).AsEnumerable().Select(e => ModelConverter.EntityToDeviceCrecential(e));
        }
        public DeviceAuthInfo GetDeviceCredential(Guid i_deviceId, String i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            return ModelConverter.EntityToDeviceCrecential(db.GetCredential(i_deviceId, i_protocol, i_privilege));
        }

        public DeviceAuthInfo SetDeviceCredential(DeviceAuthInfo i_credential)
        {
            var e = ModelConverter.DeviceCredentialToEntity(i_credential, db);
            return ModelConverter.EntityToDeviceCrecential(db.AddOrUpdateCredential(e));
        }

        public void DeleteDeviceCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            db.DeleteDeviceCredential(i_deviceId, i_protocol, i_privilege);
        }

        public void DeleteDeviceCredential(DeviceAuthInfo i_credential)
        {
            // Deletes by the key formed from device id, protocol and privilege, so any other
            // fields on i_credential are ignored.
            DeleteDeviceCredential(i_credential.DeviceId, i_credential.Protocol, i_credential.Privilege);
        }

        public IEnumerable<DeviceDefaultAuthInfo> GetDeviceDefaultCredentials()
        {
            // ToList loads every default credential before conversion.
            return db.GetDefaultCredentials().ToList().Select(e => ModelConverter.EntityToDeviceDefaultCredential(e));
        }

        public DeviceDefaultAuthInfo GetDeviceDefaultCredential(Guid i_id)
        {
            return ModelConverter.EntityToDeviceDefaultCredential(db.GetDefaultCredential(i_id));
        }

        public DeviceDefaultAuthInfo SetDeviceDefaultCredential(DeviceDefaultAuthInfo i_credential)
        {
            // A null input returns null without touching the database.
            if (i_credential == null)
            {
                return null;
            }
            return ModelConverter.EntityToDeviceDefaultCredential(
                db.SetDefaultCredential(ModelConverter.DeviceDefaultCredentialToEntity(i_credential, db)));
        }

        public void DeleteDeviceDefaultCredential(Guid i_credentialId)
        {
            db.DeleteDefaultCredential(i_credentialId);
        }

        /// <summary>
        /// Decrypts each matching default credential with the protocol, parses it as JSON, and
        /// appends its child tokens to one array, which is returned as a string. For example,
        /// stored values [a,b] and [c] give [a,b,c]. When nothing matches, the result is an empty
        /// array.
        /// </summary>
        public String GetDeviceDefaultCredentials(String i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege, Guid i_ccaId)
        {
            return db.GetDefaultCredentials(i_protocol, i_privilege, i_ccaId)
                .Select(c => JToken.Parse(ModelConverter.Dec(i_protocol, c.Credentials)))
                .Aggregate(new JArray(), (a, t) =>
                {
                    foreach (var child in t.Children())
                    {
                        a.Add(child);
                    }
                    return a;
                }).ToString();
        }

        /// <summary>
        /// Resources are stored by device id and by the CLR type name of T, so each resource class
        /// has its own partition.
        /// </summary>
        public IEnumerable<T> GetResources<T>(Guid i_id) where T : DeviceResource, new()
        {
            return db.GetResources(i_id, typeof(T).Name).AsEnumerable()
                .Select(res => ModelConverter.EntityToDeviceResource<T>(res, false));
        }

        public IEnumerable<T> GetResources<T>(IEnumerable<Filter> i_filters) where T : DeviceResource, new()
        {
            // The instance exists only to read ColumnsMap, which renames filter names to stored
            // column names. Names without a mapping pass through unchanged, while the operation
            // and values are copied as given.
            var device = new T();
            var filters = i_filters.Select(f => new Filter
                {
                    Name = device.ColumnsMap.ContainsKey(f.Name) ? device.ColumnsMap[f.Name] : f.Name,
                    Operation = f.Operation,
                    Values = f.Values
                }).ToList();

            return db.GetResources(typeof (T).Name, filters)
                .AsEnumerable().Select(res => ModelConverter.EntityToDeviceResource<T>(res, false));
        }

        public void SetResources<T>(IEnumerable<T> i_resources) where T : DeviceResource, new()
        {
            if (i_resources == null)
            {
                return;
            }

            // Gives replace semantics: for each distinct device in the input, all stored resources
            // of type T are removed before the new set is written. Devices not in the input keep
            // their resources. An empty input removes nothing. i_resources is enumerated twice,
            // once here and once for the insert.
            foreach (var devId in i_resources.Select(r => r.DeviceId).Distinct())
            {
                db.RemoveResources(devId, typeof(T).Name);
            }

            db.SetResources(typeof (T).Name,
                i_resources.Select(res => ModelConverter.DeviceResourceToEntity(res)));
        }

        public void RemoveResources<T>(Guid i_id) where T : DeviceResource
        {
            db.RemoveResources(i_id, typeof(T).Name);
        }

        /// <summary>
        /// The cache is static, so all NodeProvider instances share it. This overload casts the
        /// entity's integer Status to AgentDTO.AgentStatus.
        /// </summary>
        private static void UpdateAgentStatusCache(AgentEntity entity)
        {
            if (entity != null)
            {
                s_agentStatusCache[entity.AgentId] = (AgentDTO.AgentStatus)entity.Status;
            }
        }

        private static void UpdateAgentStatusCache(Agent agent)
        {
            if (agent != null)
            {
                s_agentStatusCache[agent.AgentId] = agent.Status;
            }
        }

        /// <summary>
        /// Removes the agent's cached status, and does nothing if the agent has no entry.
        /// </summary>
        private static void DeleteAgentStatusCache(Guid agentId)
        {
            if (s_agentStatusCache.ContainsKey(agentId))
            {
                s_agentStatusCache.Remove(agentId);
            }
        }

        public IEnumerable<Agent> GetAgents(Query query = null)
        {
            // Applies the optional query to the agent set before it is loaded and converted.
            var entities = db.GetAgents().ExecuteQuery(query).AsEnumerable();
            return entities?.Select(a => ModelConverter.EntityToAgent(a));
        }

        public Agent GetLocalAgent()
        {
            // Loads all agents and returns the first one marked local, or null if there is none.
            return GetAgents().FirstOrDefault(a => a.IsLocal);
        }

        public Agent GetAgent(Guid i_id)
        {
            return ModelConverter.EntityToAgent(db.GetAgent(i_id));
        }

        public Agent AddAgent(Agent i_agent)
        {
            var entity = ModelConverter.AgentToEntity(i_agent, db);
            var res = ModelConverter.EntityToAgent(db.AddAgent(entity));
            if (res != null)
            {
                // The add notification fires only when the database returned an agent. The cache
                // helper ignores null on its own.
                OnAgentChangeInvoker.OnAgentAdd(res.AgentId);
            }
            UpdateAgentStatusCache(res);
            return res;
        }

        public string GenerateActivationMessage(Guid i_id)
        {
            var agent = GetAgent(i_id);
            // A message is built only for an agent in the CREATED state; otherwise the result is
            // null. The message carries the agent id, the site URL and the agent's activation key,
            // and is packed and Base64-encoded.
            if (agent != null && agent.State == AgentDTO.AgentState.CREATED)
            {
                var amsg = new AgentActivationMessage
                {
                    AgentID = i_id,
                    ManagerUrl = SiteHelper.GetSiteUrl()
                };
                amsg.SetKey(agent.GetActivationKey());
                return Convert.ToBase64String(So.Pack(amsg));
            }
            return null;
        }

        public byte[] ActivateAgent(Guid i_agentId, byte[] i_key)
        {
            // The presented key is encrypted with the agent id and compared byte by byte to the
            // stored K. Activation needs State 0 and a match. It then sets State 1 and Status 0,
            // stores a fresh key encrypted, and returns that key in plain form. Any failure
            // returns an empty array, not null.
            var key = LocalConfigProvider.Enc(i_agentId.ToString(), i_key);
            var entity = db.GetAgent(i_agentId);
            if (entity != null && entity.State == 0 && key.SequenceEqual(entity.K))
            {
                entity.State = 1;
                entity.Status = 0;
                var nk = Agent.CreateNewKey();
                entity.K = LocalConfigProvider.Enc(i_agentId.ToString(), nk);
                db.UpdateAgent(entity);
                UpdateAgentStatusCache(entity);
                return nk;
            }
            return new byte[0];
        }

        /// <summary>
        /// Works only for an agent with State 1 and returns null otherwise. It replaces K with an
        /// encrypted new random key that is never returned, so the previous key no longer matches.
        /// It also clears NewK and resets state, status, IP address, the ports 443 and 10080, and
        /// the timezone.
        /// </summary>
        public Agent DeactivateAgent(Guid i_agentId)
        {
            var entity = db.GetAgent(i_agentId);
            if (entity != null && entity.State == 1)
            {
                entity.K = LocalConfigProvider.Enc(i_agentId.ToString(), Agent.CreateNewKey());
                entity.NewK = null;
                entity.State = 0;
                entity.Status = 0;
                entity.IPAddress = "";
                entity.HttpsPort = 443;
                entity.HttpPort = 10080;
                entity.Timezone = NodeProvider.NoTimezone;
                var res = ModelConverter.EntityToAgent(db.UpdateAgent(entity));
                UpdateAgentStatusCache(res);
                return res;
            }
            return null;
        }

        public Agent UpdateAgent(Agent i_agent)
        {
            var entity = ModelConverter.AgentToEntity(i_agent, db);
            // The update notification fires only when the database returned the updated agent.
            Agent updatedAgent = ModelConverter.EntityToAgent(db.UpdateAgent(entity));
            if (updatedAgent != null)
            {
                OnAgentChangeInvoker.OnAgentUpdate(updatedAgent.AgentId);
            }
            UpdateAgentStatusCache(updatedAgent);
            return updatedAgent;
        }

        public void UpdateAgentStatus(Guid agentId, AgentDTO.AgentStatus status, bool force = false)
        {
            // Skips the database write when the cached status already equals the requested one.
            // force bypasses the check, and an agent with no cache entry is always written.
            if (!force && s_agentStatusCache.ContainsKey(agentId) && s_agentStatusCache[agentId] == status)
            {
                return;
            }
            var agent = db.UpdateAgentStatus(agentId, (int)status);
            if (agent != null)
            {
                UpdateAgentStatusCache(agent);
            }
        }

        public void DeleteAgent(Guid agentId)
        {
            // Steps run in order: database delete, CleanAgent, the delete notification, then
            // removal of the cache entry.
            db.DeleteAgent(agentId);
            CleanAgent(agentId);
            OnAgentChangeInvoker.OnAgentDelete(agentId);
            DeleteAgentStatusCache(agentId);
        }

        public IEnumerable<DeviceBase> GetDevicesAsssignedToAgent(Guid i_agentId)
        {
            // An unknown agent yields an empty sequence rather than null. Only Managed devices
            // assigned to the agent are returned.
            AgentEntity entity = db.GetAgent(i_agentId);
            if (entity == null)
            {
                return Enumerable.Empty<DeviceBase>();
            }
            return db.GetDevices().Where(d => d.AgentId == entity.AgentId && d.State == (int)DeviceBase.DeviceState.Managed).AsEnumerable().Select(e => ModelConverter.EntityToDeviceBase(e));
        }

        public Agent GetAgentForDevice(Guid i_deviceId)
        {
            var dev = db.GetDevice(i_deviceId);
            if (dev == null)
            {
                return null;
            }
            // Returns null when the device does not exist; otherwise it looks up the device's
            // agent by id.
            return GetAgent(dev.AgentId);
        }

        /// <summary>
        /// Get Agent (GUID) belonging to a certain device.
        /// </summary>
        /// <param name="i_dev">Device.</param>
        /// <returns>Agent GUID, or Guid.Empty if not found.</returns>
        public Guid GetAgentIdForDevice(DeviceBase i_dev)
        {
            // Converts the device address to a number and passes the hostname as both name
            // arguments of the three-argument lookup.
            return GetAgentForDevice(NetUtils.IPv4AddressToLong(i_dev.IPv4Address), i_dev.Hostname, i_dev.Hostname)?.AgentId
                ?? Guid.Empty;
        }

        /// <summary>
        /// Get Agent (GUID) belonging to a certain device.
        /// </summary>
        /// <param name="v4addr">IPv4 address.</param>
        /// <param name="name">Device name.</param>
        /// <returns>Agent GUID, or Guid.Empty if not found.</returns>
        public Guid GetAgentIdForDevice(string v4addr, string name)
        {
            long na = 0;
            IPAddress addr;
            if (v4addr != null &&
                IPAddress.TryParse(v4addr, out addr) &&
                addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                na = NetUtils.IPv4AddressToLong(addr);
            }

            var entity = GetAgentForDevice(na, name, name);
            if (entity != null)
            {
                return entity.AgentId;
            }

            return Guid.Empty;
        }
    }
}
