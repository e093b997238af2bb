/*
 * Parses the JSON result of a firmware-update subtask and logs warnings or errors for missing,
 * unparseable, null or unsuccessful results. Every path hands back the same input object, so the
 * hook only records diagnostics.
 */
using System;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareUpdate
{
    public class FirmwareUpdateSubtaskHooker : SubtaskHooker
    {
        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            // A null input logs an empty Guid here, then fails the blank-result check below and is
            // returned as null.
            s_logger.Debug("FirmwareUpdateSubtaskHooker process device {0}", i_in?.DeviceId ?? Guid.Empty);

            // Subtasks that are already completed pass through untouched; the result is only
            // inspected for other statuses.
            if (i_in != null && i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED) return i_in;
            if (string.IsNullOrWhiteSpace(i_in?.Result))
            {
                s_logger.Warn("no result in printer dfu subtask result.");
                return i_in;
            }

            // The hooker only logs; every path returns the input unchanged, so this never alters
            // the status.
            FirmwareUpdateResultDto opResult = null;
            try
            {
                // A result text holding the JSON literal null deserializes to null without
                // throwing, so it reaches the null branch rather than the catch.
                opResult = JsonConvert.DeserializeObject<FirmwareUpdateResultDto>(i_in.Result);
            }
            catch (JsonException ex)
            {
                s_logger.Error(ex, "could not deserialize result to FirmwareUpdateResultDto: {0}", i_in.Result);
                return i_in;
            }

            if (opResult == null)
            {
                // Statuses other than COMPLETED_FAILED with a null result return silently.
                if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED)
                {
                    s_logger.Warn("null result in printer dfu subtask result.");
                }
                return i_in;
            }
            
            if (!opResult.Succeeded)
            {
                // The raw result text is logged, not the parsed object.
                s_logger.Warn("failed to update firmware: {0}", i_in.Result);
                return i_in;
            }
            return i_in;
        }
    }
}
