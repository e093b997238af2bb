/*
 * Decides which tests of one notification rule fire for a printer diff. The optional "groups" list
 * limits the rule to devices in those groups, checked through a NodeProvider opened per call; when
 * the list is null or empty, every device qualifies. Test returns the "tests" entries whose Test
 * accepts the diff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterStatusNotifyCondition
    {
        [JsonProperty("groups")]
        public Guid[] Groups { get; set; }
        [JsonProperty("tests")]
        public ICollection<ObjectTester> Tests { get; set; }

        public IList<ObjectTester> Test(Guid deviceId, PrinterStatusDiff diff)
        {
            var matchTestCases = new List<ObjectTester>();
            if (!IfDefinedGroupsIsDeviceInGroups(deviceId)||(Tests==null))
            {
                return matchTestCases;
            }
            return Tests.Where(e => e.Test(diff)).ToList();
        }

        private bool IfDefinedGroupsIsDeviceInGroups(Guid deviceId)
        {
            if(!(Groups?.Any()??false)) return true;
            using (var nodeProvider = new NodeProvider())
            {
                return nodeProvider.IsDeviceInGroups(deviceId, Groups);
            }
        }
    }
}
