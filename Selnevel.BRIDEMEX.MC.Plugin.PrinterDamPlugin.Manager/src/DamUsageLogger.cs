/*
 * Records a usage entry named DamData. It holds JSON counts of the applications and licenses read
 * from a PrinterDam provider, e.g. {"applications":3,"licenses":5}.
 */
using Selnevel.BRIDEMEX.MC.Manager.Usage;
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    public class DamUsageLogger : UsageLogger
    {
        public override void Log()
        {
            DamData();
        }

        private void DamData()
        {
            int appCount, licCount;

            // Both counts are taken inside the using block, before the provider is disposed.
            using (var provider = new PrinterDamProvider())
            {
                appCount = provider.GetApplications().Count();
                licCount = provider.GetLicenses().Count();
            }

            var data = new Dictionary<string, int>
            {
                { "applications", appCount },
                { "licenses", licCount }
            };

            Write("DamData", JsonConvert.SerializeObject(data));
        }
    }
}
