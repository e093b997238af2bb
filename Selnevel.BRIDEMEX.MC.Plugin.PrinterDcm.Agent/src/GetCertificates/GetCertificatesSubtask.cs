/*
 * Fetches certificates for one device by running a CertBackupSubtask in its place. The requested
 * device platform goes into a backup request, and the backup run gets the task's communication
 * settings, a new temporary directory and a random 32-character password. The result keeps the
 * caller's task, subtask and target ids. On success, the backup's JSON detail is parsed and the
 * certificates and keys, with their counts, are added as one more detail. The temporary directory
 * is deleted after the run, whether it returns or throws.
 */
using System;
using System.Linq;
using System.IO;


using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent;

using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.GetCertificates
{
    public class GetCertificatesSubTask:SubtaskBase
    {
        public override SubtaskResult Go(Subtask i_subtask)
        {
            GetCertificatesSubtaskRequestDto p_requestDTO = JsonConvert.DeserializeObject<GetCertificatesSubtaskRequestDto>(i_subtask.Contents);
            CertBackupContent content = new CertBackupContent()
            {
                DevicePlatform = p_requestDTO.DevicePlatform
            };
            CertBackupSubtask sub = new CertBackupSubtask();
            // The owning task must be a GetCertificatesTask, whose BatchPrepare fills CommSettings
            // before subtasks run.
            sub.CommSettings = ((GetCertificatesTask)TaskBase).CommSettings;
            sub.TempDirectory = CertBackupSubtask.GetTempDirectory();
            sub.Password = DcmService.RandomString(32);
            // Same ids, name, target and status as the incoming subtask, but the contents are
            // replaced by the backup request.
            Subtask subtask = new Subtask(i_subtask.TaskId, i_subtask.SubtaskId, i_subtask.Name, i_subtask.Target, content,i_subtask.Status );
            // Created before the try block, so if creation throws, the finally delete is never
            // reached.
            Directory.CreateDirectory(sub.TempDirectory);

            try
            {
                SubtaskResult retSubTask = sub.Go(subtask);

                SubtaskResult ret = new SubtaskResult();
                ret.TaskId = i_subtask.TaskId;
                ret.SubtaskId = i_subtask.SubtaskId;
                ret.Target = i_subtask.Target;
                ret.Status = retSubTask.Status;
                ret.Result = retSubTask.Result;

                Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskResultDTO p_result = retSubTask.Result as Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskResultDTO;
                // The backup detail is only parsed when the backup reported success; other
                // statuses pass through with their result unchanged.
                if (retSubTask.Status == SubtaskResult.StatusCode.Success)
                {
                    CertBackupResult result = JsonConvert.DeserializeObject<CertBackupResult>(p_result.Detail);
                    p_result.AddDetail(
                        new GetCertificatesSubtaskResultDto()
                    {
                        Certs = result.Certs,
                        Keys = result.Keys,
                        CertsCount = result.Certs.Count(),
                        KeysCount = result.Keys.Count()
                    });
                }
                return ret;
            }
            finally
            {
                // Recursive delete removes everything the backup run wrote into its temporary
                // directory.
                Directory.Delete(sub.TempDirectory, true);
            }
        }
    }
}
