/*
 * Reads a subtask's Result as a SubtaskResultDTO and then deserializes its Detail string as T; an
 * empty Result, an empty Detail or any parse error gives default(T), so callers cannot tell
 * missing data from bad data.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension
{
    public static class SubtaskResultSerializer
    {
        public static T Serialize<T>(this SubtaskInstanceDTO subtaskInstance)
        {
            if (string.IsNullOrEmpty(subtaskInstance.Result)) return default(T);
            try
            {
                var wResult = JsonConvert.DeserializeObject<SubtaskResultDTO>(subtaskInstance.Result);
                if (string.IsNullOrEmpty(wResult.Detail)) return default(T);
                return JsonConvert.DeserializeObject<T>(wResult.Detail);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
