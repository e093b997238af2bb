/*
 * Builds the JSON for a dashboard panel that shows print counter totals per region. GetData reads
 * the panel settings, turns them into a time range, collects the regions the user may see plus an
 * entry for counters with no region, fetches counter summaries for them and passes these to the
 * shared helper. The helper shapes them as color versus black-and-white or one side versus two
 * sides. If no region or summary remains, or the counter type matches neither case,
 * CreateEmptyData returns a placeholder with one series that carries only the localized counter
 * names.
 */
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintCountByRegionPanel
{
    // Data source to render the Print Count By Region Panel
    public class PrintCountByRegionPanelDashboardDataSource : DashboardDataSource
    {
        /// <summary>
        /// The base keeps the language and user name, which GetData reads back as Language and
        /// Username.
        /// </summary>
        public PrintCountByRegionPanelDashboardDataSource(string lang, string userName)
            : base(lang, userName)
        {
        }

        public override string GetData(DataSourceRequest request)
        {
            var settings =
                JsonConvert.DeserializeObject<PrintCountByRegionPanelSettings>(request.Settings);

            var range = PrintDashboardHelper.GetRange(settings.LocalTime, settings.Frequency);
            var start = range.Item1;
            var end = range.Item2;

            using (var nodeProvider = new NodeProvider())
            {
                var regions = nodeProvider.GetRegions(null).ToList();
                // The Guid.Empty entry asks for counters tied to no region as well. GetRegionName
                // gives that id the localized no-region label.
                regions.Add(new Node.Model.Region { RegionId = Guid.Empty, Name = null });
                var userRegion = nodeProvider.GetUserRegionInfo(Username);
                // Regions are narrowed only when the region feature is on and the user is not set
                // to any region. The Guid.Empty entry then stays only if the user's region list
                // holds Guid.Empty.
                if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
                {
                    var rids = userRegion.RegionInfo.Regions.Select(r => r.RegionId).ToList();
                    regions = regions.Where(r => rids.Any(id => id == r.RegionId)).ToList();
                }
                // The list can only be empty here after the user filter.
                if (regions.Count == 0)
                {
                    return CreateEmptyData(settings.PrintCounterType, Language);
                }
                // The sort and projection are deferred, so data.Any() and the helper each run them
                // again. The label is the id followed by the name, so two regions with the same
                // name still get different labels.
                var data = nodeProvider.GetCounterSummariesByRegions("Pritner", start, end, regions.Select(r => r.RegionId))
                    .OrderBy(s => GetRegionName(regions, s.ForeignKey)).Select(s => new PrintCountTotalDuplexColorData
                {
                    C00 = s.C00,
                    C03 = s.C03,
                    C09 = s.C09,
                    Name = s.ForeignKey.ToString() + GetRegionName(regions, s.ForeignKey)
                });
                // A counter type that matches neither branch falls through to the empty result
                // below.
                if (data.Any())
                {
                    if (settings.PrintCounterType == PrintCounterType.ColorVsWhiteBlack)
                    {
                        return
                            JsonConvert.SerializeObject(
                                PrintDashboardHelper.MakeColorData(data, Language));
                    }
                    if (settings.PrintCounterType == PrintCounterType.OneSideVsTwoSides)
                    {
                        return
                            JsonConvert.SerializeObject(
                                PrintDashboardHelper.MakeSideData(data, Language));
                    }
                }
            }
            return CreateEmptyData(settings.PrintCounterType, Language);
        }

        private string CreateEmptyData(PrintCounterType type, string lang)
        {
            // The placeholder label uses the same id-plus-name form as the real labels.
            var unknown = Guid.Empty.ToString() + L10N.X("base", "common.text.noValue", lang);
            // Both names stay empty when the type matches neither known value.
            string counter1 = "";
            string counter2 = "";
            if (type == PrintCounterType.ColorVsWhiteBlack)
            {
                counter1 = L10N.X("printer", "print-counter-panel.counter.color", lang);
                counter2 = L10N.X("printer", "print-counter-panel.counter.white.black", lang);
            }
            if (type == PrintCounterType.OneSideVsTwoSides)
            {
                counter1 = L10N.X("printer", "print-counter-panel.counter.one.side", lang);
                counter2 = L10N.X("printer", "print-counter-panel.counter.two.sides", lang);
            }
            // value is never set, so Newtonsoft's default settings write it as null.
            var importErrorData = new[]
            {
                new _EmptyCounters
                {
                    name = unknown,
                    series = new[]
                    {
                        new _EmptyCounter
                        {
                            name = counter1

                        },
                        new _EmptyCounter
                        {
                            name = counter2

                        }
                    }
                }
            };
            return JsonConvert.SerializeObject(importErrorData);
        }
        private string GetRegionName(IEnumerable<Node.Model.Region> regions, Guid id)
        {
            // The empty id is checked first because the added entry for it has a null Name.
            if (id == Guid.Empty)
                return L10N.X("base:device-count-by-region-panel.no-region", Language);
            // An id that is not in the list gets the unknown-region label.
            return regions.FirstOrDefault(r => r.RegionId == id)?.Name ??
                L10N.X("base:device-count-by-region-panel.unknown-region", Language);
        }
        /// <summary>
        /// The public fields are serialized as they stand, so the lowercase names become the JSON
        /// keys name and series.
        /// </summary>
        public class _EmptyCounters
        { 
            public string name;
            public _EmptyCounter[] series;
        }
        public class _EmptyCounter
        {
            public string name;
            public string value;
        }
    }

}
