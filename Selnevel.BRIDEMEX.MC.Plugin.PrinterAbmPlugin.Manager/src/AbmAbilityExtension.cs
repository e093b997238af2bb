/*
 * Creates a subtask instance for a device and marks it failed at once when the device lacks a
 * usable ABM ability. SelectSubtask fills the instance from the device and the content delegate,
 * then looks up the ability by device ID through the callback. Supported devices come back with
 * status and result unset.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager
{
    public static class AbmAbilityExtension
    {
        /// <summary>
        /// Matches records whose IsSupport equals the string form of Num0.
        /// </summary>
        public static Filter GetAbmAbilityFilter(this AbmAbility abmAbility)
        {
            return new Filter()
            {
                Name = "IsSupport",
                Operation = Filter.Op.Equal,
                Values = new[] { abmAbility.Num0.ToString() }
            };
        }

        /// <summary>
        /// 根据DeviceBase和能力获取信息，创建SubtaskInstance。
        /// </summary>
        /// <param name="source">DeviceBase</param>
        /// <param name="instanceId">InstanceId</param>
        /// <param name="callback">获取Abm能力的委托</param>
        /// <param name="getContent">获取Content的委托</param>
        /// <returns>SubtaskInstance</returns>
        public static SubtaskInstance SelectSubtask(this DeviceBase source, Guid instanceId, Func<Guid, AbmAbility> callback, Func<string> getContent)
        {
            // getContent runs before the ability lookup, so it is called even for devices that end
            // up failed.
            var instance = new SubtaskInstance()
            {
                AgentId = source.AgentId,
                InstanceId = instanceId,
                DeviceId = source.DeviceId,
                Contents = getContent()
            };

            var ability = callback.Invoke(instance.DeviceId);
            var result = true;
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so "99" passes
            // even when no member has that value.
            if ((ability == null) ||
                (Enum.TryParse(ability.DevicePlatform, out DevicePlatform platform).Equals(false)))
            {
                result = false;
            }

            if (result.Equals(false))
            {
                // The failure result is a serialized SubtaskResultDTO holding one NotSupport
                // error, and the end time is stamped in UTC.
                var r = new SubtaskResultDTO();
                r.AddCommonError(SubtaskErrorStatus.NotSupport, AbmSubtaskResultError.AbmAbilityNotSupportErrorStr);
                instance.Result = JsonConvert.SerializeObject(r);
                instance.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                instance.EndedDate = DateTime.UtcNow;
            }

            return instance;
        }
    }
}
