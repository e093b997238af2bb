/*
 * Configures a firmware update log table. The constructor defines nine columns, each with a
 * localized header and a query binding, plus a localized formatter for status. BuildDataSource
 * registers a lambda that fetches the logs through the CDS provider, limited by the user's region
 * filter, and then removes optional columns. The two shorter BuildDataSource overloads pass nulls
 * on to the three-argument one. Column removal looks up the ids set in the constructor, so
 * ColumnSettings must already hold the table's columns when BuildDataSource runs.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models.Base
{
    using CdsService.Model;
    using CdsService.Provider;
    using Commons.DbUtils;
    using Commons.G10NUtils;
    using DTO.MA;
    using ManagerCore.Region;
    using Node;
    using Node.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Net;
    using TableUtils;
    using WebApp.Models.Device;

    /// <summary>
    /// Table settings for firmware updatelog.
    /// </summary>
    public class FirmUpdateLogTableSettingsBase : TableSettings<FirmUpdateLog, FirmUpdateLogEntity>
    {
        /// <summary>
        /// Builds the data source.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        protected void BuildDataSource(Guid groupId)
        {
            // A null userRegion makes the lambda look up the region for this.Username, and null
            // options means the MAC column is removed.
            this.BuildDataSource(groupId, null, null);
        }

        /// <summary>
        /// Builds the data source.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="userRegion">The region dto of this user.</param>
        protected void BuildDataSource(Guid groupId, UserRegionDto userRegion)
        {
            this.BuildDataSource(groupId, userRegion, null);
        }

        /// <summary>
        /// Builds the data source.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="userRegion">The region dto of this user</param>
        /// <param name="options">The options [Key- "includeIp", "includeSerial", "includeMac"]</param>
        protected void BuildDataSource(Guid groupId, UserRegionDto userRegion, IDictionary<string, bool> options)
        {
            // The lambda receives the query and a CdsServiceProvider, and its return value is the
            // row set. It captures groupId and may reassign it.
            DataFrom<CdsServiceProvider>((query, provider) =>
            {
                using (var p = new NodeProvider())
                {
                    var idType = p.GetTypeOf(groupId);
                    // An id whose type DeviceHelper rejects yields an empty result rather than an
                    // error.
                    if (!DeviceHelper.IsValidId(idType))
                    {
                        return System.Array.Empty<FirmUpdateLog>();
                    }

                    // An explicit userRegion skips the per-user lookup through the NodeProvider.
                    UserRegionDto region = userRegion ?? p.GetUserRegionInfo(this.Username);
                    Filter regionFilter = RegionUtils.GetRegionFilter(region);
                    // An empty region filter returns no rows instead of running the log query.
                    if (RegionUtils.IsFilterEmpty(regionFilter))
                    {
                        return new List<FirmUpdateLog>();
                    }

                    // A device id must fall inside the user's regions. It is then merged into the
                    // region filter, and groupId is cleared to Guid.Empty, so the query is
                    // narrowed by that device rather than by a group.
                    if (idType == NodeProvider.TypeOfId.Device)
                    {
                        if (!RegionUtils.RegionInUserRegions(groupId, region, p))
                        {
                            return System.Array.Empty<FirmUpdateLog>();
                        }

                        regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new[] { groupId });
                        groupId = Guid.Empty;
                    }

                    // Casting to object makes the null test a reference comparison that ignores
                    // any == overload on Filter. A null filter is passed as null rather than as a
                    // one-element array.
                    return provider.GetFirmUpdateLogs(p, groupId, query, (object)regionFilter == null ? null : new[] { regionFilter });
                }
            }, "");
            // The IP and serial columns are kept unless their option is present and set to false.
            if (options != null && options.TryGetValue("includeIp", out bool valIp) && !valIp)
            {
                var col = ColumnSettings.Find(c => c.Id == "ipv4Address");
                ColumnSettings.Remove(col);
            }

            if (options != null && options.TryGetValue("includeSerial", out bool valSerial) && !valSerial)
            {
                var col = ColumnSettings.Find(c => c.Id == "serialNumber");
                ColumnSettings.Remove(col);
            }

            // The MAC column is opt-in: it is removed when options is null, when the key is
            // missing, or when its value is false. For example, {"includeIp": false} removes
            // ipv4Address and macAddress but keeps serialNumber.
            if (options == null || !options.TryGetValue("includeMac", out bool valMac) || !valMac)
            {
                var col = ColumnSettings.Find(c => c.Id == "macAddress");
                ColumnSettings.Remove(col);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmUpdateLogTableSettingsBase"/> class.
        /// </summary>
        /// <param name="language">The language.</param>
        public FirmUpdateLogTableSettingsBase(string language)
            : base(language, "dfu")
        {
            // The id strings given here are the ones BuildDataSource searches for when removing
            // columns. macAddress is the only column given no Query binding. The status formatter
            // builds the key "firmwareupdatelog.logtable.status." plus the lowercased enum name
            // and looks it up in "dfu" for the constructor's language.
            this.Table(new[]
            {
                this.Column<string>(log => log.DeviceName, this.X("firmwareupdatelog.logtable.devicename", null), true, true, null, "deviceName", this.Query("DeviceName", true, null), null, true),
                this.Column<string>(log => log.SerialNumber, this.X("firmwareupdatelog.logtable.serialnumber", null), false, true, null, "serialNumber", this.Query("SerialNumber", true, null), null, true),
                this.Column<string>(log => log.ProductName, this.X("firmwareupdatelog.logtable.productname", null), false, true, null, "productName", this.Query("ProductName", true, null), null, true),
                this.Column<IPAddress>(log => log.IPv4Address, this.X("firmwareupdatelog.logtable.ipv4address", null), false, true, null, "ipv4Address", this.Query("IPv4Address", true, null), null, true),
                this.Column<string>(log => log.MacAddress, this.X("firmwareupdatelog.logtable.macaddress", null), false, true, null, "macAddress", null, null, true),
                this.Column<string>(log => log.FirmVersionCur, this.X("firmwareupdatelog.logtable.firmVersionCur", null), false, true, null, "firmVersionCur", this.Query("FirmVersionCur", true, null), null, true),
                this.Column<string>(log => log.FirmVersionUpd, this.X("firmwareupdatelog.logtable.firmVersionUpd", null), false, true, null, "firmVersionUpd", this.Query("FirmVersionUpd", true, null), null, true),
                this.Column<DateTime>(log => log.DeliveryTime, this.X("firmwareupdatelog.logtable.deliveryTime", null), false, true, null, "deliveryTime", this.Query("DeliveryTime", true, null), null, true),
                this.Column<DeliveryStatus>(
                    log => log.Status,
                    this.X("firmwareupdatelog.logtable.status", null),
                    false,
                    true,
                    null,
                    "status",
                    this.Query("Status", true, null),
                    (stt) => L10N.X("dfu", "firmwareupdatelog.logtable.status." + stt.ToString().ToLowerInvariant(), language),
                    true),
            });
        }
    }
}
