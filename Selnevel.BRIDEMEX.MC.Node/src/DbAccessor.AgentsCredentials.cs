/*
 * Reads and writes device groups, device status history, per-device and default credentials,
 * device resources and agents through the shared NodeDbContext `db`. Most mutating methods mark
 * entity state on that one context and call SaveChanges at once, so each call commits on its own.
 * Membership in a dynamic group is decided in memory by turning the group's stored filter JSON
 * into a predicate and running it against the single device. AddStatus moves the IsLast flag from
 * the device's current last status to the new one. Adding, updating and deleting agents run under
 * AgentsLocker, so the IPv4 overlap check and the write happen as one step within this process.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System.Data.Entity.Core.Objects;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Node.Model;
using AgentName = System.String;
using RegionName = System.String;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using NLog;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node
{
    partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /* Device group */
        public bool IsDeviceInDeviceGroup(Guid deviceId, Guid groupId)
        {
            var group = GetDeviceGroup(groupId);
            // A group id with no stored group is treated as "not a member" rather than an error.
            if (group == null) return false;

            if (group.Devices == null) return false;

            // Static membership is the stored Devices collection, and only devices in the Managed
            // state count.
            if (group.Type == DeviceGroupEntity.GroupType.Static)
                return group.Devices.Any(d => d.DeviceId == deviceId && d.State == (int)DeviceBase.DeviceState.Managed);
            if (group.Type == DeviceGroupEntity.GroupType.Dynamic)
            {
                // Dynamic membership ignores the stored collection; the device is read fresh and
                // must exist and be Managed.
                var device = GetDevice(deviceId);
                if (device == null || device.State != (int)DeviceBase.DeviceState.Managed) return false;

                // The null-conditional calls mean a missing agent or region gives a null name
                // instead of an exception, so filters on those names see null.
                var dwa = new DeviceBaseEntityWithAgentName(device, GetAgent(device.AgentId)?.Name, GetRegion(device.RegionId)?.Name);
                var data = new List<DeviceBaseEntityWithAgentName>() { dwa };
                // The stored FilterJson is deserialized into Filter objects and combined by
                // Filter.CreateAndExpression; AsQueryable().Any then runs that predicate in memory
                // against the one wrapped device.
                var filter = Filter.CreateAndExpression<DeviceBaseEntityWithAgentName>(JsonConvert.DeserializeObject<ICollection<Filter>>(group.FilterJson));
                return data.AsQueryable().Any(filter);
            }
            // Group types other than Static and Dynamic never contain a device.
            return false;
        }

        public void SetDevicesInDeviceGroup(DeviceGroupEntity i_entity, IEnumerable<Guid> i_deviceIds) 
        {
            // Only static groups keep an explicit device list; dynamic membership comes from the
            // filter.
            if (i_entity.Type == DeviceGroupEntity.GroupType.Dynamic)
                throw new InvalidOperationException("SetDevicesInDeviceGroup is called against dynamic device group.");

            i_entity.Devices?.Clear();
            i_entity.Devices = GetDevices(i_deviceIds).ToList();
            i_entity.LastModified = DateTime.UtcNow;

            // Marking the whole entity Modified makes SaveChanges write its scalar fields, such as
            // LastModified, along with the new device list.
            db.Entry(i_entity).State = EntityState.Modified;
            db.SaveChanges();
        }

        public IDictionary<string, int> GetDeviceGroupUsage()
        {
            // Every type other than Dynamic is reported under the key "static", and a type with no
            // groups has no key. For example, 3 static and 1 dynamic group give {"static": 3,
            // "dynamic": 1}.
            return db.SYS_DeviceGroups
                .GroupBy(d => d.Type)
                .Select(g => new {
                    GroupTYpe = g.Key == DeviceGroupEntity.GroupType.Dynamic ? "dynamic" : "static",
                    Count = g.Count()
                })
                .ToDictionary(g => g.GroupTYpe, g => g.Count);
        }

        /* Device status */
        public IQueryable<DeviceStatusEntity> GetStatuses(Guid i_deviceId)
        {
            // Newest status first, by ReceivedDate.
            return db.SYS_DeviceStatuses.Where(s => s.DeviceId == i_deviceId).OrderByDescending(s => s.ReceivedDate);
        }

        public DeviceStatusEntity GetStatus(Guid i_statusId)
        {
            return db.SYS_DeviceStatuses.Find(i_statusId);
        }

        public DeviceStatusEntity GetLastStatus(Guid i_deviceId)
        {
            // The latest status is found by the IsLast flag, not by date, so it relies on
            // AddStatus keeping that flag current.
            return db.SYS_DeviceStatuses.FirstOrDefault(s => s.DeviceId == i_deviceId && s.IsLast);
        }

        public DeviceStatusEntity AddStatus(DeviceStatusEntity i_entity)
        {
            // Clearing the old flag and inserting the new row go through one SaveChanges, so both
            // are committed together.
            var lastStatus = GetLastStatus(i_entity.DeviceId);
            if (lastStatus != null)
            {
                lastStatus.IsLast = false;
                db.Entry(lastStatus).State = EntityState.Modified;
            }
            i_entity.IsLast = true;
            db.SYS_DeviceStatuses.Add(i_entity);
            db.SaveChanges();
            return i_entity;
        }

        public DeviceStatusEntity UpdateStatus(DeviceStatusEntity i_entity)
        {
            // UpdateStatus sets IsLast on this row but does not clear it on any other row of the
            // device.
            i_entity.IsLast = true;
            db.Entry(i_entity).State = EntityState.Modified;
            try
            {
                db.SaveChanges();
                return i_entity;
            }
            catch (Exception)
            {
                // On a failed save, the entity is reset to Unchanged so a later SaveChanges on the
                // same context does not retry the rejected update; callers get null and must check
                // for it.
                db.Entry(i_entity).State = EntityState.Unchanged;
                return null;
            }
        }

        /// <summary>
        /// Delete deviceStatus entity
        /// </summary>
        /// <param name="i_deviceId">Device ID</param>
        public void DeleteStatuses(Guid i_deviceId, DateTime i_priorTo)
        {
            // The device's statuses are loaded into memory and each one is marked Deleted. The
            // cutoff is exclusive: a status received exactly at i_priorTo is kept.
            GetStatuses(i_deviceId).Where(s => s.ReceivedDate < i_priorTo).ToList().ForEach(s => db.Entry(s).State = EntityState.Deleted);
            db.SaveChanges();
        }

        public void DeleteStatuses(DateTime i_priorTo)
        {
            var entities = db.SYS_DeviceStatuses.Where(s => s.ReceivedDate < i_priorTo);
            // The Count query skips SaveChanges when nothing is older than the cutoff; RemoveRange
            // then enumerates the query, loading the matching rows before deleting them.
            if (entities.Count() > 0)
            {
                db.SYS_DeviceStatuses.RemoveRange(entities);
                db.SaveChanges();
            }
        }


        /* Device credential */
        public IQueryable<DeviceCredentialEntity> GetCredentials(Guid i_deviceId)
        {
            return db.SYS_DeviceCredentials.Where(c => c.DeviceId == i_deviceId);
        }

        public DeviceCredentialEntity GetCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            // Find takes key values in the order of the entity's composite key: device, protocol,
            // privilege.
            return db.SYS_DeviceCredentials.Find(i_deviceId, i_protocol, i_privilege);
        }

        public DeviceCredentialEntity AddOrUpdateCredential(DeviceCredentialEntity i_entity)
        {
            // A credential without a protocol or secret is handed back unchanged and nothing is
            // written.
            if (i_entity.Protocol == null || i_entity.Credential == null)
                return i_entity;
            
            // The lookup delegate finds any existing row by the same composite key as
            // GetCredential.
            return AddOrUpdateEntity(i_entity, () => GetCredential(i_entity.DeviceId, i_entity.Protocol, i_entity.Privilege));
        }

        public void DeleteDeviceCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            var entity = GetCredential(i_deviceId, i_protocol, i_privilege);
            if (entity != null)
            {
                db.SYS_DeviceCredentials.Remove(entity);
                db.SaveChanges();
            }
        }

        /* Default credential */
        public IQueryable<DeviceDefaultCredentialsEntity> GetDefaultCredentials()
        {
            // Agents are eager-loaded so callers can read which agents each default credential
            // applies to.
            return db.SYS_DeviceDefaultCredentials.Include(c => c.Agents);
        }

        public DeviceDefaultCredentialsEntity GetDefaultCredential(Guid credentialId)
        {
            return db.SYS_DeviceDefaultCredentials.Include(c => c.Agents).SingleOrDefault(c => c.CredentialId == credentialId);
        }

        public DeviceDefaultCredentialsEntity SetDefaultCredential(DeviceDefaultCredentialsEntity credential)
        {
            return AddOrUpdateEntity(credential, () => GetDefaultCredential(credential.CredentialId));
        }

        public ICollection<DeviceDefaultCredentialsEntity> GetDefaultCredentials(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege, Guid agentId)
        {
            // A default credential matches if it is marked AnyAgent or linked to the given agent,
            // and it must also have the requested protocol and privilege. ToArray runs the query
            // at once.
            return db.SYS_DeviceDefaultCredentials
                .Include(c => c.Agents)
                .Where(c => c.AnyAgent || c.Agents.Any(a => a.AgentId == agentId))
                .Where(c => c.Protocol == i_protocol && c.Privilege == i_privilege).ToArray();
        }

        public void DeleteDefaultCredential(Guid i_credentialId)
        {
            // An unknown id is a no-op.
            var entity = db.SYS_DeviceDefaultCredentials.Find(i_credentialId);
            if (entity != null)
            {
                db.SYS_DeviceDefaultCredentials.Remove(entity);
                db.SaveChanges();
            }
        }


        /* Resource */
        public DeviceResourceEntity GetResource(Guid i_id)
        {
            return db.SYS_DeviceResources.FirstOrDefault(res => res.ResourceId == i_id);
        }

        public void DeleteResource(DeviceResourceEntity i_entity)
        {
            // EF6 Remove expects an entity tracked by this context, for example one returned by
            // GetResource.
            db.SYS_DeviceResources.Remove(i_entity);
            db.SaveChanges();
        }

        public IQueryable<DeviceResourceEntity> GetResources(Guid i_id, string i_type = null)
        {
            // A null type means resources of every type for the device.
            if (i_type != null)
            {
                return db.SYS_DeviceResources.Where(res => res.DeviceId == i_id && res.ResType == i_type);
            }
            else
            {
                return db.SYS_DeviceResources.Where(res => res.DeviceId == i_id);
            }
        }

        public IQueryable<DeviceResourceEntity> GetResources(string i_type, ICollection<Filter> filters)
        {
            var expression = Filter.CreateAndExpression<DeviceResourceEntity>(filters);
            // The type restriction and the combined filter predicate are both applied in the
            // database query.
            return db.SYS_DeviceResources.Where(r => r.ResType == i_type).Where(expression);
        }

        public void RemoveResources(Guid i_id, string i_type = null)
        {
            // With i_type null, every resource of the device is removed.
            var items = GetResources(i_id, i_type);
            db.SYS_DeviceResources.RemoveRange(items);
            db.SaveChanges();
        }

        public void SetResources(string i_type, IEnumerable<DeviceResourceEntity> i_resources)
        {
            // Resources whose ResType differs from i_type are dropped without notice, and existing
            // rows are not removed first, so this only appends.
            db.SYS_DeviceResources.AddRange(i_resources.Where(res => res.ResType == i_type));
            db.SaveChanges();
        }


        /* Agent */
        public IQueryable<AgentEntity> GetAgents()
        {
            return db.SYS_Agents;
        }

        public AgentEntity GetAgent(Guid i_id) 
        {
            try
            {
                return db.SYS_Agents.Find(i_id);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public AgentEntity AddAgent(AgentEntity i_entity)
        {
            var agent = GetAgent(i_entity.AgentId);
            // A duplicate id is logged and signalled with null, while an address overlap further
            // on throws; callers must handle both outcomes.
            if (agent != null)
            {
                s_logger.Warn("try to add agent with existing agent id: {0}({1})", i_entity.Name, i_entity.AgentId);
                return null;
            }
            lock (AgentsLocker)
            {
                // The overlap check and the insert share the lock, so two concurrent adds in this
                // process cannot both pass the check with clashing addresses. The exception
                // message is the id of the conflicting agent.
                agent = GetOverlappedAgent(i_entity, GetAgents());
                if (agent != null)
                {
                    throw new InvalidOperationException(agent.AgentId.ToString());
                }
                // A new agent always starts with State 0, whatever the caller set.
                i_entity.State = 0;
                i_entity.LastModified = DateTime.UtcNow;
                db.Entry(i_entity).State = EntityState.Added;
                db.SaveChanges();
            }
            return GetAgent(i_entity.AgentId);
        }

        public AgentEntity UpdateAgent(AgentEntity i_entity)
        {
            lock (AgentsLocker)
            {
                // GetOverlappedAgent skips the agent's own id, so an update is not compared with
                // its stored version.
                var agent = GetOverlappedAgent(i_entity, GetAgents());
                if (agent != null)
                {
                    throw new InvalidOperationException(agent.AgentId.ToString());
                }
                i_entity.LastModified = DateTime.UtcNow;
                db.Entry(i_entity).State = EntityState.Modified;
                db.SaveChanges();
            }
            return GetAgent(i_entity.AgentId);
        }

        public AgentEntity UpdateAgentStatus(Guid i_id, int i_status)
        {
            var entity = GetAgent(i_id);
            if (entity != null)
            {
                entity.Status = i_status;
                return UpdateEntity(entity, false);
            }
            return null;
        }

        public void DeleteAgent(Guid i_id)
        {
            lock (AgentsLocker)
            {
                var entity = GetAgent(i_id);
                if (entity != null)
                {
                    db.SYS_Agents.Remove(entity);
                    db.SaveChanges();
                }
            }
        }

        private static AgentEntity GetOverlappedAgent(AgentEntity i_agent, IEnumerable<AgentEntity> entities)
        {
            // Item1 holds single addresses as long values and Item2 holds address ranges, as their
            // use with IsIn and IsOverlap shows.
            var ips = ModelConverter.ConvertAgentIpV4Addresses(i_agent.IPv4Addresses);
            foreach (var entity in entities.Where(e=>e.AgentId != i_agent.AgentId))
            {
                var ips2 = ModelConverter.ConvertAgentIpV4Addresses(entity.IPv4Addresses);
                // Another agent conflicts if one of its single addresses equals one of ours or
                // lies in one of our ranges, or if one of its ranges overlaps ours or contains one
                // of our addresses. The first conflicting agent found is returned.
                if(ips2.Item1.Any(a1 => ips.Item2.Any(r => IsIn(a1, r)) || ips.Item1.Any(a2 => (a1 == a2)))
                    || ips2.Item2.Any(r1 => ips.Item2.Any(r2 => IsOverlap(r1,r2)) || ips.Item1.Any(a => IsIn(a, r1))))
                {
                    return entity;
                }
            }
            return null;
        }

        private static bool IsOverlap(AddressRange r1, AddressRange r2)
        {
            // Both bounds are inclusive, so ranges that only touch still overlap: [10,20] and
            // [20,30] give !(10 > 30 || 20 < 20), which is true.
            return !(r1.FromAddr > r2.ToAddr || r1.ToAddr < r2.FromAddr);
        }

        private static bool IsIn(long p, AddressRange r)
        {
            // Both bounds are inclusive: p = 20 is in [10,20] because neither 10 > 20 nor 20 < 20.
            return !(r.FromAddr > p || r.ToAddr < p);
        }

    }
}
