/*
 * Manages agents, audits and device counters by delegating storage to the shared db context and
 * converting entities through ModelConverter. GetAgentForDevice loads every agent, first matches a
 * device by resolved IPv4 address, single or in a range, and then by FQDN suffix. Static device
 * methods send each request to a type-specific accessor from s_accessorFactory and return false,
 * null or an empty array when no accessor exists for the type. Every AddAudit overload builds an
 * Audit and passes it to AddAudit(Audit), which stores it and queues an "AuditLog" webhook.
 * Counter queries restrict results to a device set and apply the caller's Query in the database
 * where the provider allows it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.WebHook;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public partial class NodeProvider : ProviderDisposable
    {
        AgentEntity GetAgentForDevice(long i_addr, string i_hostname, string i_fqdn)
        {
            AgentEntity agent = null;
            // All agents are loaded into memory once, because both the address match and the FQDN
            // match use ModelConverter helpers that cannot run inside the database query.
            var agents = db.GetAgents().ToList();
            var fqdnEmpty = string.IsNullOrEmpty(i_fqdn);

            try
            {
                // GetAddress combines the hostname and the numeric address into one address; 0
                // means nothing usable, and the IP match is then skipped.
                var addr = GetAddress(i_hostname, i_addr);
                if (addr != 0)
                {
                    // ignore fqdn if an ip is resolved
                    agent = agents.FirstOrDefault(a =>
                    {
                        var ipv4s = ModelConverter.ConvertAgentIpV4Addresses(a.IPv4Addresses);
                        // Item1 holds single addresses and Item2 holds inclusive ranges, so an
                        // address equal to FromAddr or ToAddr also matches.
                        return ipv4s.Item1.Any(i => i == addr) || ipv4s.Item2.Any(r => r.FromAddr <= addr && addr <= r.ToAddr);
                    });
                }
            }
            catch (ArgumentException) { }
            catch (SocketException) { }

            // The FQDN match also runs when an address was resolved but no agent's addresses
            // contained it.
            if (agent == null && !fqdnEmpty)
            {
                // This is a suffix match: an agent FQDN entry matches any device FQDN that ends
                // with it, and the first agent in list order wins.
                agent = agents.FirstOrDefault(a => ModelConverter.ConvertAgentFqdns(a.FQDNs).Any(n => i_fqdn.EndsWith(n)));
            }
            return agent;
        }

        public IEnumerable<string> GetAgentTimezones()
        {
            // Grouping on Timezone and keeping the keys gives each distinct timezone once.
            return db.GetAgents().GroupBy(a => a.Timezone).Select(g => g.Key).AsEnumerable();
        }

        public string GetAgentsStatus()
        {
            try
            {
                // Max picks the agent status with the highest enum value, so the order of
                // AgentStatus members decides which agent's state is reported overall.
                var status = db.GetAgents().AsEnumerable().Select(g => ModelConverter.EntityToAgent(g)).Max(g => g.Status);
                return status.ToString();
            }
            catch (InvalidOperationException)
            {
                return AgentDTO.AgentStatus.NoAgent.ToString();
            }
        }

        public IDictionary<string, int> GetAgentUsage()
        {
            return db.GetAgentUsage();
        }

        internal void AssignDeviceToAgent()
        {
            db.AssignDeviceToAgent();
        }

        public static bool AddOrUpdateConcreteDevices(string i_type, string i_devices)
        {
            var acc = s_accessorFactory.Create(i_type);
            // Create returns null for an unknown type, and the call then reports false instead of
            // throwing.
            return acc?.AddOrUpdateDevices(i_devices) ?? false;
        }

        public static bool UpdateConcreteDevice(string i_type, string i_device)
        {
            var acc = s_accessorFactory.Create(i_type);
            return acc?.UpdateDevice(i_device) ?? false;
        }
        public static MemoryStream ExportDevices(string i_type, DeviceImportResult.FileType i_fileType, bool i_exportData)
        {
            var acc = s_accessorFactory.Create(i_type);
            return acc?.ExportDevices(i_fileType, i_exportData);
        }

        public static MemoryStream ExportDevices(string i_type, DeviceImportResult.FileType i_fileType, bool i_exportData, IEnumerable<Guid> regionIds)
        {
            var acc = s_accessorFactory.Create(i_type);
            return acc?.ExportDevices(i_fileType, i_exportData, regionIds);
        }

        public static ICollection<Guid> ImportDevices(string i_type, Stream i_stream, DeviceImportResult.FileType i_fileType, IEnumerable<Region> regions)
        {
            var acc = s_accessorFactory.Create(i_type);
            // An unknown type yields an empty id array, never null.
            return acc?.ImportDevices(i_stream, i_fileType, regions) ?? new Guid[0];
        }

        public static ICollection<Guid> ImportDevices(string i_type, Stream i_stream, DeviceImportResult.FileType i_fileType, IEnumerable<Region> regions, Action<DeviceImportResult> updateResult)
        {
            var acc = s_accessorFactory.Create(i_type);
            return acc?.ImportDevices(i_stream, i_fileType, regions, updateResult) ?? new Guid[0];
        }

        public static string GetConcreteDevice(Guid i_deviceId)
        {
            // A separate provider is opened here because the method is static; it is disposed when
            // the method returns, on both return paths.
            using (var prov = new NodeProvider())
            {
                var device = prov.GetDevice(i_deviceId);
                if (device != null)
                {
                    // The base device record supplies the DeviceType, which picks the accessor
                    // that reads the type-specific data.
                    var acc = s_accessorFactory.Create(device.DeviceType);
                    return acc?.GetDevice(device.DeviceId);
                }
                return null;
            }
        }

        public static string GetConcreteDevices(string i_type)
        {
            var acc = s_accessorFactory.Create(i_type);
            return acc?.GetDevices();
        }

        public static string GetConcreteDevices(string i_type, Guid i_agentId)
        {
            var acc = s_accessorFactory.Create(i_type);
            return acc?.GetDevices(i_agentId);
        }

        public T GetDiscoverySettings<T>(Guid i_agentId, string i_deviceType) where T : class, new()
        {
            return db.GetDiscoverySettings<T>(i_agentId, i_deviceType);
        }
        public void SetDiscoverySettings<T>(Guid i_agentId, string i_deviceType, T i_settings) where T : class, new()
        {
            db.SetDiscoverySettings(i_agentId, i_deviceType, i_settings);
        }

        public string GetDiscoverySettings(Guid i_agentId, string i_deviceType)
        {
            return db.GetDiscoverySettings(i_agentId, i_deviceType);
        }
        public void SetDiscoverySettings(Guid i_agentId, string i_deviceType, string i_settings)
        {
            db.SetDiscoverySettings(i_agentId, i_deviceType, i_settings);
        }

        public IEnumerable<Audit> GetAudits(Query query = null)
        {
            // ExecuteQuery is applied before AsEnumerable, so filtering and paging run in the
            // database and only conversion to Audit happens in memory.
            return db.GetAudits().ExecuteQuery(query).AsEnumerable().Select(a => ModelConverter.EntityToAudit(a));
        }

        public IEnumerable<Audit> GetAudits(string category, Query query = null)
        {
            return db.GetAudits(category).ExecuteQuery(query).AsEnumerable().Select(a => ModelConverter.EntityToAudit(a));
        }

        public IEnumerable<Audit> GetAudits(Guid userId)
        {
            // Unlike the other GetAudits overloads, this one takes no Query and returns every
            // audit of the user.
            return db.GetAudits(userId).AsEnumerable().Select(a => ModelConverter.EntityToAudit(a));
        }

        public Audit GetAudit(Guid i_id)
        {
            return ModelConverter.EntityToAudit(db.GetAudit(i_id));
        }
        public Audit AddAudit(Audit i_audit)
        {
            var entity = ModelConverter.AuditToEntity(i_audit, db);
            // The audit is converted back from the stored entity, so the result carries values set
            // during storage rather than those passed in.
            var newAudit = ModelConverter.EntityToAudit(db.AddAudit(entity));
            // The webhook is queued only when the stored audit comes back non-null, and its
            // content is the JSON of the stored audit. UpdateAudit sends no webhook.
            if (newAudit != null)
                SendWebhookService.Instance.Enqueue(new WebHookMessage { Event = "AuditLog", Content = JsonConvert.SerializeObject(newAudit) });
            return newAudit;
        }

        public Audit AddAudit(Guid userId, string userName, string category, string action, string Description, List<string> targets)
        {
            var audit = new Audit(new UserInfo(userId, userName), category, action, Description, targets);
            return AddAudit(audit);
        }

        public Audit AddAudit(string client, Guid userId, string userName, string category, string action, string Description, List<string> targets)
        {
            var audit = new Audit(client, new UserInfo(userId, userName), category, action, Description, targets);
            return AddAudit(audit);
        }

        public Audit AddAudit(Guid userId, string userName, string category, string action, string descRes, string descKey, List<string> targets, string lang = "")
        {
            var audit = new Audit(new UserInfo(userId, userName), category, action, descRes, descKey, targets, lang);
            return AddAudit(audit);
        }

        public Audit AddAudit(string client, Guid userId, string userName, string category, string action, string descRes, string descKey, List<string> targets, string lang = "")
        {
            var audit = new Audit(client, new UserInfo(userId, userName), category, action, descRes, descKey, targets, lang);
            return AddAudit(audit);
        }

        public Audit UpdateAudit(Audit i_audit)
        {
            var entity = ModelConverter.AuditToEntity(i_audit, db);
            return ModelConverter.EntityToAudit(db.UpdateAudit(entity));
        }
        public void PurgeAudits(DateTime i_until)
        {
            db.PurgeAudits(i_until);
        }

        public IEnumerable<KeyValuePair<string, string>> GetDeviceTypes(string lang)
        {
            // Each pair maps the device type name to its label localized for lang.
            return DeviceType.DeviceTypes.Select(d => new KeyValuePair<string, string>(d.Name, L10N.X(d.L10nRes, d.L10nKey, lang)));
        }

        public DeviceCounter AddDeviceCounter(DeviceCounter i_counter)
        {
            // A null extra payload is passed, so this overload stores the counter without extra
            // JSON.
            db.SetDeviceCounter(ModelConverter.DeviceCounterToEntity(i_counter, db), null);
            // The caller's counter object is returned unchanged; nothing written by the database
            // is read back.
            return i_counter;
        }

        public DeviceCounter AddDeviceCounter(DeviceCounter i_counter, string extraJson)
        {
            db.SetDeviceCounter(ModelConverter.DeviceCounterToEntity(i_counter, db), extraJson);
            return i_counter;
        }

        public void PurgeDeviceCounter(DateTime i_until)
        {
            db.PurgeDeviceCounter(i_until);
        }

        public DeviceCounter GetLastDeviceCounter(Guid i_deviceId)
        {
            // Same as GetDeviceCounter, since only one current counter is kept per device.
            return GetDeviceCounter(i_deviceId);
        }

        public DeviceCounter GetDeviceCounter(Guid i_deviceId)
        {
            return ModelConverter.EntityToDeviceCounter(db.GetDeviceCounter(i_deviceId));
        }

        public string GetDeviceCounterExtra(Guid i_deviceId)
        {
            return db.GetDeviceCounterExtra(i_deviceId);
        }

        public IEnumerable<DeviceCounter> GetDeviceCounters(Guid i_deviceId)
        {
            List<DeviceCounter> counters = new List<DeviceCounter>();
            // The store holds one current counter per device, so the list has one item, or none
            // when the device has no counter.
            DeviceCounter counter = ModelConverter.EntityToDeviceCounter(db.GetDeviceCounter(i_deviceId));
            if (counter != null)
                counters.Add(counter);
            return counters;
        }

        public IEnumerable<DeviceCounter> GetDeviceLifeCounts(string i_type, Guid i_groupId, Query i_query = null, ICollection<Filter> deviceFilters = null)
        {
            ISet<Guid> deviceIds;
            // Guid.Empty selects every device in the Managed state that passes the filters; a real
            // group id uses the group's members with the filters only, so their state is not
            // checked.
            if (i_groupId == Guid.Empty) // All managed devices
            {
                deviceIds =
                    new HashSet<Guid>(db.GetDevices().Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters))
                        .Where(d => d.State == (short)DeviceBase.DeviceState.Managed)
                        .Select(d => d.DeviceId));
            }
            else
            {
                deviceIds =
                    new HashSet<Guid>(db.GetDevicesInDeviceGroup(i_groupId)?
                        .Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters)).Select(d => d.DeviceId));
            }
            // With no devices in scope the counter table is not queried at all.
            if (deviceIds == null || !deviceIds.Any())
                return Enumerable.Empty<DeviceCounter>();

            // An empty or null type leaves counters of all device types; otherwise the type is
            // read through each counter's Device navigation.
            var liteDBase = string.IsNullOrEmpty(i_type) ? db.GetDeviceCounters() : db.GetDeviceCounters().Where(c => c.Device.DeviceType == i_type);

            IEnumerable<DeviceCounterEntity> pairs;
            if (IsSQLite)
            {
                // On SQLite the counters are loaded first and the id-set test runs in memory; on
                // other providers the Contains stays in the query for the provider to translate.
                pairs = liteDBase.AsEnumerable().Where(c => deviceIds.Contains(c.DeviceId));
            }
            else
            {
                pairs = liteDBase.Where(c => deviceIds.Contains(c.DeviceId));
            }

            // The Device navigation is included before the caller's Query runs, and each remaining
            // entity is converted to a DeviceCounter.
            return pairs.AsQueryable().Include(m => m.Device).ExecuteQuery(i_query).Select(ModelConverter.EntityToDeviceCounter);
        }

        public DeviceDailyCounter SetDeviceDailyCounter(DeviceDailyCounter i_counter)
        {
            db.SetDeviceDailyCounter(ModelConverter.DeviceDailyCounterToEntity(i_counter, db));
            // As with AddDeviceCounter, the input object is returned rather than a stored copy.
            return i_counter;
        }

        public void PurgeDeviceDailyCounter(DateTime i_until)
        {
            db.PurgeDeviceDailyCounter(i_until);
        }

        public DeviceDailyCounter GetDeviceDailyCounter(Guid i_deviceId, DateTime i_local)
        {
            // The counter is looked up by device and local day.
            return ModelConverter.EntityToDeviceDailyCounter(db.GetDeviceDailyCounter(i_deviceId, i_local));
        }

        public IEnumerable<DeviceDailyCounter> GetDeviceDailyCounters(Guid i_deviceId)
        {
            return
                db.GetDeviceDailyCounters()
                    .Where(d => d.DeviceId == i_deviceId)
                    .OrderBy(c => c.Date).AsEnumerable()
                    .Select(e => ModelConverter.EntityToDeviceDailyCounter(e));
        }

        public IEnumerable<DeviceDailyCounter> GetDeviceDailyCounters(DateTime i_local)
        {
            // Only the date part of i_local is compared, so 14:30 on a day selects the same
            // counters as midnight on that day.
            return db.GetDeviceDailyCounters().Where(d => d.Date == i_local.Date).AsEnumerable().Select(e => ModelConverter.EntityToDeviceDailyCounter(e));
        }

        public DeviceDailyCounter GetLastDeviceDailyCounter(Guid i_deviceId)
        {
            return
                ModelConverter.EntityToDeviceDailyCounter(
                    db.GetDeviceDailyCounters()
                        .Where(d => d.DeviceId == i_deviceId)
                        .OrderByDescending(d => d.UtcDate)
                        .FirstOrDefault());
        }

        public DateTime GetLastDailyCounterDate()
        {
            return db.GetLastDailyCounterDate();
        }
    }
}
