/*
 * Distributes a cached DCM settings file to one device and reports an outcome for each command.
 * Execute takes the file cache from the parent DcmDataDistributeTask and uploads the file through
 * a DcmClientWrapper via DcmService. Depending on the platform and the settings-reflection status
 * returned, it then runs a dynamic update or a reboot. Finally it builds a log for each command by
 * checking the selected categories against the commands the device supports and the import's own
 * results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDataDistribute;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
using System.Xml;
using System.Web.Services.Protocols;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using System.Linq;
using Selnevel.BRIDEMEX.MC.MCAgent.FileCache;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DcmDataDistribute
{
    public class DcmDataDistributeSubTask : DcmSubTaskBase<DcmDataDistributeDto>
    {
        /// <summary>
        /// Taken from the parent task at the start of Execute; the parent deletes it after the last
        /// subtask, so it is only read here.
        /// </summary>
        private FileCacheAction fileAction;
        /// <summary>
        /// Filled with a new GUID so that concurrent extractions get separate scratch folders.
        /// </summary>
        private const string TEMP_FOLDER = "App_Data/Temp/{0}";
        private const string RESULT_NOTSUPPORT = "notsupport";
        /// <summary>
        /// Starting result for a selected command the device supports; it stays unless the import
        /// returns an entry for that command.
        /// </summary>
        private const string RESULT_ERREND = "errorEnd";

        protected override SubtaskResult Execute()
        {
            // The cast expects the parent to be a DcmDataDistributeTask, which holds the cached
            // file shared by every subtask of the batch.
            fileAction = (TaskBase as DcmDataDistributeTask).FileAction;

            SubtaskResultDTO resultdto = new SubtaskResultDTO();
            DcmJobStatusAndResult downloadResult;

            DcmJobStatus jobResult = DcmJobStatus.Fail;
            List<string> supportDcmCommands;

            try
            {
                using (DcmClientWrapper client = new DcmClientWrapper(DeviceModel, EndPoint, Token, Device.WlsCredentialToDto(Credential), WlsClient))
                {
                    byte[] dcmFileContent = GetDcmData();
                    // Only NEXUS devices get an explicit target list, read from inside the DCM
                    // archive; other platforms pass null.
                    List<string> nexusDistTarget = DeviceModel == DevicePlatform.NEXUS ? GetNexusTargetCommands(dcmFileContent) : null;
                    downloadResult = DcmService.UploadDcmFile(client, GetPassword(), dcmFileContent, nexusDistTarget);
                    jobResult = downloadResult.DcmJobStatus;
                    // Captured while the client is still inside its using block, for building the
                    // per-command log later.
                    supportDcmCommands = client.SupportDcmCommands;
                }
            }
            catch (FileNotFoundException)
            {
                resultdto.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.ImportFileNotExistErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, resultdto);
            }
            catch (SoapException)
            {
                // SOAP faults, whether thrown directly or wrapped in an AggregateException, go to
                // the caller instead of becoming a failed result.
                throw;
            }
            catch (AggregateException e) when (e.InnerException.GetType() == typeof(SoapException))
            {
                throw;
            }
            catch (Exception)
            {
                resultdto.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.ImportFileErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, resultdto);
            }

            bool updateResult;
            try
            {
                // Full and partial success both count as imported; because && short-circuits, the
                // reboot step runs only after an import.
                bool importResult = jobResult == DcmJobStatus.Succeessed || jobResult == DcmJobStatus.Partitial;
                // Advance devices skip the reboot step; any exception thrown by the reboot step is
                // reported as a reboot error, not an import error.
                updateResult = DeviceModel == DevicePlatform.Advance ? importResult : importResult && Reboot(downloadResult.SettingsReflectionStatus);
            }
            catch
            {
                resultdto.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.DeviceRebootErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, resultdto);
            }

            List<DcmDataDistributeTaskLog> distributeList = GetDistributeResultList(downloadResult, supportDcmCommands);
            DcmDataDistributeResultDto dto = new DcmDataDistributeResultDto()
            {
                LogicalPath = GetLogicalPath(),
                Result = distributeList
            };

            // A partial import is reported as Failed but still carries the detail; a false
            // updateResult, or any other job status, falls through to the generic import error.
            if (updateResult && jobResult == DcmJobStatus.Succeessed)
            {
                resultdto.AddDetail(dto);
                return CreateResult(SubtaskResult.StatusCode.Success, resultdto);
            }
            else if (updateResult && jobResult == DcmJobStatus.Partitial)
            {
                resultdto.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.ImportPatitiallyErrorStr);
                resultdto.AddDetail(dto);
                return CreateResult(SubtaskResult.StatusCode.Failed, resultdto);
            }

            resultdto.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.ImportFileErrorStr);
            resultdto.AddDetail(dto);
            return CreateResult(SubtaskResult.StatusCode.Failed, resultdto);
        }

        /// <summary>
        /// A status of 2 runs ExecuteDynamicUpdate and counts as success, and 3 returns the result
        /// of the parameterless Reboot. Any other value needs no action and counts as success.
        /// </summary>
        private bool Reboot(ushort settingsReflectionStatus)
        {
            switch (settingsReflectionStatus)
            {
                case 2:
                    ExecuteDynamicUpdate();
                    return true;
                case 3:
                    return Reboot();
            }
            return true;
        }

        protected override CommSettingsDTO GetCommSettings()
        {
            return (TaskBase as DcmDataDistributeTask).CommSettings;
        }

        protected override DevicePlatform GetDevicePlatform()
        {
            return Content.Platform;
        }

        protected override string GetPassword()
        {
            return Content.Password;
        }

        protected override long GetCommandCategory()
        {
            return Content.CommandCategory;
        }

        private byte[] GetDcmData()
        {
            // With no file cache this returns null without evaluating the logical path.
            return fileAction?.GetResource(GetLogicalPath());
        }

        private string GetLogicalPath()
        {
            if (string.IsNullOrEmpty(Content.LogicalPath))
            {
                throw new SubTaskException(SubtaskErrorStr.NoContentErrorStr);
            }
            return Content.LogicalPath;
        }

        private SubtaskResult CreateResult(SubtaskResult.StatusCode status, object resultObj)
        {
            return new SubtaskResult
            {
                TaskId = DcmSubtask.TaskId,
                SubtaskId = DcmSubtask.SubtaskId,
                Target = DcmSubtask.Target,
                Status = status,
                Result = resultObj
            };
        }

        protected override List<string> GetTargetCommands()
        {
            return new List<string>();
        }

        /// <summary>
        /// Timer handler that posts a COMPLETED status for this device under the DcmDataDistribute
        /// hook name, with no result payload.
        /// </summary>
        protected override void SendResults(object sender, System.Timers.ElapsedEventArgs e)
        {
            RouterAPIFacade.PostSubtaskResult("DcmDataDistribute",
                Guid.Parse(DcmSubtask.TaskId),
                Guid.Parse(DcmSubtask.Target),
                null,
                SubtaskInstanceDTO.TaskStatus.COMPLETED,
                null,
                IsDirect);
        }

        /// <summary>
        /// Unpacks the tgz into a unique temp folder, loads the extracted file as XML and has the
        /// NEXUS analyzer list the target commands. The finally block removes the folder whether
        /// parsing succeeds or throws.
        /// </summary>
        internal static List<string> GetNexusTargetCommands(byte[] dcmData)
        {
            string destDirName = string.Format(TEMP_FOLDER, Guid.NewGuid());
            try
            {
                string filePath;
                using (MemoryStream dcmMs = new MemoryStream(dcmData))
                {
                    filePath = TgzFile.Decompress(dcmMs, destDirName, true);
                }

                XmlDocument dcmDoc = new XmlDocument();
                dcmDoc.Load(filePath);
                var dcmXmlAnalyzer = new DcmXmlDataAnalyzerNexus(dcmDoc, false);
                return dcmXmlAnalyzer.GetNexusTargetCommands();
            }
            finally
            {
                if (Directory.Exists(destDirName))
                {
                    Directory.Delete(destDirName, true);
                }
            }
        }

        /// <summary>
        /// The config value is a JSON string that itself holds JSON, hence the double
        /// deserialization. A command is selected when every bit of its key is set in the category
        /// mask: with category 5, keys 1 and 4 match and key 2 does not. Key 0 is skipped, since it
        /// would match any mask, and a category of 0 selects nothing.
        /// </summary>
        private Dictionary<long, string> GetDcmFileCommand()
        {
            string result = RouterAPIFacade.GetTaskConfig(Guid.Empty, "DcmDataDistribute", "dcmAllCommands");
            Dictionary<long, string> allDcmCommands = JsonConvert.DeserializeObject<Dictionary<long, string>>(JsonConvert.DeserializeObject<string>(result));
            Dictionary<long, string> specifyDcmCommands = new Dictionary<long, string>();
            long commandCategory = GetCommandCategory();
            if (commandCategory != 0)
            {
                var specifyCategorys = allDcmCommands.Where(x => x.Key != 0);
                foreach (var item in specifyCategorys)
                {
                    if ((commandCategory & item.Key) == item.Key)
                    {
                        specifyDcmCommands.Add(item.Key, item.Value);
                    }
                }
            }
            return specifyDcmCommands;
        }

        /// <summary>
        /// Each selected command starts as errorEnd if the device lists it and as notsupport
        /// otherwise; a null or empty supported list marks all of them notsupport. The first import
        /// entry with the same CommandId overwrites that value. For example, with A and B selected,
        /// only A supported and the import reporting A as ok, A ends as ok and B stays notsupport.
        /// </summary>
        private List<DcmDataDistributeTaskLog> GetDistributeResultList(DcmJobStatusAndResult importResult, List<string> supportDcmCommands)
        {
            List<DcmDataDistributeTaskLog> resultList = new List<DcmDataDistributeTaskLog>();

            Dictionary<long, string> dcmTargetCommands = GetDcmFileCommand();
            if (dcmTargetCommands != null && dcmTargetCommands.Count > 0)
            {
                List<DcmDataDistributeTaskLog> tempResult = importResult.Result;
                if (supportDcmCommands == null || supportDcmCommands.Count == 0)
                {
                    resultList = dcmTargetCommands.Select(x => new DcmDataDistributeTaskLog() { CommandId = x.Value, Result = RESULT_NOTSUPPORT }).ToList();
                }
                else
                {
                    foreach (var item in dcmTargetCommands)
                    {
                        resultList.Add(new DcmDataDistributeTaskLog()
                        {
                            CommandId = item.Value,
                            Result = supportDcmCommands.Contains(item.Value) ? RESULT_ERREND : RESULT_NOTSUPPORT
                        });
                    }
                }

                if (tempResult != null && tempResult.Count > 0)
                {
                    foreach (var item in resultList)
                    {
                        foreach (var item1 in tempResult)
                        {
                            if (item.CommandId == item1.CommandId)
                            {
                                item.Result = item1.Result;
                                break;
                            }
                        }
                    }
                }
            }
            return resultList;
        }

    }
}
