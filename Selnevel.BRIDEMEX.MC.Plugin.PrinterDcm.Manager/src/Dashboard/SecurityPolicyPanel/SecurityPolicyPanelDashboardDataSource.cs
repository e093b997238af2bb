/*
 * Builds the JSON payload for a dashboard panel of devices with a security policy status, keeping
 * rows whose Status is one of four failure-type values and whose SpLog.LoggedUntil is at or after
 * the settings' Utc, limited to the calling user's regions. GetData builds a full query and a
 * one-row query. Inside an open PrinterDcmProvider it then uses NodeProvider to validate the group
 * id and build a separate region query. Both log queries run with that region query as an extra
 * argument, and the one-row result sets Days from its LastUpdate.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dashboard.SecurityPolicyPanel
{
    public class SecurityPolicyPanelDashboardDataSource : DashboardDataSource
    {
        public SecurityPolicyPanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        /// <summary>
        /// Always returns serialized SecurityPolicyPanelData; each of the three early exits yields
        /// EmptyData, with no logs and Days of -1.
        /// </summary>
        public override string GetData(DataSourceRequest request)
        {
            SecurityPolicyPanelSettings settings = JsonConvert.DeserializeObject<SecurityPolicyPanelSettings>(request.Settings);
            Guid deviceGroupId = settings.DeviceGroupId;

            // No paging, so every match is returned; settings.Utc is passed through unparsed as
            // the filter value.
            Query logsQuery = new Query(
                Filters: new List<Filter>
                {
                    StatusFilter,
                    new Filter
                    {
                        Name = $"SpLog.LoggedUntil",
                        Operation = Filter.Op.GreaterThanOrEqual,
                        Values = new string[]{ settings.Utc }
                    }

                },
                Sort: new Sort("SpLog.LoggedUntil", false),
                Skip: null,
                Take: null);

            //find utc of latest oldest Logg Until
            Query lastLogsQuery
                = new Query(
                        Filters: new Filter[] { StatusFilter },
                        Sort: new Sort("SpLog.LoggedUntil", false),
                        Skip: 0,
                        Take: 1);

            using (PrinterDcmProvider printerDcm = new PrinterDcmProvider())
            {
                // The region restriction is kept as its own query and passed alongside the log
                // queries, not merged into their filters.
                Query regionQuery;
                using (NodeProvider np = new NodeProvider())
                {
                    NodeProvider.TypeOfId nodeType = np.GetTypeOf(deviceGroupId);
                    if (!DeviceHelper.IsValidId(nodeType))
                    {
                        return EmptyData;
                    }
                    UserRegionDto regions = np.GetUserRegionInfo(Username);
                    Filter regionFilterDto = RegionUtils.GetRegionFilter(regions);
                    if (RegionUtils.IsFilterEmpty(regionFilterDto))
                    {
                        return EmptyData;
                    }
                    // A null region filter yields a null regionQuery, which is what
                    // MergeRegionFilter and the provider calls then receive.
                    regionQuery = regionFilterDto == null ? null :
                            new Query(new List<Filter>() { regionFilterDto }, null, null, null);

                    if (nodeType == NodeProvider.TypeOfId.Region)
                    {
                        if (!RegionUtils.RegionInUserRegions(deviceGroupId, regions, np))
                        {
                            return EmptyData;
                        }
                        // The selected region is merged into the region query and Guid.Empty
                        // replaces the group id, so the region is applied through the filter
                        // alone.
                        regionQuery = RegionUtils.MergeRegionFilter(regionQuery, new List<Guid>() { deviceGroupId });
                        deviceGroupId = Guid.Empty;
                    }

                }

                SecurityPolicyPanelData data = new SecurityPolicyPanelData
                {
                    Logs = printerDcm.GetDeviceWithSecuritPolicyLogs(deviceGroupId, logsQuery, regionQuery),
                    //Days since old last log
                    Days = -1
                };

                // Uses the same regionQuery and deviceGroupId as the full list, so both calls
                // cover the same devices.
                IEnumerable<DeviceWithSecurityPolicyStatus> oldestLogs = printerDcm.GetDeviceWithSecuritPolicyLogs(deviceGroupId, lastLogsQuery, regionQuery);
                if (oldestLogs.Count() == 1)
                {
                    // Days is taken from the row's LastUpdate, not the LoggedUntil field the query
                    // sorts on; a LastUpdate 3 days 5 hours ago gives 3, and no row leaves -1.
                    data.Days = (DateTime.UtcNow - oldestLogs.ElementAt(0).LastUpdate).Days;
                }

                return JsonConvert.SerializeObject(data);
            }
        }

        /// <summary>
        /// Static and shared by both queries of every request; statuses are matched by their enum
        /// member names.
        /// </summary>
        private static Filter StatusFilter = new Filter()
        {
            Name = $"Status",
            Operation = Filter.Op.In,
            Values = new string[]
            {
                DeviceWithSecurityPolicyStatus.DeviceSecurityPolicyStatus.Enum.NoTransmissionRecord.ToString(),
                DeviceWithSecurityPolicyStatus.DeviceSecurityPolicyStatus.Enum.TransmissionError.ToString(),
                DeviceWithSecurityPolicyStatus.DeviceSecurityPolicyStatus.Enum.ConnectionFailed.ToString(),
                DeviceWithSecurityPolicyStatus.DeviceSecurityPolicyStatus.Enum.NotSupport.ToString()
            }
        };

        /// <summary>
        /// Serialized once when the class is initialized and reused for every empty response.
        /// </summary>
        private static string EmptyData { get; } = JsonConvert.SerializeObject(new SecurityPolicyPanelData
        {
            Logs = new DeviceWithSecurityPolicyStatus[] { },
            Days = -1
        });
    }
}
