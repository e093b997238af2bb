/*
 * Answers configuration lookups for the distribution task. The name "dcmallcommands", matched
 * case-insensitively, returns the full DCM command list as JSON; any other name yields null.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DcmDataDistribute
{
    public class DcmDataDistributeTaskConfiger :TaskConfiger
    {
        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            if (name.ToLowerInvariant() == "dcmallcommands")
            {
                return JsonConvert.SerializeObject(DcmXmlDataAnalyzerBase.DCMAllCommandList);
            }
            return null;
        }
    }
}
