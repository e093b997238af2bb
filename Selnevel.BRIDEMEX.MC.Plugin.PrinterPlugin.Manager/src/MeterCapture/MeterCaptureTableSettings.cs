/*
 * Builds the meter-capture table: fixed device columns, optional IP and MAC columns, location,
 * then one column per selected counter. GetDefaultCounters supplies the counter ids from an
 * app_data config file when the caller gives none. Service-mode counters read the row's
 * ServiceModeCounts by their position in CounterDto.ServiceModeCouterIds. Other counters read
 * ExtraCounters by their rank in ascending order, matching the order the base data source gives
 * each PrinterCounter. DownloadOption is a plain title/data pair for JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    public class DownloadOption
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
    }

    public class MeterCaptureTableSettings : CounterBaseTableSettings
    {
        public static IEnumerable<int> GetDefaultCounters()
        {
            const string UserConfigFile = "mc.json";
            const string DefaultConfigFile = "mc.default.json";

            CounterConfig config = null;
            // Resolved against the process's current directory, not the assembly location.
            var path = Path.Combine(Directory.GetCurrentDirectory(), "app_data");
            // mc.json, if present, fully replaces mc.default.json; a present but empty mc.json
            // yields no defaults instead of falling back.
            if (File.Exists(Path.Combine(path, UserConfigFile)))
            {
                config = JsonHelper.FromFilesSingle<CounterConfig>(path, UserConfigFile).FirstOrDefault();
            }
            else
            {
                config = JsonHelper.FromFilesSingle<CounterConfig>(path, DefaultConfigFile).FirstOrDefault();
            }

            if (config == null || config.Counters.Count() == 0)
            {
                return Array.Empty<int>();
            }
            else
            {
                // Keeps the entries that parse as integers and sorts them; ["109", "abc", "5"]
                // gives [5, 109].
                return config.Counters.Aggregate(new List<int>(), (l, c) =>
                {
                    if (int.TryParse(c, out var counter))
                    {
                        l.Add(counter);
                    }

                    return l;
                }).OrderBy(c => c);
            }
        }

        public MeterCaptureTableSettings(string Language, string deviceType, string countersjson, string excludeIpAddr, string excludeMacAddr) :
            base(Language, deviceType, countersjson, excludeIpAddr, excludeMacAddr)
        {
        }

        protected override void BuildSettings()
        {
            // The four text columns get string filters; the address and location columns get none.
            var columnSettings = new List<ColumnSettings>
            {
                Column<string>(x => x.DeviceName, X("device.deviceName"), Query: Query(null, Filter: new FilterSettings(FilterSettings.FilterType.String))),
                Column<string>(x => x.SerialNumber, X("device.serialNumber"), Query: Query(null, Filter: new FilterSettings(FilterSettings.FilterType.String))),
                Column<string>(x => x.ProductName, X("device.productName"), Query: Query(null, Filter: new FilterSettings(FilterSettings.FilterType.String))),
                Column<string>(x => x.Manufacturer, X("device.manufacturer"), Query: Query(null, Filter: new FilterSettings(FilterSettings.FilterType.String))),
            };

            if (!ExcludeIpAddr)
            {
                columnSettings.AddRange(new []
                {
                    Column<System.Net.IPAddress>(x => x.IPv4Address, X("device.ipv4Address")),
                    Column<System.Net.IPAddress>(x => x.IPv6Address, X("device.ipv6Address")),
                });
            }

            if (!ExcludeMacAddr)
            {
                columnSettings.Add(Column<System.Net.NetworkInformation.PhysicalAddress>(x => x.PhysicalAddress, X("device.macAddress")));
            }

            columnSettings.Add(Column<string>(x => x.Location, X("device.location")));

            var counters = CountersOrDefaults();
            var extra = new List<ColumnSettings>();
            // Intersect keeps the order of counters and drops duplicates, so service-mode columns
            // appear in list order while the extra columns below are sorted.
            foreach (var counter in counters.Intersect(CounterDto.ServiceModeCouterIds))
            {
                int index = Array.FindIndex(CounterDto.ServiceModeCouterIds, x => x == counter);
                if (index != -1)
                {
                    // Reads ServiceModeCounts at the id's position in ServiceModeCouterIds, so the
                    // third id there reads element 2.
                    extra.Add(Column<long?>(model => model.ServiceModeCounts.ElementAt(index), GetTitle(counter, Language)));
                }
            }

            int[] extrasCounter = counters.Except(CounterDto.ServiceModeCouterIds).OrderBy(c => c).ToArray();
            for (int i = 0, len = extrasCounter.Count(); i < len; i++)
            {
                // The copy is needed because every closure shares the for-loop's i; without it,
                // each column would read ElementAt(len) once the loop ends.
                int index = i;
                // Extra counters have no localized title, so the header is the numeric id.
                extra.Add(Column<long?>(model => model.ExtraCounters.ElementAt(index), extrasCounter.ElementAt(index).ToString()));
            }

            // Counter columns always follow the device columns.
            Table(columnSettings.Concat(extra).ToArray());
        }

        private string GetTitle(int counter, string Language)
        {
            var title = L10N.X("printer-mc", "service-mode." + counter.ToString(), Language);
            // A lookup that returns its own key is treated as untranslated, so "service-mode.42"
            // falls back to the title "42".
            return title == "service-mode." + counter.ToString() ? counter.ToString() : title;
        }
    }
}
