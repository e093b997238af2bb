using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Account.Model;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Provides methods to work with node devices.
    /// </summary>
    public partial class NodeProvider : ProviderDisposable
    {
        /// <summary>
        /// Gets summary of device statuses of specified frequency based on specified time.
        /// </summary>
        /// <param name="i_query"></param>
        /// <param name="deviceType"></param>
        /// <param name="frequency"></param>
        /// <param name="startTime"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<StatusSummaryPerDeviceAndFrequency> GetStatusSummariesByDeviceAndFrequency(ref Query i_query,
            string deviceType, Frequency frequency, DateTime startTime, Guid? groupId = null)
        {
            // Only the date part of startTime is used, so every device is summed over the same
            // list of period boundaries.
            var dates = MakeDateListByFrequencey(frequency, startTime.Date).ToArray();
            // A null groupId becomes Guid.Empty. ToList runs the paged query once; the per-device
            // summaries then run lazily while the caller enumerates.
            return GetDeviceEntities(deviceType, groupId ?? Guid.Empty)
                .ExecuteQuery(i_query)
                .ToList()
                .Select(d => new StatusSummaryPerDeviceAndFrequency()
                {
                    Device = ModelConverter.EntityToDeviceBase(d),
                    PerFrequency = GetStatusesOfDeviceByFrequency(dates, d.DeviceId)
                })
                .AsEnumerable();
        }

        private static IEnumerable<StatusSummaryPerFrequency> GetStatusesOfDeviceByFrequency(DateTime[] dates, Guid deviceId)
        {
            // A separate provider, and so a separate context, is made for each device. Its result
            // is returned from inside using, so it must already be materialized before the
            // provider is disposed.
            using (var p = new NodeProvider())
                return p.db.GetStatusesOfDeviceByFrequency(dates, deviceId);
        }
        /// <summary>
        /// Gets summary of device power states of specified frequency based on specified time.
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="deviceId"></param>
        /// <param name="startDate"></param>
        /// <returns></returns>
        public IEnumerable<PowerSummaryPerFrequency> GetPowerSummariesByTimeSeries(Frequency frequency, Guid deviceId,
            DateTime startDate)
        {
            // Unlike the device variant, startDate is passed as given, keeping any time of day.
            var dates = MakeDateListByFrequencey(frequency, startDate).ToArray();
            return db.GetPowersOfDeviceByFrequency(dates, deviceId);
        }
        /// <summary>
        /// Gets summary of device power states of specified frequency based on specified time.
        /// </summary>
        /// <param name="i_query"></param>
        /// <param name="deviceType"></param>
        /// <param name="frequency"></param>
        /// <param name="startTime"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<PowerSummaryPerDeviceAndFrequency> GetPowerSummariesByDeviceAndFrequency(ref Query i_query,
            string deviceType, Frequency frequency, DateTime startTime, Guid? groupId = null)
        {
            var dates = MakeDateListByFrequencey(frequency, startTime.Date).ToArray();
            return GetDeviceEntities(deviceType, groupId ?? Guid.Empty)
                .ExecuteQuery(i_query)
                .ToList()
                .Select(d => new PowerSummaryPerDeviceAndFrequency()
                {
                    Device = ModelConverter.EntityToDeviceBase(d),
                    PerFrequency = GetPowersOfDeviceByFrequency(dates, d.DeviceId)
                })
                .AsEnumerable();
        }

        private static IEnumerable<PowerSummaryPerFrequency> GetPowersOfDeviceByFrequency(DateTime[] dates, Guid deviceId)
        {
            using (var p = new NodeProvider())
                return p.db.GetPowersOfDeviceByFrequency(dates, deviceId);
        }

        /// <summary>
        ///  Gets statuses of devices between the given date range that matches the specified condition.
        /// </summary>
        /// <param name="i_query"></param>
        /// <param name="deviceType"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<StatusSummariesPerDeviceAndFrequency> GetStatusSummaryByDeviceAndFrequency(Query i_query, string deviceType,
            DateTime startDate, DateTime endDate, Guid? groupId = null)
        {
            var ev = GetDeviceEntities(deviceType, groupId ?? Guid.Empty)
                .ExecuteQuery(i_query)
                .ToList();
            // TotalMinutesInPeriod is the whole span, whether or not any daily rows exist, and the
            // cast cuts off partial minutes. For example, a span of one week gives 10080. If
            // endDate is before startDate, the value is negative.
            var totalMinutes = (int) (endDate - startDate).TotalMinutes;
            // This runs lazily: each device is summed when the caller enumerates the result, using
            // the DailyStatuses loaded at that time.
            return ev.Select(d => MakeStatusSummariesPerDevAndFreq(d, startDate, endDate, totalMinutes));
        }

        private StatusSummariesPerDeviceAndFrequency MakeStatusSummariesPerDevAndFreq(DeviceBaseEntity entity, DateTime startDate,
            DateTime endDate, int totalMinutes)
        {
            // Only daily rows with startDate <= Date < endDate are counted, so the end date itself
            // is left out. Null minute columns count as zero, and a device with no rows in the
            // range gets zeros for every level.
            var minutes = entity.DailyStatuses.Where(d => startDate <= d.Date && d.Date < endDate).
                Aggregate(new[] {0, 0, 0}, (sums, s) =>
                {
                    var criticalMin = s.LevelCriticalMinutes.GetValueOrDefault();
                    var errorMin = s.LevelErrorMinutes.GetValueOrDefault();
                    sums[0] += criticalMin;
                    // Each level sums its own minutes plus every more severe level, so the error
                    // total includes critical minutes. For example, critical 5, error 10 and
                    // warning 20 give the totals 5, 15 and 35.
                    sums[1] += criticalMin + errorMin;
                    sums[2] += criticalMin + errorMin + s.LevelWarningMinutes.GetValueOrDefault();
                    return sums;
                });

            return new StatusSummariesPerDeviceAndFrequency()
            {
                Device = ModelConverter.EntityToDeviceBase(entity),
                TotalMinutesInPeriod = totalMinutes,
                LevelCriticalMinutes = minutes[0],
                LevelErrorMinutes = minutes[1],
                LevelWarningMinutes = minutes[2]
            };
        }

        /// <summary>
        ///  Gets Power statuses of devices between the given date range that matches the specified condition.
        /// </summary>
        /// <param name="i_query"></param>
        /// <param name="deviceType"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<PowerSummariesPerDeviceAndFrequency> GetPowerSummaryByDeviceAndFrequency(Query i_query, string deviceType,
            DateTime startDate, DateTime endDate, Guid? groupId = null)
        {
            var ev = GetDeviceEntities(deviceType, groupId ?? Guid.Empty)
                .ExecuteQuery(i_query)
                .ToList();
            // The total is the whole span in minutes, truncated to an int. A one-day span gives
            // 1440.
            var totalMinutes = (int) (endDate - startDate).TotalMinutes;
            return ev.Select(d => MakePowerSummariesPerDevAndFreq(d, startDate, endDate, totalMinutes));
        }

        private PowerSummariesPerDeviceAndFrequency MakePowerSummariesPerDevAndFreq(DeviceBaseEntity entity, DateTime startDate,
            DateTime endDate, int totalMinutes)
        {
            // This uses the same half-open range [startDate, endDate) and null-as-zero rule as the
            // status summary.
            var minutes = entity.DailyStatuses.Where(d => startDate <= d.Date && d.Date < endDate).
                Aggregate(new[] {0, 0, 0}, (sums, s) =>
                {
                    var criticalMin = s.StatusNoresponseMinutes.GetValueOrDefault();
                    sums[0] += criticalMin;
                    // The off total includes the no-response minutes. For example, no-response 3
                    // and down 7 give PowerNoResponseMinutes 3 and PowerOffMinutes 10.
                    sums[1] += criticalMin + s.StatusDownMinutes.GetValueOrDefault();
                    return sums;
                });

            return new PowerSummariesPerDeviceAndFrequency()
            {
                Device = ModelConverter.EntityToDeviceBase(entity),
                TotalMinutesInPeriod = totalMinutes,
                PowerNoResponseMinutes = minutes[0],
                PowerOffMinutes = minutes[1]
            };
        }

        /// <summary>
        /// Deletes the device daily status summary.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="until">The until.</param>
        public void DeleteDeviceDailyStatusSummaryBeforeSpecificTime(Guid deviceId, DateTime until)
        {
            db.DeleteDeviceDailyStatusSummariesBeforeSpecificTime(deviceId, until);
        }

        /// <summary>
        /// Gets the period from the specified date and frequency.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="freq">The frequency.</param>
        /// <returns>The tuple with first item is start date, second item is end date.</returns>
        public static Tuple<DateTime, DateTime> GetPeriod(DateTime date, Frequency freq)
        {
            // The end date is the upper date of the frequency period that holds the given day,
            // with the time of day removed first. The start date is one period before the end.
            var endDate = TimeFrequency.CreateBy(freq, new DateTime(date.Year, date.Month, date.Day))
                .UpperDate();
            return Tuple.Create(StartDate(endDate, freq), endDate);
        }

        private static DateTime StartDate(DateTime endDate, Frequency frequency)
        {
            switch (frequency)
            {
                case Frequency.Daily:
                    return endDate.AddDays(-1);
                case Frequency.Weekly:
                    return endDate.AddDays(-7);
                case Frequency.Monthly:
                    return endDate.AddMonths(-1);
                default:
                    // Any frequency other than Daily, Weekly or Monthly is treated as yearly.
                    return endDate.AddYears(-1);
            }
        }

        #region Region Management
        /// <summary>
        /// Returns the set of node regions
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public IEnumerable<Region> GetRegions(Query query = null)
        {
            return db.GetRegions()
                     .ExecuteQuery(query)
                     .AsEnumerable()
                     .Select(entity => ModelConverter.EntityToRegion(entity));
        }

        /// <summary>
        /// Returns the region model object for the specified region id
        /// </summary>
        /// <param name="regionId"></param>
        /// <returns></returns>
        public Region GetRegion(Guid regionId)
        {
            return ModelConverter.EntityToRegion(db.GetRegion(regionId));
        }

        /// <summary>
        /// Returns the set of Regions assigned to an account.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public IEnumerable<Region> GetUserRegions(Guid userId)
        {
            return db.GetRegionsByUserId(userId)
                     .AsEnumerable()
                     .Select(r => ModelConverter.EntityToRegion(r));
        }

        public IEnumerable<Region> GetUserRegions(string userName)
        {
            using (var provider = new Selnevel.BRIDEMEX.MC.Account.AccountProvider())
            {
                var user = provider.GetUser(userName);
                // This returns null, not an empty list, when the user name is unknown.
                return user != null ? GetUserRegions(user.UserId) : null;
            }
        }

        public UserRegionDto GetUserRegionInfo(string userName)
        {
            using (var provider = new Selnevel.BRIDEMEX.MC.Account.AccountProvider())
            {
                var user = provider.GetUser(userName);
                // An unknown user name is treated as a user without AnyRegion.
                if (!IsRegionEnable())
                {//Region not in use
                    // When no regions exist, IsRegionEnable is still reported as true for a user
                    // without AnyRegion, with an empty region list. Only AnyRegion users get
                    // IsRegionEnable false and a null RegionInfo.
                    return !(user?.AnyRegion ?? false) ? 
                        new UserRegionDto(){IsRegionEnable = true, RegionInfo = new RegionInfo()
                        {
                            IsAnyRegion = false, Regions = Array.Empty<Region>()
                        }} :
                        new UserRegionDto() { IsRegionEnable = false, RegionInfo = null};
                }

                var userRegionDto = new UserRegionDto(){IsRegionEnable = true};
                var userRegionInfo = new RegionInfo();
                var isAnyRegion = provider.IsAnyRegion(userName);
                // This is compared to true because IsAnyRegion may be nullable. A null result
                // takes the per-user branch.
                if (isAnyRegion == true)
                {
                    userRegionInfo.IsAnyRegion = true;
                    userRegionInfo.Regions = GetRegions()?.ToList();
                }
                else
                {
                    userRegionInfo.IsAnyRegion = false;
                    userRegionInfo.Regions = GetUserRegions(userName)?.ToList();
                }

                userRegionDto.RegionInfo = userRegionInfo;
                return userRegionDto;
            }
        }

        /// <summary>
        /// Add a new node region with the specified name and address information.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ipv4Addresses"></param>
        /// <param name="ipv4AddressRanges"></param>
        /// <param name="fqdns"></param>
        /// <returns></returns>
        public Region AddRegion(string name, ICollection<long> ipv4Addresses, ICollection<AddressRange> ipv4AddressRanges, ICollection<string> fqdns)
        {
            var region = new Region(name, ipv4Addresses, ipv4AddressRanges, fqdns);
            return AddRegion(region);
        }

        /// <summary>
        /// Add a new node region with the specified region object data
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        public Region AddRegion(Region region)
        {
            var entity = ModelConverter.RegionToEntity(region, db);

            var added = ModelConverter.EntityToRegion(db.AddRegion(entity));
            // The change event is raised only when the database returned a region.
            if (added != null)
            {
                OnRegionChangeInvoker.OnRegionAdd(added.RegionId);
            }

            return added;
        }

        /// <summary>
        /// Delete the node region with the specified region id
        /// </summary>
        /// <param name="regionId"></param>
        /// <returns>The deleted region object</returns>
        public Region DeleteRegion(Guid regionId)
        {
            // The delete event is raised even when no region was found, and the return value is
            // then null.
            var deleted = ModelConverter.EntityToRegion(db.DeleteRegion(regionId));
            OnRegionChangeInvoker.OnRegionDelete(regionId);
            return deleted;
        }

        /// <summary>
        /// Update the specified node region to the specified region object data
        /// </summary>
        /// <param name="region"></param>
        /// <returns>The updated region object</returns>
        public Region UpdateRegion(Region region)
        {
            var entity = ModelConverter.RegionToEntity(region, db);

            var updated = ModelConverter.EntityToRegion(db.UpdateRegion(entity));
            if (updated != null)
            {
                OnRegionChangeInvoker.OnRegionUpdate(updated.RegionId);
            }

            return updated;
        }

        /// <summary>
        /// Set the node regions assigned to the specified account id
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="regionIds"></param>
        public void SetUserRegions(Guid userId, IList<Guid> regionIds)
        {
            db.SetUserRegions(userId, regionIds);
        }

        /// <summary>
        /// Returns a list of network devices that are assigned the specified region id
        /// </summary>
        /// <param name="i_regionId"></param>
        /// <returns></returns>
        public IEnumerable<DeviceBase> GetDevicesAssignedToRegion(Guid i_regionId)
        {
            var entity = db.GetRegion(i_regionId);
            // An unknown region gives an empty list rather than null. Only managed devices
            // are listed.
            if (entity == null) return Enumerable.Empty<DeviceBase>();
            return db.GetDevices()
                     .Where(d => d.RegionId == entity.RegionId && d.State == (int) DeviceBase.DeviceState.Managed)
                     .AsEnumerable()
                     .Select(e => ModelConverter.EntityToDeviceBase(e));
        }

        /// <summary>
        /// Return's the device region model object based on the key attributes of the specified device model object
        /// </summary>
        /// <param name="i_deviceId">The device identifier.</param>
        /// <returns></returns>
        public Region GetRegionForDevice(Guid i_deviceId)
        {
            var deviceBase = db.GetDevice(i_deviceId);

            if (deviceBase == null) return null;
            return GetRegion(deviceBase.RegionId);
        }

        /// <summary>
        /// Returns the region id that the specified agent device object has been assigned to.
        /// </summary>
        /// <param name="i_dev"></param>
        /// <returns></returns>
        public Guid GetRegionIdForDevice(DeviceBase i_dev)
        {
            // The host name is passed both as the name to resolve and as the name to match. A
            // device with no region, or none found, gives Guid.Empty.
            return GetRegionForDevice(NetUtils.IPv4AddressToLong(i_dev.IPv4Address)
                                    , i_dev.Hostname
                                    , i_dev.Hostname
                                    )?.RegionId ?? Guid.Empty;

        }

        /// <summary>
        /// Returns the region id that the specified agent device sort criteria has been assigned to.
        /// </summary>
        /// <param name="v4addr"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public Guid GetRegionIdForDevice(string v4addr, string name)
        {
            // Zero means "no address". This covers a null value, text that does not parse, and
            // IPv6 input, which then fall back to DNS resolution of the name.
            long addr = 0;
            if (v4addr != null 
                && IPAddress.TryParse(v4addr, out var ipAddr)
                && ipAddr.AddressFamily == AddressFamily.InterNetwork)
            {
                addr = NetUtils.IPv4AddressToLong(ipAddr);
            }

            var region = GetRegionForDevice(addr, name, name);
            return region?.RegionId ?? Guid.Empty;

        }

        /// <summary>
        /// Return a flag for indicating whether region is enabled or not.
        /// </summary>
        /// <returns></returns>
        public bool IsRegionEnable()
        {
            // Regions count as enabled as soon as at least one region exists.
            return db.GetRegions().Count() != 0;
        }

        private RegionEntity GetRegionForDevice(long i_addr, string i_hostname, string i_fqdn)
        {
            RegionEntity targetEntity = null;
            var nodeRegions = db.GetRegions().ToList();
            var useFqdn = !string.IsNullOrEmpty(i_fqdn);

            try
            {
                // A name is resolved only when no numeric address was given. The catches below
                // cover resolution failures only, and a failure falls through to the name match.
                var addr = GetAddress(i_hostname, i_addr);
                if (addr != 0)
                {
                    // The first region wins, in the order GetRegions returns them. A region
                    // matches when the address equals one of its single IPv4 values, or lies in
                    // one of its ranges with both ends included.
                    targetEntity = nodeRegions.FirstOrDefault(a =>
                    {
                        var ipArray = ModelConverter.ConvertAgentIpV4Addresses(a.IPv4Addresses);
                        return ipArray.Item1.Any(i => i == addr)
                               || ipArray.Item2.Any(r => r.FromAddr <= addr && addr <= r.ToAddr);
                    });
                }
            }
            catch (ArgumentException) { }
            catch (SocketException) { }

            // Matching by domain name is tried only when no region matched by IPv4, so an address
            // match always takes precedence. EndsWith is an ordinal, case-sensitive suffix test,
            // so an entry like "corp.local" also matches "xcorp.local".
            if (targetEntity == null && useFqdn)
            {
                targetEntity = nodeRegions.FirstOrDefault(a => ModelConverter.ConvertAgentFqdns(a.FQDNs)
                                                                             .Any(n => i_fqdn.EndsWith(n)));
            }

            return targetEntity;
        }

        internal void AssignDeviceToRegion()
        {
            db.AssignDeviceToRegion();
        }

        private static long GetAddress(string i_hostname, long addr)
        {
            // DNS is queried only when no address is known. Only the first IPv4 result is used,
            // and a host with only IPv6 addresses leaves the result at 0.
            if (addr == 0 && !string.IsNullOrEmpty(i_hostname))
            {
                var v4addrs = Dns.GetHostAddresses(i_hostname);
                if (v4addrs.Any(x => x.AddressFamily == AddressFamily.InterNetwork))
                {
                    addr = NetUtils.IPv4AddressToLong(
                        v4addrs.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork));
                }
            }
            return addr;
        }

        /// <summary>
        /// Sets the regions available for devices in a Device Group.
        /// </summary>
        /// <param name="groupId">The group id</param>
        /// <param name="regionIds">Region ids.</param>
        public void UpdateDeviceGroupRegions(Guid groupId, IEnumerable<Guid> regionIds)
        {
            // A null or empty set of ids removes all regions from the group instead of setting an
            // empty list.
            if (regionIds != null && regionIds.Any())
            {
                db.SetDeviceGroupRegions(groupId, regionIds);
            }
            else
            {
                db.RemoveDeviceGroupRegions(groupId);
            }
        }

        /// <summary>
        /// Gets the regions available for devices in a Device Group.
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>Regions of the group</returns>
        public IEnumerable<Region> GetDeviceGroupRegions(Guid groupId)
        {
            // The ids are copied to a list first. The regions themselves are then fetched into a
            // list before the provider is disposed.
            var regionIds = GetDeviceGroupRegionIds(groupId)?.ToList();
            using (var provider = new NodeProvider())
            {
                return regionIds?.Select(id => provider.GetRegion(id)).ToList();
            }
        }

        public IEnumerable<Guid> GetDeviceGroupRegionIds(Guid groupId)
        {
            var groupRegion = db.GetRegionsByGroupId(groupId);
            // This returns null when the database gives no group-region set, and callers pass that
            // null on.
            if (groupRegion == null) return null;
            var regionIds = groupRegion.Select(sr => sr.RegionId);
            return regionIds?.ToList();
        }

        /// <summary>
        /// Sets the device alerts
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="alerts"></param>
        public void SetDeviceAlerts(Guid deviceId, ICollection<int> alerts)
        {
            db.SetDeviceAlerts(deviceId, alerts);
        }

        /// <summary>
        /// Gets device's alerts states
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public ICollection<int> GetDeviceAlerts(Guid deviceId)
        {
            return db.GetDeviceAlerts(deviceId).ToList();
        }

        /// <summary>
        /// Get devices with one of the given alerts
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="alerts"></param>
        public ICollection<Guid> GetDevicesWithAlerts(string deviceType, ICollection<int> alerts)
        {
            return db.GetDevicesWithAlerts(deviceType, alerts).ToList();
        }
        #endregion
    }
}
