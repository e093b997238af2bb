/*
 * Shared base for the worst-ten printer panels. It parses settings of type T and restricts the
 * query to the user's regions and to the selected group or region. It then builds a ten-row query
 * sorted by the "sum" selector. Subclasses supply that selector through GetSelector and produce
 * the JSON through the abstract GetData overload, which receives the query, the period, the group
 * id and the open provider. The parsed settings stay in Settings for the subclass to read during
 * that call.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase
{
    public abstract class PrintWorst10PanelDashboardDataSourceBase<T,U> : DashboardDataSource where T : PrintWorst10PanelSettingsBase<U>
    {
        /// <summary>
        /// Overwritten at the start of each public GetData call, before GetSelector and the
        /// abstract GetData run.
        /// </summary>
        protected T Settings;

        protected const string KeySort = "sum";

        protected abstract System.Linq.Expressions.LambdaExpression GetSelector(DateTime begin, DateTime end);

        /// <summary>
        /// The provider is disposed right after this returns, so its results must be fully read
        /// inside the override.
        /// </summary>
        protected abstract string GetData(Query q, DateTime begin, DateTime end, Guid groupId, NodeProvider provider);

        protected PrintWorst10PanelDashboardDataSourceBase(string lang, string userName) : base(lang, userName)
        {

        }

        public override string GetData(DataSourceRequest request)
        {
            Settings = JsonConvert.DeserializeObject<T>(request.Settings);
            var now = Settings.LocalTime;

            // Truncated to midnight of the local date before GetPeriod computes the range.
            now = new DateTime(now.Date.Year, now.Date.Month, now.Date.Day, 0, 0, 0);
            using (var provider = new NodeProvider())
            {
                var userRegion = provider.GetUserRegionInfo(Username);
                var queryCondition = userRegion.GenerateQueryByUserRegion();
                if (RegionUtils.IsFilterEmpty(queryCondition.GetRegionFilterInQuery()))
                {
                    return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>());
                }

                var deviceGroupId = Settings.DeviceGroupId;
                var typeOfType = provider.GetTypeOf(deviceGroupId);
                if (!DeviceHelper.IsValidId(typeOfType))
                {
                    return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>());
                }

                if (typeOfType == NodeProvider.TypeOfId.Region)
                {
                    if (!RegionUtils.RegionInUserRegions(deviceGroupId, userRegion, provider))
                    {
                        return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>());
                    }

                    // Cleared as a group id once the access check passes; the region goes into the
                    // region filter instead.
                    deviceGroupId = Guid.Empty; //in custom site... do not need pass device group id
                    queryCondition = queryCondition.MergeRegionFilter(
                        new[] { Settings.DeviceGroupId }); //use site id as region
                }

                var beginDate = NodeProvider.GetPeriod(now, Settings.Frequency);
                // Ten rows from offset 0, ordered by the subclass selector registered under
                // KeySort.
                var query = new Query(queryCondition?.Filters, new Sort(KeySort, false), 0, 10)
                {
                    Selectors = new Dictionary<string, System.Linq.Expressions.LambdaExpression>
                    {
                        {KeySort, GetSelector(beginDate.Item1, beginDate.Item2)}
                    }
                };
                return GetData(query, beginDate.Item1, beginDate.Item2, deviceGroupId, provider);
            }
        }

        /// <summary>
        ///     Get counter information
        /// </summary>
        protected static double GetCounter(int? count, int total)
        {
            // A missing count is reported as 0 percent.
            if (!count.HasValue)
            {
                return 0;
            }
            // Gives the percentage of total, rounded to two places with Math.Round's default
            // to-even midpoint rule; for example, count 1 and total 3 give 33.33. A total of 0
            // gives infinity, or NaN when count is also 0, because the division is done in double.
            return Math.Round((count.Value * 100.0 / total), 2);
        }
    }
}
