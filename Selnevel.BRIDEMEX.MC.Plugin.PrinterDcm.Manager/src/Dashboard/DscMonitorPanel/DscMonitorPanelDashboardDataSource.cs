/*
 * Builds the JSON payload for a dashboard panel of DSC monitor logs whose Status is one of four
 * failure-type values and whose LastModified is at or after the settings' Utc, limited to the
 * calling user's regions. GetData prepares two queries, one returning every match and one
 * returning a single row. It then uses NodeProvider to check the selected group id and add the
 * user's region filter to both queries. A selected region is merged into that filter and the group
 * id cleared, after which PrinterDcmProvider runs both queries and the single row sets Days.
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

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dashboard.DscMonitorPanel
{
    public class DscMonitorPanelDashboardDataSource : DashboardDataSource
    {
        public DscMonitorPanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        /// <summary>
        /// Always returns serialized DscMonitorPanelData; the three early exits return EmptyData,
        /// so the client gets the same shape with no logs and Days of -1.
        /// </summary>
        public override string GetData(DataSourceRequest request)
        {
            DscMonitorPanelSettings settings = JsonConvert.DeserializeObject<DscMonitorPanelSettings>(request.Settings);
            Guid deviceGroupId = settings.DeviceGroupId;

            // Skip and Take are null, so every matching log is returned; settings.Utc is passed
            // through unparsed as the filter value.
            Query logsQuery = new Query(
                Filters: new List<Filter>
                {
                    StatusFilter,
                    new Filter
                    {
                        Name = $"LastModified",
                        Operation = Filter.Op.GreaterThanOrEqual,
                        Values = new string[]{ settings.Utc }
                    }

                },
                Sort: new Sort($"LastModified", false),
                Skip: null,
                Take: null);

            //find utc of latest oldest Log Dsc
            Query lastLogsQuery
                = new Query(
                        Filters: new List<Filter>() { StatusFilter },
                        Sort: new Sort("LastModified", false),
                        Skip: 0,
                        Take: 1);

            // This block runs before the data provider is opened because it may return early and
            // it rewrites both queries and the deviceGroupId that the later calls use.
            using (NodeProvider np = new NodeProvider())
            {
                NodeProvider.TypeOfId nodeType = np.GetTypeOf(deviceGroupId);
                if (!DeviceHelper.IsValidId(nodeType))
                {
                    return EmptyData;
                }

                UserRegionDto regions = np.GetUserRegionInfo(Username);

                // An empty region filter for the user ends the request with EmptyData before any
                // log query runs.
                if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilter(regions)))
                {
                    return EmptyData;
                }

                // Both queries get the same Device.RegionId restriction, so Days is measured over
                // the same devices that the log list covers.
                logsQuery = RegionUtils.SetRegionFilter(logsQuery, regions, "Device.RegionId");
                lastLogsQuery = RegionUtils.SetRegionFilter(lastLogsQuery, regions, "Device.RegionId");

                if (nodeType == NodeProvider.TypeOfId.Region)
                {
                    //group id is in user regions ?
                    if (!RegionUtils.RegionInUserRegions(deviceGroupId, regions, np))
                    {
                        return EmptyData;
                    }

                    //region query is valid for user => add group to regionquery and set group id to empty
                    logsQuery = RegionUtils.MergeRegionFilter(logsQuery, new List<Guid>() { deviceGroupId }, "Device.RegionId");
                    lastLogsQuery = RegionUtils.MergeRegionFilter(lastLogsQuery, new List<Guid>() { deviceGroupId }, "Device.RegionId");
                    // The region now lives in the query filter, so Guid.Empty is passed to the
                    // provider in place of the group id; a non-region group id is passed
                    // unchanged.
                    deviceGroupId = Guid.Empty;
                }
            }

            using (PrinterDcmProvider printerDcm = new PrinterDcmProvider())
            {

                DscMonitorPanelData data = new DscMonitorPanelData
                {
                    Logs = printerDcm.GetDscMonitorLogsWithDevice(deviceGroupId, logsQuery),
                    //Days since old last log
                    Days = -1
                };

                IEnumerable<DscMonitorLogDigestWithDevice> oldestLogs = printerDcm.GetDscMonitorLogsWithDevice(deviceGroupId, lastLogsQuery);
                // When the one-row query finds nothing, Days stays -1. TimeSpan.Days truncates, so
                // a log last modified 2 days 20 hours ago gives 2.
                if (oldestLogs.Count() == 1)
                {
                    data.Days = (DateTime.UtcNow - oldestLogs.ElementAt(0).LastModified).Days;
                }

                return JsonConvert.SerializeObject(data);
            }
        }

        /// <summary>
        /// Static and shared by both queries of every request; the four enum members are compared
        /// as their ToString names.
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
        private static string EmptyData { get; } = JsonConvert.SerializeObject(new DscMonitorPanelData
        {
            Logs = new DscMonitorLogDigestWithDevice[] { },
            Days = -1
        });
    }
}
