/*
 * Extension helpers that turn Dcm and SP ability objects into single-value equality filters, find
 * a device's platform among devices with resources, and build subtask instances for a device. Both
 * SelectSubtask overloads pass through AddCommonError. If the ability is null, or its
 * DevicePlatform text does not parse as a DevicePlatform, the new subtask is closed at once as
 * failed with a not-supported error. Otherwise it is returned with Status and Result as
 * constructed.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
    using Selnevel.BRIDEMEX.MC.DTO.MA;
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
    using Selnevel.BRIDEMEX.MC.TaskControl.Model;

    /// <summary>
    /// Select ability extension.
    /// </summary>
    public static class DcmAbilityExtension
    {
        /// <summary>
        /// Get Dcm ability filter.
        /// </summary>
        /// <param name="dcmAbility">Dcm ability.</param>
        /// <returns>filter.</returns>
        public static Filter GetDcmAbilityFilter(this DcmAbility dcmAbility)
        {
            // The filter matches the name IsSupport against Num0 turned into text with ToString,
            // so the comparison is done on its string form.
            Filter filter = new Filter();
            filter.Name = "IsSupport";
            filter.Operation = Filter.Op.Equal;
            filter.Values = new string[] { dcmAbility.Num0.ToString() };

            return filter;
        }

        /// <summary>
        /// Get Sp ability filter.
        /// </summary>
        /// <param name="spAbility">Sp ability.</param>
        /// <returns>filter.</returns>
        public static Filter GetSpAbilityFilter(this SPAbility spAbility)
        {
            // Same shape as the Dcm filter, but matches SecurityPolicySupport against the
            // ability's string as is, so a null SecurityPolicySupport goes into the values array
            // unchanged.
            Filter filter = new Filter();
            filter.Name = "SecurityPolicySupport";
            filter.Operation = Filter.Op.Equal;
            filter.Values = new string[] { spAbility.SecurityPolicySupport };

            return filter;
        }

        /// <summary>
        /// Select device platform.
        /// </summary>
        /// <param name="source">source.</param>
        /// <param name="deviceId">device id.</param>
        /// <returns>device platform.</returns>
        public static DevicePlatform SelectDevicePlatform(this IEnumerable<DeviceWithResource> source, Guid deviceId)
        {
            // Takes the first entry whose DeviceBase.DeviceId matches and ignores later
            // duplicates. The null-conditional yields null both when no device matches and when
            // the match has no DeviceResource, and both cases return UNKNOWN below.
            var devRes = source.FirstOrDefault((devWithRes) => devWithRes.DeviceBase.DeviceId == deviceId)?.DeviceResource;
            if (devRes == null)
            {
                return DevicePlatform.UNKNOWN;
            }
            else
            {
                // This Enum.TryParse overload is case-sensitive and also accepts numeric text. A
                // Str0 whose casing differs from the member name fails and yields UNKNOWN, while
                // text such as "7" parses even if no member has that value.
                if (Enum.TryParse<DevicePlatform>(devRes.Str0, out DevicePlatform platform))
                {
                    return platform;
                }
                else
                {
                    return DevicePlatform.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Select sub-task.
        /// </summary>
        /// <param name="source">source.</param>
        /// <param name="ability">ability.</param>
        /// <param name="instanceId">instance id.</param>
        /// <param name="getContent">get content function.</param>
        /// <returns>sub-task.</returns>
        public static SubtaskInstance SelectSubtask(this DeviceBase source, DcmAbility ability, Guid instanceId, Func<string> getContent)
        {
            // getContent runs here, exactly once, before the ability is checked, so it is invoked
            // even for subtasks that end up failed.
            SubtaskInstance subtask = new SubtaskInstance()
            {
                AgentId = source.AgentId,
                InstanceId = instanceId,
                DeviceId = source.DeviceId,
                Contents = getContent.Invoke(),
            };
            // An ability counts as supported when it exists and its DevicePlatform text parses as
            // a DevicePlatform. The parsed value itself is not inspected.
            AddCommonError(ability != null && Enum.TryParse<DevicePlatform>(ability.DevicePlatform, out DevicePlatform platform), subtask, DcmSubtaskResultError.DcmAbilityNotSupportErrorStr);

            return subtask;
        }

        /// <summary>
        /// Select sub-task.
        /// </summary>
        /// <param name="source">source.</param>
        /// <param name="ability">ability.</param>
        /// <param name="instanceId">instanceId.</param>
        /// <param name="getContent">getContent.</param>
        /// <returns>sub-task.</returns>
        public static SubtaskInstance SelectSubtask(this DeviceBase source, SPAbility ability, Guid instanceId, Func<string> getContent)
        {
            SubtaskInstance subtask = new SubtaskInstance()
            {
                AgentId = source.AgentId,
                InstanceId = instanceId,
                DeviceId = source.DeviceId,
                Contents = getContent.Invoke(),
            };
            // Mirrors the Dcm overload; only the error text differs, using the SP not-supported
            // message.
            AddCommonError(ability != null && Enum.TryParse<DevicePlatform>(ability.DevicePlatform, out DevicePlatform platform), subtask, DcmSubtaskResultError.SPAbilityNotSupportErrorStr);

            return subtask;
        }

        /// <summary>
        /// When hasAbility is true the subtask is left untouched. When it is false, Result receives
        /// a SubtaskResultDTO holding a NotSupport common error, serialized with Json.NET, Status
        /// becomes COMPLETED_FAILED and EndedDate is stamped in UTC.
        /// </summary>
        private static void AddCommonError(bool hasAbility, SubtaskInstance subtask, string erroMsg)
        {
            if (!hasAbility)
            {
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.NotSupport, erroMsg);

                subtask.Result = Newtonsoft.Json.JsonConvert.SerializeObject(result);
                subtask.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                subtask.EndedDate = DateTime.UtcNow;
            }
        }
    }
}
