/*
 * Builds the counter table shared by the meter-capture views. The constructor turns its string
 * arguments (a JSON int array and two boolean flags) into protected state, then calls
 * BuildDataSource and BuildSettings, which derived classes override to choose columns. Rows come
 * from the node provider's life counts for the device type. Each row is wrapped as a
 * PrinterCounter carrying the selected counter ids that are not service-mode ids.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    public class CounterBaseTableSettings : TableSettings<PrinterCounter>
    {
        protected bool ExcludeIpAddr { get; set; }
        protected bool ExcludeMacAddr { get; set; }
        protected int[] Counters { get; private set; }
        protected string DeviceType { get; private set; }

        public CounterBaseTableSettings(string language, string deviceType, string countersjson, string excludeIpAddr, string excludeMacAddr) :
            base(language, "base")
        {
            DeviceType = deviceType;
            // A blank string gives an empty list, so CountersOrDefaults falls back to the
            // configured defaults; "[30,10]" gives {30, 10} in that order.
            Counters = string.IsNullOrWhiteSpace(countersjson) ? Array.Empty<int>() : Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(countersjson);
            // A null or unparsable flag string leaves the flag false, so the address columns stay
            // in the table.
            if (bool.TryParse(excludeIpAddr, out var exIp))
            {
                ExcludeIpAddr = exIp;
            }

            if (bool.TryParse(excludeMacAddr, out var exMac))
            {
                ExcludeMacAddr = exMac;
            }

            // Runs last because both builds, including overrides, read Counters, DeviceType and
            // the flags set above.
            BuildDataSource();
            BuildSettings();
        }

        protected virtual void BuildDataSource()
        {
            // Except also drops duplicates: counters {30, 10, 30, 20} with only 20 a service-mode
            // id give [10, 30]. MeterCaptureTableSettings.BuildSettings repeats this
            // Except-then-OrderBy to title its extra columns by position, so the two must stay in
            // step.
            var extras = CountersOrDefaults().Except(CounterDto.ServiceModeCouterIds).OrderBy(c => c).ToArray();
            DataFrom<NodeProvider>((query, provider) =>
            {
                return provider.GetDeviceLifeCounts(DeviceType, Guid.Empty, query)
                    .Select(c => new PrinterCounter(c, extras));
            });
        }

        protected virtual void BuildSettings()
        {
        }

        /// <summary>
        /// The counter list, or the config's defaults when none was given: an explicit list
        /// replaces the defaults entirely; the two are never merged.
        /// </summary>
        protected IEnumerable<int> CountersOrDefaults()
        {
            // GetDefaultCounters reads its config file on each call, and both builds call this.
            return Counters.Any() ? Counters : MeterCaptureTableSettings.GetDefaultCounters();
        }
    }
}
