/*
 * Extension methods that append error entries to a subtask result and store a detail object as
 * JSON text.
 */
using System;

using Selnevel.BRIDEMEX.MC.DTO.MA;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;

public static class SubTaskErrorResultExtension
{
    public static void AddCommonError(this SubtaskResultDTO result, SubtaskErrorStatus status, string description)
    {
        // The status key is the common prefix, a dot and the lower-cased member name, so a member
        // named Timeout would give "printer:subtask.status.timeout".
        result.Errors.Add(new ErrorResultDTO { Status = SubtaskErrorStr.SubTaskStatusStr + '.' + Enum.GetName(typeof(SubtaskErrorStatus), status).ToLower(), Description = description });
    }

    public static void AddCommonError(this SubtaskResultDTO result, string status, string description)
    {
        result.Errors.Add(new ErrorResultDTO { Status = status, Description = description });
    }

    public static void AddDetail(this SubtaskResultDTO result, object detail)
    {
        // Replaces any earlier detail rather than appending to it.
        result.Detail = JsonConvert.SerializeObject(detail);
    }
}
