/*
 * Answers configuration lookups for the ability-acquire task. Only the name "deviceplatform",
 * matched in any letter case, is handled: it reads the device's first DcmAbility resource and
 * turns its platform text into a DevicePlatform value. Any failed lookup or parse gives UNKNOWN,
 * and any other name gives null.
 */
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.AbilityAcquire
{
    public class DcmAbilityAcquireTaskConfiger : TaskConfiger
    {
        /// <summary>
        /// 获取Task的配置内容。
        /// </summary>
        /// <param name="instanceId">任务实例ID</param>
        /// <param name="name">任务配置名称</param>
        /// <param name="args">参数：ability acquire任务所在的设备id</param>
        /// <returns>任务配置内容</returns>
        public override string GetConfig(Guid instanceId, string name, params string[] args)
        {
            if (name.ToLowerInvariant() == "deviceplatform")
            {
                // 设备机种平台
                Guid deviceId;
                // args[0] must be a GUID string, so missing, empty or malformed arguments skip the
                // lookup and fall through to UNKNOWN.
                if (args != null && args.Length > 0 && Guid.TryParse(args[0], out deviceId))
                {
                    using (var nodePvd = new NodeProvider())
                    {
                        var ability = nodePvd.GetResources<DcmAbility>(deviceId).FirstOrDefault();
                        DevicePlatform platform;
                        // The two-argument Enum.TryParse is case-sensitive, so platform text that
                        // differs in case from a member name also ends as UNKNOWN.
                        if (ability != null && Enum.TryParse(ability.DevicePlatform, out platform))
                        {
                            return platform.ToString();
                        }
                    }
                }

                return DevicePlatform.UNKNOWN.ToString();
            }
            else
            {
                return null;
            }
        }
    }
}
