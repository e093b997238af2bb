/*
 * Assigns each device to an agent and a region by matching its numeric IPv4 address or hostname
 * suffix, summarizes device counts per agent, stores per-agent, per-device-type discovery settings
 * as JSON, and reads and purges audits, device counters with an optional extra JSON row, and daily
 * counters. Every method works through the shared `db` context of this partial class. Several
 * writes go through the base class helpers `AddEntity`, `UpdateEntity` and `AddOrUpdateEntity`,
 * which are given a callback that re-reads the row by key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;

using NLog;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Node
{
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /// <summary>
        /// Agents are loaded into a list once, so the matching lambda runs in memory for every
        /// device. `First` throws InvalidOperationException when no agent matches, and the catch
        /// turns that into an unassigned device. All assignments are saved together by the single
        /// SaveChanges at the end.
        /// </summary>
        internal void AssignDeviceToAgent()
        {
            var agents = GetAgents().ToList();
            foreach (var dev in GetDevices())
            {
                try
                {
                    var hostname = !string.IsNullOrEmpty(dev.Hostname);
                    // A device goes to the first agent whose addresses or ranges hold its IPv4
                    // address, or, with a hostname, whose FQDN suffixes end it.
                    var agent = agents.First(a => InRange(dev, hostname, a.IPv4Addresses, a.FQDNs));
                    dev.AgentId = agent.AgentId;
                }
                catch (InvalidOperationException)
                {
                    // Guid.Empty marks a device that no agent covers; it also overwrites any
                    // earlier assignment.
                    dev.AgentId = Guid.Empty;
                }
            }
            db.SaveChanges();
        }
        internal void AssignDeviceToRegion()
        {
            // The regions are materialized once and matched in memory, like the agents in
            // AssignDeviceToAgent.
            var regions = GetRegions().ToList();
            foreach (var dev in GetDevices())
            {
                try
                {
                    var hostname = !string.IsNullOrEmpty(dev.Hostname);
                    // The first region the device falls in; a device in none gets no region.
                    var region = regions.First(r => InRange(dev, hostname, r.IPv4Addresses, r.FQDNs));
                    dev.RegionId = region.RegionId;
                }
                catch (InvalidOperationException)
                {
                    dev.RegionId = Guid.Empty;
                }
            }
            db.SaveChanges();
        }

        /// <summary>
        /// An IPv4 address of 0 is treated as "no address", so only the hostname test can match
        /// such a device. Item1 holds single addresses and Item2 holds ranges that include both
        /// ends: with FromAddr 10 and ToAddr 20, the addresses 10, 15 and 20 all match. The
        /// hostname test is a case-insensitive suffix match, so "Host.Example.org" matches the
        /// entry "example.org".
        /// </summary>
        private static bool InRange(DeviceBaseEntity dev, bool hostname, string ipv4Addresses, string fqdns)
        {
            var ipv4s = ModelConverter.ConvertAgentIpV4Addresses(ipv4Addresses);
            return (dev.IPv4Address != 0 && (ipv4s.Item1.Any(i => i == dev.IPv4Address) || ipv4s.Item2.Any(r => r.FromAddr <= dev.IPv4Address && dev.IPv4Address <= r.ToAddr)))
                || hostname && ModelConverter.ConvertAgentFqdns(fqdns).Any(n => dev.Hostname.EndsWith(n, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// "count" is the number of active agents. The other figures are computed over devices that
        /// are not Removed, grouped by AgentId, so an agent with no devices adds no group. With
        /// groups of 3 and 4 devices, the average of 3.5 is truncated to 3, min is 3 and max is 4.
        /// </summary>
        public IDictionary<string, int> GetAgentUsage()
        {
            var usage = new Dictionary<string, int>();
            usage["count"] = db.SYS_Agents.Count(a => a.State == (int)DTO.MA.AgentDTO.AgentState.ACTIVE);

            var devices = db.SYS_Devices.Where(d => d.State != (int)Model.DeviceBase.DeviceState.Removed);
            // Average, Min and Max throw on an empty sequence, so with no devices the dictionary
            // holds only "count".
            if (0 != devices.Count())
            {
                var devCountsByAgent = devices.GroupBy(a => a.AgentId).Select(g => new { Agent = g.Key, Count = (int)g.Count() });
                usage["average"] = (int)devCountsByAgent.Average(c => c.Count);
                usage["min"] = devCountsByAgent.Min(c => c.Count);
                usage["max"] = devCountsByAgent.Max(c => c.Count);
            }
            return usage;
        }

        #region - SYS_DiscoverySettings class -

        /// <summary>
        /// Discovery settings are keyed by the pair (agent, device type). The method returns the
        /// stored JSON text, or null when there is no row.
        /// </summary>
        public string GetDiscoverySettings(Guid i_agentId, string i_deviceType)
        {
            var i_disc = db.SYS_DiscoverySettings.Find(i_agentId, i_deviceType);
            return (null != i_disc ? i_disc._Settings : null);
        }
        /// <summary>
        /// The stored JSON is deserialized into T, and the method returns null when no row exists.
        /// </summary>
        public T GetDiscoverySettings<T>(Guid i_agentId, string i_deviceType) where T : class, new()
        {
            var settings = GetDiscoverySettings(i_agentId, i_deviceType);
            return (null != settings ? JsonConvert.DeserializeObject<T>(settings) : null);
        }
        public void SetDiscoverySettings<T>(Guid i_agentId, string i_deviceType, T i_settings) where T : class, new()
        {
            this.SetDiscoverySettings(i_agentId, i_deviceType, JsonConvert.SerializeObject(i_settings));
        }
        public void SetDiscoverySettings(Guid i_agentId, string i_deviceType, string i_settings)
        {
            // An unknown agent makes the call return without any change.
            AgentEntity agent = GetAgent(i_agentId);
            if (agent == null)
            {
                return;
            }

            var i_disc = db.SYS_DiscoverySettings.Find(i_agentId, i_deviceType);
            // Upsert: an existing row is marked Modified and a new row is marked Added, so one
            // SaveChanges covers both cases.
            var state = EntityState.Modified;
            if (null == i_disc)
            {
                i_disc = new DiscoverySettingsEntity { AgentId = i_agentId, DeviceType = i_deviceType };
                state = EntityState.Added;
            }
            i_disc._Settings = i_settings;
            db.Entry(i_disc).State = state;
            db.SaveChanges();

            // agent state needs to be re-evaluated.
            this.UpdateEntity(GetAgent(i_agentId), true);
        }

        #endregion - SYS_DiscoverySettings class -


        #region - SYS_Audits class -

        public IQueryable<AuditEntity> GetAudits()
        {
            return db.SYS_Audits;
        }
        public IQueryable<AuditEntity> GetAudits(string category)
        {
            return db.SYS_Audits.Where(a => a.Category == category);
        }
        public IQueryable<AuditEntity> GetAudits(Guid userId)
        {
            return db.SYS_Audits.Where(a => a.UserId == userId);
        }
        /// <summary>
        /// The time bound is inclusive: audits recorded at exactly i_past are returned.
        /// </summary>
        public IQueryable<AuditEntity> GetAudits(DateTime i_past)
        {
            return db.SYS_Audits.Where(a => a.At <= i_past);
        }
        /// <summary>
        /// Find's InvalidOperationException is mapped to null, so a caller sees a failed lookup and
        /// a missing row the same way.
        /// </summary>
        public AuditEntity GetAudit(Guid i_id)
        {
            try
            {
                return db.SYS_Audits.Find(i_id);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
        public AuditEntity AddAudit(AuditEntity i_entity)
        {
            return base.AddEntity(i_entity, () => GetAudit(i_entity.Id));
        }
        public AuditEntity UpdateAudit(AuditEntity i_entity)
        {
            return base.UpdateEntity(i_entity);
        }

        /// <summary>
        /// Deletes audits at or before i_until, which is inclusive through GetAudits(DateTime), and
        /// logs how many were removed.
        /// </summary>
        public void PurgeAudits(DateTime i_until)
        {
            var old = this.GetAudits(i_until).ToList();
            if (null != old)
            {
                db.SYS_Audits.RemoveRange(old);
                db.SaveChanges();
                s_logger.Info("delete Audits: until {0}({1}) ", i_until, old.Count());
            }
        }

        #endregion - SYS_Audits class -

        #region - SYS_DeviceCounters class -

        /// <summary>
        /// Only counters whose device is in the Managed state are returned.
        /// </summary>
        public IQueryable<DeviceCounterEntity> GetDeviceCounters()
        {
            return db.SYS_DeviceCounters.Where(counter => counter.Device.State == (int)Model.DeviceBase.DeviceState.Managed);
        }
        public DeviceCounterEntity GetDeviceCounter(Guid deviceId)
        {
            return db.SYS_DeviceCounters.Find(deviceId);
        }
        public string GetDeviceCounterExtra(Guid deviceId)
        {
            var i_extra = db.SYS_DeviceCounterExtras.Find(deviceId);
            return (null != i_extra ? i_extra.ExtraJson : null);
        }

        /// <summary>
        /// A null i_extra deletes the device's extra row if one exists. Otherwise the row is
        /// created or its JSON is replaced, and it is then written through AddOrUpdateEntity.
        /// </summary>
        void SetExtraCounters(Guid deviceId, string i_extra)
        {
            var extra = db.SYS_DeviceCounterExtras.Find(deviceId);
            if (null == i_extra)
            {
                if (null != extra)
                {
                    db.SYS_DeviceCounterExtras.Remove(extra);
                    db.SaveChanges();
                }
                return;
            }

            if (null == extra)
            {
                extra = new DeviceCounterExtraEntity() { DeviceId = deviceId, ExtraJson = i_extra };
            }
            else
            {
                extra.ExtraJson = i_extra;
            }
            base.AddOrUpdateEntity(extra, () => db.SYS_DeviceCounterExtras.Find(extra.DeviceId));
        }

        /// <summary>
        /// The extra JSON is written before the counter row itself; both are keyed by the device
        /// id.
        /// </summary>
        public void SetDeviceCounter(DeviceCounterEntity i_entity, string i_extra)
        {
            this.SetExtraCounters(i_entity.DeviceId, i_extra);
            base.AddOrUpdateEntity(i_entity, () => GetDeviceCounter(i_entity.DeviceId));
        }
        public void PurgeDeviceCounter(DateTime i_until)
        {
            // The cutoff is strict, and only counters of Managed devices are considered, because
            // GetDeviceCounters applies that filter.
            var old = this.GetDeviceCounters().Where(c => c.AtUtc < i_until).ToList();
            if (0 != old.Count())
            {
                db.SYS_DeviceCounters.RemoveRange(old);
                db.SaveChanges();

                // Each purged counter's extra row, which shares the device id, is removed as well.
                foreach (var devId in old.Select(e => e.DeviceId))
                {
                    var extra = db.SYS_DeviceCounterExtras.Find(devId);
                    if (null != extra)
                    {
                        db.SYS_DeviceCounterExtras.Remove(extra);
                    }
                }
            }
        }

        #endregion - SYS_DeviceCounters class -

        #region - SYS_DeviceDailyCounters class -
        public void SetDeviceDailyCounter(DeviceDailyCounterEntity i_entity)
        {
            // Daily counters are keyed by device and calendar date.
            base.AddOrUpdateEntity(i_entity, () => GetDeviceDailyCounter(i_entity.DeviceId, i_entity.Date));
        }

        public void PurgeDeviceDailyCounter(DateTime i_until)
        {
            // Unlike GetDeviceDailyCounters, this applies no device-state filter, so old rows of
            // every device are purged; the cutoff is strict.
            var old = db.SYS_DeviceDailyCounters.Where(c => c.Date < i_until);
            if (0 != old.Count())
            {
                db.SYS_DeviceDailyCounters.RemoveRange(old);
                db.SaveChanges();
            }
        }

        public DeviceDailyCounterEntity GetDeviceDailyCounter(Guid i_deviceId, DateTime i_local)
        {
            // `.Date` strips the time of day, so any time on a given day finds that day's
            // midnight-keyed row.
            return db.SYS_DeviceDailyCounters.Find(i_deviceId, i_local.Date);
        }

        public IQueryable<DeviceDailyCounterEntity> GetDeviceDailyCounters()
        {
            return db.SYS_DeviceDailyCounters.Where(counter => counter.Device.State == (int)Model.DeviceBase.DeviceState.Managed);
        }

        /// <summary>
        /// Looks for a daily counter dated tomorrow or later on a Managed device. No ordering is
        /// applied, so `FirstOrDefault` takes the first such row the query yields. The method
        /// returns DateTime.MinValue when there is none.
        /// </summary>
        public DateTime GetLastDailyCounterDate()
        {
            DateTime tomorrow = DateTime.Now.Date.AddDays(1);
            var entity = db.SYS_DeviceDailyCounters.Where(c => tomorrow <= c.Date && c.Device.State == (int)Model.DeviceBase.DeviceState.Managed).FirstOrDefault();
            return (null != entity) ? entity.Date : DateTime.MinValue;
        }
        #endregion - SYS_DeviceDailyCounters class -
    }
}
