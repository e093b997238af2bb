/*
 * Post-processes a distribution subtask by reading its result as a DcmDataDistributeResultDto.
 * When the subtask has completed and the result carries a logical path, it looks up the stored
 * file's name and rewrites Result as that DTO wrapped in a SubtaskResultDTO. Any other subtask is
 * returned unchanged, and a null input returns null.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDataDistribute;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;
using NLog;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DcmDataDistribute
{
    public class DcmDataDistributeSubtaskHooker : SubtaskHooker
    {
        static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("AbmAddressBookBackupSubtaskHooker {0}", i_in?.DeviceId.ToString() ?? "null");

            if (i_in == null)
                return null;
                var resultDto=SubtaskResultSerializer.Serialize<DcmDataDistributeResultDto>(i_in);

                // All three conditions are required: without a path there is nothing to look up,
                // and only completed subtasks get their Result replaced.
                if (resultDto != null && !String.IsNullOrEmpty(resultDto.LogicalPath) && i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
                {
                    using (var storage = new StorageProvider())
                    {
                        // A path with no stored file sets FileName to null instead of failing.
                        resultDto.FileName = storage.GetFile(resultDto.LogicalPath)?.FileName;
                    }
                    var subtaskResultDTO = new SubtaskResultDTO() { Detail = JsonConvert.SerializeObject(resultDto) };
                    // The result is JSON nested in JSON: the DTO is serialized into Detail, then
                    // the wrapper is serialized into Result.
                    i_in.Result = JsonConvert.SerializeObject(subtaskResultDTO);

                }
                return i_in;
        }
        
    }
}
