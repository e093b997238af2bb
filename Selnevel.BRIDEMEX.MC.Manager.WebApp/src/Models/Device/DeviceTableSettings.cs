/*
 * Builds the device table definition: a data source that loads the devices in the current user's
 * regions with their alerts filled in, and an ordered column list with filters and export
 * formatters. The single-language constructor registers the plain device source and the columns.
 * The group constructor runs it first, then patches the stored column preference for the location
 * column and, for a non-empty group id, registers a source that returns that group's members. Both
 * sources add the user's region filter to the query and return an empty list when that filter
 * comes out empty. The status, severity and training columns export by turning the enum name into
 * a text key with UncapitalizeFirstLetter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Device;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    /// <summary>
    /// Rows are DeviceBaseWithAgentName objects, while queries and filters are written against
    /// DeviceBaseEntityWithAgentName properties, so each Column pairs a row getter with the
    /// matching entity getter.
    /// </summary>
    public class DeviceTableSettings : TableSettings<DeviceBaseWithAgentName, DeviceBaseEntityWithAgentName>
    {
        /// <summary>
        /// Key under which the user's column preference JSON is read and written in the group
        /// constructor.
        /// </summary>
        public override string PreferenceName => "DeviceWithAlertDescription";

        /// <summary>
        /// Returns summary about printers table header and filter.
        /// </summary>
        public DeviceTableSettings(string Language, Guid groupId) : this(Language)
        {
            // The account provider is opened only for the preference patch and is disposed before
            // any data source is registered here.
            using (var accountProvider = new AccountProvider())
            {
                // Username comes from the base class, and the user id it gives is used for both
                // reading and writing the preference.
                var userId = accountProvider.GetUser(Username).UserId;
                var preference = accountProvider.GetUserPreference(userId, PreferenceName);
                // A blank or missing preference means nothing is stored yet, so there is nothing
                // to patch.
                if (!string.IsNullOrWhiteSpace(preference))
                {
                    ColumnSettings[] cols = JsonConvert.DeserializeObject<ColumnSettings[]>(preference);
                    // FirstOrDefault yields null when the stored columns have no location entry,
                    // and the preference is then left untouched.
                    var colLocation = cols.FirstOrDefault(c => c.Key == "location");
                    // Only a location entry without an Id is patched and written back, so the
                    // write happens once and later loads skip it; the Id matches the "location" id
                    // given to the Location column in the other constructor.
                    if (colLocation != null && colLocation.Id == null)
                    {
                        colLocation.Id = "location";
                        accountProvider.SetUserPreference(userId, PreferenceName, cols);
                    }
                }
            }

            // With an empty group id, the plain device source registered by the chained
            // constructor stays in place.
            if (!Guid.Empty.Equals(groupId))
            {
                // This source runs SetAlerts like the source it replaces, so rows come back with
                // their Alerts array filled in.
                DataFrom<NodeProvider>((query, provider) =>
                {
                    // The user's region info is merged into the query before any device is loaded.
                    UserRegionDto userRegion = provider.GetUserRegionInfo(Username);
                    query = RegionUtils.SetRegionFilter(query, userRegion);
                    // An empty region filter means the user can reach no region, so no provider
                    // query runs at all.
                    if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilterInQuery(query)))
                    {
                        return new List<DeviceBaseWithAgentName>(); // return empty list since user has no accessible regions
                    }
                    else if (!Guid.Empty.Equals(groupId))
                    {
                        // Select is deferred, so SetAlerts runs for each row as the result is
                        // enumerated, not when this lambda returns.
                        return provider.GetGroupMembersWithAgentName(groupId, query).Select(d => SetAlerts(d, Language));
                    }
                    else
                    {
                        return provider.GetDevicesWithAgentName(query).Select(d => SetAlerts(d, Language));
                    }
                });
            }
        }

        /// <summary>
        /// Get input device with all data property set such as alert etc.
        /// </summary>
        /// <param name="device">input device</param>
        /// <param name="lang">language</param>
        /// <returns>device having all properties set</returns>
        protected static DeviceBaseWithAgentName SetAlerts(DeviceBaseWithAgentName device, string lang)
        {
            // Turns the device's alert codes, read for its device type, into alert entries in
            // lang. The device is changed in place and the same instance is returned, which lets
            // it sit inside a Select.
            device.Alerts = AlertCodeFilterFactory.AlertCodesToAlerts(device.DeviceType, device.AlertCodes, lang);
            return device;
        }


        /// <summary>
        /// Registers the default source for all devices in the user's regions, then builds and
        /// registers the full column set.
        /// </summary>
        public DeviceTableSettings(string Language) : base(Language, "base")
        {
            // Same region rule as the group source: the filter is applied first, and an empty
            // filter returns no rows without querying devices.
            DataFrom<NodeProvider>((query, provider) =>
            {
                var userRegion = provider.GetUserRegionInfo(Username);
                query = RegionUtils.SetRegionFilter(query, userRegion);
                if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilterInQuery(query)))
                {
                    return new List<DeviceBaseWithAgentName>(); // return empty list since user has no accessible regions
                }
                return provider.GetDevicesWithAgentName(query).Select(d => SetAlerts(d, Language));
            });
            // Each Column takes a row getter, a title, two flags, null, a column id (null for
            // several) and query settings naming the entity property and its filter kind. The
            // export formatters below build text keys from enum names. For example,
            // DevStatus.Noresponse gives "Noresponse", then "noresponse", then
            // device.status.status.noresponse, the same key its filter option uses.
            // TrainingLevel.FieldService likewise becomes device.status.train.fieldService.
            List<ColumnSettings> cols = new List<ColumnSettings>
            {
                Column<string> (DeviceBase => DeviceBase.DeviceName, X("device.deviceName"), true, true,null,"deviceName", Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.DeviceName,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.ProductName , X("device.productName"),false,true,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.ProductName,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.Manufacturer , X("device.manufacturer"),false,true,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Manufacturer,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.DeviceType , X("device.type"),false,false,null,"deviceType",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.DeviceType,true,Filter(FilterSettings.FilterType.Selection,GetDeviceTypes(Language)))),
                Column<string> (DeviceBase => DeviceBase.SerialNumber , X("device.serialNumber"),false,true,null,"serialNumber",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.SerialNumber,true,Filter(FilterSettings.FilterType.None))),
                Column<IPAddress> (DeviceBase => DeviceBase.IPv4Address , X("device.ipv4Address"),true,true,null,"ipv4Address",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.IPv4Address,true,Filter(FilterSettings.FilterType.None))),
                Column<IPAddress> (DeviceBase => DeviceBase.SubnetMask , X("device.subnetMask"),false,false,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.SubnetMask,true)),
                Column<IPAddress> (DeviceBase => DeviceBase.GatewayAddress , X("device.gatewayAddress"),false,false,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.GatewayAddress,true)),
                Column<IPAddress> (DeviceBase => DeviceBase.IPv6Address , X("device.ipv6Address"),true,false,null,"ipv6Address",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.IPv6Address,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.Hostname , X("device.hostname"),false,false,null,"hostname",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Hostname,true,Filter(FilterSettings.FilterType.None))),
                Column<PhysicalAddress> (DeviceBase => DeviceBase.PhysicalAddress , X("device.macAddress"),false,false,null,"macAddress",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.PhysicalAddress,true,Filter(FilterSettings.FilterType.MacAddress))),
                Column<TimeZoneInfo> (DeviceBase => DeviceBase.Timezone , X("device.timezone"),false,false,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Timezone,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.Location , X("device.location"),true,true,null,"location",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Location,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.Organization , X("device.organization"),false,false,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Organization,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.Hint , X("device.hint"),false,false,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Hint,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.Note , X("device.note"),false,false,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Note,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.Link , X("device.link"),true,false,null,"link",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Link,true,Filter(FilterSettings.FilterType.None))),
                Column<DevStatus> (DeviceBase => DeviceBase.Status, X("printer.status.status", "printer"),true,true,null,"printerStatus",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Status,true,Filter(FilterSettings.FilterType.Selection,new []{
                    Param(X("device.status.status.down"), DevStatus.Down),
                    Param(X("device.status.status.up"), DevStatus.Up),
                    Param(X("device.status.status.sleep"), DevStatus.Sleep),
                    Param(X("device.status.status.unknown"), DevStatus.Unknown),
                    Param(X("device.status.status.noresponse"), DevStatus.Noresponse),
                    Param(X("device.status.status.conflict"), DevStatus.Conflict)
                }))
                    ,ExportFormatter: stt => L10N.X("base", $"device.status.status.{UncapitalizeFirstLetter(stt.ToString())}", Language)),
                Column<DeviceStatusDTO.SeverityLevel> (DeviceBase => DeviceBase.Severity , X("device.status.severity"),true,true,null,"severity",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Severity,true,Filter(FilterSettings.FilterType.Selection,new []
                {
                    Param(X("device.status.severity.critical"),DeviceStatusDTO.SeverityLevel.Critical),
                    Param(X("device.status.severity.info"),DeviceStatusDTO.SeverityLevel.Normal),
                    Param(X("device.status.severity.warning"),DeviceStatusDTO.SeverityLevel.Warning),
                    Param(X("device.status.severity.none"),DeviceStatusDTO.SeverityLevel.None)
                })),
                    ExportFormatter: svr => L10N.X("base", $"device.status.severity.{UncapitalizeFirstLetter(svr.ToString())}", Language)),
                Column <DeviceStatusDTO.TrainingLevel> (DeviceBase => DeviceBase.Training , X("device.status.training"),true,true,null,"training",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.Training,true,Filter(FilterSettings.FilterType.Selection,new []
                {
                    Param(X("device.status.train.fieldService"),DeviceStatusDTO.TrainingLevel.FieldService),
                    Param(X("device.status.train.management"),DeviceStatusDTO.TrainingLevel.Management),
                    Param(X("device.status.train.none"),DeviceStatusDTO.TrainingLevel.None),
                    Param(X("device.status.train.trained"),DeviceStatusDTO.TrainingLevel.Trained),
                    Param(X("device.status.train.unknown"),DeviceStatusDTO.TrainingLevel.Unknown),
                    Param(X("device.status.train.untrained"),DeviceStatusDTO.TrainingLevel.Untrained),
                })),
                    ExportFormatter: trn => L10N.X("base", $"device.status.train.{UncapitalizeFirstLetter(trn.ToString())}",Language)),
                Column<string[]> (DeviceBase => DeviceBase.Alerts, X("device.status.alerts"),false,true,null,"alerts",ExportFormatter: alerts => string.Join(", ", alerts))
            };

            // newCols refers to the same list as cols, so the additions below extend cols as well.
            var newCols = cols;

            // One extra column is added per alert filter, placed after the Alerts column and
            // before the trailing date and id columns.
            var alertFilters = AlertCodeFilterFactory.GetAllFilters();
            foreach (IAlertCodeFilter alertFilter in alertFilters)
            {
                // The column key gets a "__" prefix, while the query Key is the bare filter key.
                // These columns cannot be sorted but can be filtered, using the filter's own type
                // and its parameters for the current language.
                newCols.Add(Column("__" + alertFilter.GetKey(), alertFilter.GetTitle(Language), false, false, null, null, new QuerySettings
                {
                    Key = alertFilter.GetKey(),
                    Sortable = false,
                    Filterable = true,
                    FilterSettings =
                    new FilterSettings(alertFilter.GetFilterType(), alertFilter.GetFilterParams(Language))
                }));
            }

            // Trailing columns; the DeviceId column is given no query settings, unlike the columns
            // before it.
            newCols.AddRange(new []
            {
                Column<DateTime> (DeviceBase => DeviceBase.ReceivedDate , X("device.status.receivedDate"),false,true,null,"receivedDate",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.ReceivedDate,true,Filter(FilterSettings.FilterType.Date))),
                Column<DateTime> (DeviceBase => DeviceBase.CreationDate , X("device.creationDate"),false,false,null,"createDate",Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.CreationDate,true,Filter(FilterSettings.FilterType.Date))),
                Column<string> (DeviceBase => DeviceBase.AgentName , X("device.agentName"),false,false,null,null,Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.AgentName,true,Filter(FilterSettings.FilterType.None))),
                Column<string> (DeviceBase => DeviceBase.RegionName , X("device.regionName"), false, false, null, null, Query(DeviceBaseEntityWithAgentName => DeviceBaseEntityWithAgentName.RegionName, true, Filter(FilterSettings.FilterType.None))),
                Column<Guid> (DeviceBase => DeviceBase.DeviceId , X("device.deviceId"),false,false,null,"deviceId")
                                    });
            // The array keeps the order built above: fixed columns, alert-filter columns, then
            // these trailing ones.
            Table(newCols.ToArray());
        }

        /// <summary>
        /// Return array of all available device types
        /// </summary>
        /// <param name="lang">Language</param>
        /// <returns>Array off all filter params containing available device types in selected language</returns>
        private FilterParam[] GetDeviceTypes(string lang)
        {
            // Opens its own NodeProvider, disposed after the array is built; it is called while
            // the column list is built, so device types are loaded during construction.
            using (var provider = new NodeProvider())
            {
                // The pair's Value is passed where the other Params take their X(...) text and the
                // Key where they take the enum value. ToArray runs the query before the provider
                // is disposed.
                return provider.GetDeviceTypes(lang).Select(t => Param(t.Value, t.Key)).ToArray();
            }
        }

        /// <summary>
        /// Modified supplied string so that first character is in lowercase
        /// </summary>
        /// <param name="str">change this string</param>
        /// <returns>string with first character in lower case</returns>
        private static string UncapitalizeFirstLetter(string str)
        {
            // Null or empty strings and ones already starting lowercase come back unchanged;
            // "Critical" becomes "critical".
            if (string.IsNullOrEmpty(str) || Char.IsLower(str[0])) return str;
            var builder = new System.Text.StringBuilder(str);
            // Only the first character changes, and Char.ToLower uses the current culture.
            builder[0] = Char.ToLower(str[0]);
            return builder.ToString();
        }
    }
}
