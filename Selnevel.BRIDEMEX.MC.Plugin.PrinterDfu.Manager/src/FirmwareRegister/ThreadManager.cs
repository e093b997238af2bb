/*
 * Runs firmware upload and registration as two background stages behind one shared instance. Each
 * public entry point first asks ProgressState to move to a new stage, and starts work with
 * Task.Run only if that move is accepted. It then returns at once, so the outcome is read later
 * through GetProgress. The upload task clears Firm\Temp under the web shared folder, copies the
 * file in, checks it through a CDS provider, writes an XML snapshot and moves progress to
 * ApprovalPending. The registration task reads that snapshot back, checks and stores firmware
 * info, and ends in Ended or OtherDelivering. Both tasks use m_firmFileManageUtil, and
 * CancelUploadingThread sets a flag on that same field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Common;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.FirmManager;

using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;

using NLog;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister
{
    /// <summary>
    /// Manager for background threads.
    /// </summary>
    public class ThreadManager
    {

        /// <summary>
        /// Real class instance.
        /// </summary>
        private static ThreadManager m_instance;

        /// <summary>
        /// Lock object
        /// </summary>
        private static readonly object m_lock = new object();

        /// <summary>
        /// Logger instance
        /// </summary>
        private static ILogger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// FirmFileManageUtil instance
        /// </summary>
        private volatile FirmFileManageUtil m_firmFileManageUtil;

        /// <summary>
        /// Get class's instance
        /// </summary>
        public static ThreadManager Instance
        {
            get
            {
                // The outer test lets every call after the first return without taking m_lock.
                if (m_instance == null)
                {
                    lock (m_lock)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance between the outer test and acquiring m_lock, so the constructor
                        // runs only once.
                        if (m_instance == null)
                        {
                            m_instance = new ThreadManager();
                        }
                    }
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private ThreadManager()
        { }

        /// <summary>
        /// Firmware upload initialization.
        /// </summary>
        /// <param name="i_uploadFilePath">file path</param>
        /// <param name="i_webSharedFolder">Address to web folder</param>
        /// <returns>Processing result of progress lock</returns>
        /// <note>Spin up the background worker thread and start processing the firmware upload.</note>
        public RegisterPostingResult StartFileUpload(string i_uploadFilePath, string i_webSharedFolder)
        {
            s_logger.Info("-----Start ");

            // Update the registration status
            RegisterPostingResult result =
                ProgressState.Instance.StartUpload(
                    Path.GetFileName(i_uploadFilePath)
                );
            // If ProgressState refuses the move into upload, its result goes back to the caller
            // unchanged and the uploaded file is removed, since no task will process it.
            if (!ProgressState.IsSuccess(result))
            {
                // Delete the uploaded firmware submit file.
                DeleteFile(i_uploadFilePath);

                return result;
            }

            // The upload's directory is handed to FirmFileManageUtil. The field is assigned before
            // Task.Run, so the worker and CancelUploadingThread read this instance; FirmUpload
            // later compares subdirectories of Firm\Temp against its TempFolder.
            string tmpFolderPath = Path.GetDirectoryName(i_uploadFilePath);

            // Instantiate FirmFileManageUtil.
            m_firmFileManageUtil = new FirmFileManageUtil(
                tmpFolderPath
            );

            // Spin up the worker thread.
            Task.Run(() => FirmUpload(
                i_uploadFilePath,
                i_webSharedFolder
            ));

            // The task is not awaited, so Success only means the state moved and work was queued;
            // failures inside FirmUpload are reported through ProgressState instead.
            s_logger.Info("-----End ");

            return RegisterPostingResult.Success;
        }

        /// <summary>
        /// Start firmware registration initialization.
        /// </summary>
        /// <param name="i_updateMethod">Policies for importing polled firmware</param>
        /// <param name="i_webSharedFolder">Address to web shared folder</param>
        /// <returns>Processing result of progress lock</returns>
        public RegisterPostingResult StartRegistFirmware(UpdateRange i_updateMethod, string i_webSharedFolder)
        {
            s_logger.Info("-----Start ");

            // Update the registration status
            RegisterPostingResult result =
                ProgressState.Instance.StartRegister();
            // Same gate as for uploads: a refused transition returns early and nothing is started.
            if (!ProgressState.IsSuccess(result))
            {
                return result;
            }
            // When ExistTempData reports false, no task starts and progress goes straight to a
            // Failed Ended state. The caller still receives Success, so this failure is visible
            // only through GetProgress.
            if (!FirmUploadCommonUtil.ExistTempData(i_webSharedFolder))
            {
                ProgressState.Instance.Set(
                    RegisterProgress.Ended,
                    new RegisterEnded()
                    {
                        RegisterResult = RegisterResult.Failed,
                        ResultDetails = new ResultDetail[]
                        {
                            new ResultDetail()
                            {
                                MessageId = "WERR_FAILED_REGISTER_FIRM_INFO",
                                AdditionalType = MessageAdditionalType.None
                            }
                        }
                    });
                return RegisterPostingResult.Success;
            }

            // Spin up the worker thread.
            Task.Run(() => FirmRegist(
                i_updateMethod,
                i_webSharedFolder
            ));

            s_logger.Info("-----End ");

            return RegisterPostingResult.Success;
        }

        /// <summary>
        /// Process firmware file upload.
        /// </summary>
        /// <param name="i_uploadFilePath">file path</param>
        /// <param name="i_webSharedFolder">Address to web folder</param>
        private void FirmUpload(
            string i_uploadFilePath,
            string i_webSharedFolder
        )
        {
            // Runs on a thread-pool thread that nothing awaits, so the exceptions below are caught
            // here and recorded in ProgressState rather than thrown to a caller.
            try
            {
                s_logger.Info("-----Start Asynchronous processing [FileUpload]");
                // Checking the web shared folder
                string filefolder = Path.Combine(i_webSharedFolder, @"Firm\Temp");
                // Every subdirectory of Firm\Temp other than the current TempFolder is deleted.
                // Comparing GetFullPath values keeps equal paths written in different forms from
                // counting as different. If Firm\Temp is missing, GetDirectories throws and the
                // general catch records a system error.
                foreach (string folder in Directory.GetDirectories(filefolder))
                {
                    if (Path.GetFullPath(folder) != Path.GetFullPath(m_firmFileManageUtil.TempFolder))

                    {
                        s_logger.Info(@"Delete extra directory : {0}", folder);
                        // The recursive flag is needed because a non-empty directory cannot be
                        // deleted without it.
                        Directory.Delete(folder, true);
                    }
                }

                // All loose files directly in Firm\Temp are deleted too, including .xml snapshots
                // an earlier run wrote there, before the new one is written below.
                foreach (string folder in Directory.GetFiles(filefolder))
                {
                    FileInfo fileinfo = new FileInfo(folder);
                    s_logger.Info("Delete extra file : {0}", folder);
                    fileinfo.Delete();
                }

                // Firmware file and version file upload processing
                FirmFileUtil.UploadFile(
                    m_firmFileManageUtil.TempFolder,
                    i_uploadFilePath
                );

                // The check gets its own provider, which is disposed as soon as the check ends; a
                // CdsException from it goes to the dedicated catch below.
                using (CdsServiceProvider cds = new CdsServiceProvider())
                {
                    s_logger.Info("Start checkUploadFile.");
                    m_firmFileManageUtil.CheckUploadFile(
                        cds,
                        i_webSharedFolder
                    );
                    s_logger.Info("End checkUploadFile.");
                }

                //Change data conversion
                CUploadFirmInfoData firmInfo =
                    (CUploadFirmInfoData)DataConvertManager.ConvertIntoFileData(m_firmFileManageUtil);

                // The snapshot is named after the upload's parent directory. For example, an
                // upload at share\Firm\Temp\abc\fw.bin gives share\Firm\Temp\abc.xml, a sibling of
                // that directory. The file-deleting loop above therefore removes it on the next
                // upload.
                string subFolderName = Directory.GetParent(i_uploadFilePath).Name + @".xml";
                string destFileName = Path.Combine(
                    i_webSharedFolder, @"Firm\Temp", subFolderName);

                // File path of CUploadFirmInfoData.xml
                CUploadFirmUtil cUploadFirmUtil = new CUploadFirmUtil();
                // FirmRegist reads from Firm\Temp and rebuilds m_firmFileManageUtil from this file
                // instead of reusing the upload's instance.
                cUploadFirmUtil.CreateXmlFile(firmInfo, destFileName);

                // Upload start notification complete
                if (!ProgressState.IsSuccess(
                    ProgressState.Instance.Set(
                        RegisterProgress.ApprovalPending,
                        CUploadFirmInfoDataExtension.Convert(firmInfo, "")
                    ))
                )
                {
                    // A refused move to ApprovalPending is only logged. No cleanup or Ended state
                    // follows, and the snapshot stays on disk.
                    s_logger.Error(
                        "Invalid change to {0}",
                        RegisterProgress.ApprovalPending);
                }
            }
            // 50528271	WERR_CANCEL_PROCESSING_FIRM_INFO	Cancel the registration process.
            catch (CdsException exCds)
            {
                // The shared folder's temp data is removed first, on both the cancel path and the
                // failure path.
                DeleteFolder(i_webSharedFolder);

                // Bitwise test, true only when every bit set in the constant is also set in
                // ErrCode, so codes with extra bits still match. On a match, progress returns to
                // None with no Ended result, so cancellation is not reported as a failure.
                if ((exCds.ErrCode & 50528271L) == 50528271L)
                {
                    ProgressState.Instance.Set(RegisterProgress.None, null);
                    s_logger.Info("Canceled checkUploadFile.");
                    s_logger.Info("-----End Asynchronous processing [FileUpload]");
                    // Returns early, so the end log at the bottom is not written a second time.
                    return;
                }
                // Any other CDS error is mapped to result details by UploadExToResultDetail and
                // published as a Failed Ended state.
                RegisterEnded registerEnded = new RegisterEnded
                {
                    RegisterResult = RegisterResult.Failed,
                    ResultDetails = UploadExToResultDetail.Get(exCds)
                };
                ProgressState.Instance.Set(RegisterProgress.Ended, registerEnded);
            }
            catch (Exception e)
            {
                // Non-CDS exceptions, such as file system errors from the cleanup or copy steps,
                // are logged at Info level and reported only with the generic Error.ERR_SYSTEM
                // message.
                s_logger.Info(e, "Error occurred ");
                DeleteFolder(i_webSharedFolder);

                RegisterEnded registerEnded = new RegisterEnded
                {
                    RegisterResult = RegisterResult.Failed,
                    ResultDetails = new ResultDetail[]
                    {
                        new ResultDetail()
                        {
                            MessageId = "Error.ERR_SYSTEM",
                        }

                    }
                };
                ProgressState.Instance.Set(RegisterProgress.Ended, registerEnded);
            }

            // Reached after success or after a handled failure, but not on the cancel path.
            s_logger.Info("-----End Asynchronous processing [FileUpload]");
        }

        /// <summary>
        /// Process firmware registration.
        /// </summary>
        /// <param name="i_updateMethod">Policies for importing polled firmware</param>
        /// <param name="i_webSharedFolder">Address to web shared folder</param>
        private void FirmRegist(
            UpdateRange i_updateMethod,
            string i_webSharedFolder)
        {
            // Declared outside the try so the OtherDelivering catch can convert the snapshot that
            // was read.
            CUploadFirmInfoData firmInfo = null;
            try
            {
                s_logger.Info("-----Start Asynchronous processing [FirmRegist]");

                // Ready of CUploadFirmInfoData
                string filefolder = Path.Combine(i_webSharedFolder, @"Firm\Temp");
                // ReadXmlFile receives the Firm\Temp folder rather than a file path; the snapshot
                // there is the one FirmUpload wrote.
                CUploadFirmUtil cUploadFirmUtil = new CUploadFirmUtil();

                // Read from CUploadFirmInfoData.xml.
                firmInfo = cUploadFirmUtil.ReadXmlFile(filefolder);

                // Differential information conversion for registered firmware submission information
                m_firmFileManageUtil = DataConvertManager
                    .ConvertIntoProgramData(firmInfo);

                // Check the store firmware data information table. SELECT, insert, update
                using (CdsServiceProvider cds = new CdsServiceProvider())
                {
                    // m_firmFileManageUtil has just been replaced by an instance rebuilt from the
                    // snapshot. This check, the copy, the registration and the skip-message list
                    // all read that instance.
                    s_logger.Info("Start checkRegisterFirmInfo.");
                    m_firmFileManageUtil.CheckRegisterFirmInfo(cds);
                    s_logger.Info("End checkRegisterFirmInfo.");
                }

                // Files are copied only for New, Update or NotChangeDataBandOnly. Any other change
                // type, such as Skip, goes straight to RegisterFirmInfo without moving files.
                if (m_firmFileManageUtil.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.New ||
                    m_firmFileManageUtil.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.Update ||
                    m_firmFileManageUtil.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.NotChangeDataBandOnly)
                {
                    //Moves the registered firmware file and version file between machines.
                    s_logger.Info("--------- Start CopyFrimFiles.");
                    m_firmFileManageUtil.CopyFrimFiles();
                    s_logger.Info("--------- End CopyFrimFiles.");
                }

                // Stored in the store firmware data information table
                using (CdsServiceProvider cds = new CdsServiceProvider())
                {
                    // RegisterFirmInfo receives a compatibility flag derived from the update range
                    // by Convert below.
                    s_logger.Info("Firm register process start, FirmUpdateMethod = {0}", i_updateMethod);

                    s_logger.Info("Start registerFirmInfo.");

                    m_firmFileManageUtil.RegisterFirmInfo(
                        cds,
                        Convert(i_updateMethod)
                    );

                    s_logger.Info("End registerFirmInfo.");
                }

                // Built after registration from m_firmFileManageUtil. The result is Failed when
                // any entry has IsSkippedOnlyFirmwareUpdates false; only the new past-firmware
                // skip entry sets it true here. An empty list gives Any false, so the result is
                // Succeeded.
                ResultDetail[] warns = CreateFirmImportSkipMessageList();

                // Import completion, the registration status for the completion of the change
                if (!ProgressState.IsSuccess(
                    ProgressState.Instance.Set(
                        RegisterProgress.Ended,
                        new RegisterEnded()
                        {
                            RegisterResult = warns.Any(d => !d.IsSkippedOnlyFirmwareUpdates) ? RegisterResult.Failed : RegisterResult.Succeeded,
                            ResultDetails = warns
                        }
                    ))
                )
                {
                    // As in FirmUpload, a refused transition is only logged; the temp folder is
                    // still deleted below.
                    s_logger.Error(
                        "Invalid change to {0}",
                        RegisterProgress.Ended
                    );
                }

                // Tmp folder deleted
                DeleteFolder(i_webSharedFolder);
            }
            catch (CdsException ex) when (ex.ErrCode == 50790405L)
            {
                // Matches this code by equality, unlike the bit test in FirmUpload. Progress moves
                // to OtherDelivering with the converted snapshot. Unlike the other catches, the
                // temp folder is kept, and CancelRegistering can later discard it.
                s_logger.Info("Set Status[WAITING_TO_DISTRIBUTION].");
                // When another solution is imported into the middle of firmware registration processing
                ProgressState.Instance.Set(
                    RegisterProgress.OtherDelivering,
                    firmInfo.Convert(""));
            }
            catch (CdsException ex)
            {
                // Deleting the registration firmware submission information
                s_logger.Info("FirmRegist Failed.");
                // Other CDS errors are mapped through RegistExToResultDetail. The temp folder is
                // deleted only after the Failed state is set.
                ProgressState.Instance.Set(
                    RegisterProgress.Ended,
                    new RegisterEnded()
                    {
                        RegisterResult = RegisterResult.Failed,
                        ResultDetails = RegistExToResultDetail.Get(ex)
                    }
                );

                // Tmp folder deleted
                this.DeleteFolder(i_webSharedFolder);
            }
            catch (Exception ex)
            {
                // Deleting the registration firmware submission information
                s_logger.Error(ex, "Unecpected Exeption.");
                s_logger.Error(ex);
                // Same generic Error.ERR_SYSTEM result as in FirmUpload, followed by temp folder
                // deletion.
                RegisterEnded registerEnded = new RegisterEnded
                {
                    RegisterResult = RegisterResult.Failed,
                    ResultDetails = new ResultDetail[]
                    {
                        new ResultDetail()
                        {
                            MessageId = "Error.ERR_SYSTEM"
                        }
                    }
                };
                ProgressState.Instance.Set(RegisterProgress.Ended, registerEnded);

                // Tmp folder deleted
                this.DeleteFolder(i_webSharedFolder);
            }

            // Reached on every path, since none of the catches here returns.
            s_logger.Info("-----End Asynchronous processing [FirmRegist]");
        }

        /// <summary>
        /// Convert an UpdateRange structure to CompatibilityValue.
        /// </summary>
        /// <param name="range">UpdateRange</param>
        /// <returns>CompatibilityValue</returns>
        private CompatibilityValue Convert(UpdateRange range)
        {
            // All maps to Off and OnlyDifference maps to On.
            switch (range)
            {
                case UpdateRange.All:
                    return CompatibilityValue.Off;
                case UpdateRange.OnlyDifference:
                    return CompatibilityValue.On;
            }
            // Any value outside the two cases, such as an undefined integer cast to UpdateRange,
            // also falls back to On.
            return CompatibilityValue.On;
        }

        /// <summary>
        /// Create the FirmImportSkipMessageList.
        /// </summary>
        /// <returns>FirmImportSkipMessageList</returns>
        private ResultDetail[] CreateFirmImportSkipMessageList()
        {
            // Warnings are collected in a fixed order: the target's own skip, then past skips,
            // then the rule file message.
            List<ResultDetail> warns = new List<ResultDetail>();
            // Skip the current registration firmware
            if (m_firmFileManageUtil.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.Skip)
            {
                // The set id is formatted with D17, zero-padded to 17 digits, so 42 becomes
                // 00000000000000042. The id list is stored as JSON in AdditionalDetail.
                warns.Add(
                    new ResultDetail
                    {
                        MessageId = "WRN_SKIP_FIRM_INFO",
                        AdditionalType = MessageAdditionalType.BaseSetId,
                        AdditionalDetail = JsonConvert.SerializeObject(new ResultDetail.WithSetId
                        {
                            SubTitleId = "WRN_SKIP_FIRM_INFO.detailtitle",
                            SetIds = new[] {
                                m_firmFileManageUtil.TargetVerFileUtil.FirmData.BasesetInfo.BaseSetId.ToString("D17")
                            }
                        }),
                        SubMessageIds = new[] { "message.check.details" }
                    }
                );
                // A skipped target always adds WRN_SKIP_MODEL_DATABAND as well;
                // NotChangeDataBandOnly adds that message on its own below.
                warns.Add(new ResultDetail
                {
                    MessageId = "WRN_SKIP_MODEL_DATABAND"
                });
            }
            else if (m_firmFileManageUtil.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.NotChangeDataBandOnly)
            {
                warns.Add(new ResultDetail
                {
                    MessageId = "WRN_SKIP_MODEL_DATABAND"
                });
            }

            // Skip the registered firmware in the past
            var ids = m_firmFileManageUtil.PastVerFileUtil
                .Where(f => (f.RegistInfoChangeType == VersionFileUtil.ChangeType.Skip) ||
                            (f.RegistInfoChangeType == VersionFileUtil.ChangeType.CahngeDataBandOnly))
                .Select(f => f.FirmData.BasesetInfo.BaseSetId.ToString("D17"))
                ;
            // ids is a deferred query, evaluated again at Any, ToArray and Concat. It takes past
            // entries marked Skip or CahngeDataBandOnly; the latter is a different value from
            // NotChangeDataBandOnly, which is tested for the target.
            if (ids.Any())
            {
                var warn = warns.FirstOrDefault(r => r.MessageId == "WRN_SKIP_FIRM_INFO");
                // If the target already produced WRN_SKIP_FIRM_INFO, past ids are merged into that
                // entry, so there is never a second one. Otherwise a new entry is added with
                // IsSkippedOnlyFirmwareUpdates set.
                if (warn == null)
                {
                    warns.Add(
                        new ResultDetail
                        {
                            MessageId = "WRN_SKIP_FIRM_INFO",
                            IsSkippedOnlyFirmwareUpdates = true,
                            SubMessageIds = new[] { "message.check.details" },
                            AdditionalType = MessageAdditionalType.BaseSetId,
                            AdditionalDetail = JsonConvert.SerializeObject(new ResultDetail.WithSetId
                            {
                                SubTitleId = "WRN_SKIP_FIRM_INFO.detailtitle",
                                SetIds = ids.ToArray()
                            })
                        }
                    );
                }
                else
                {
                    // The merge round-trips the JSON: deserialize, append the past ids after the
                    // target's, serialize back. For example, target [A] plus past [B, C] gives
                    // SetIds [A, B, C].
                    var detail = JsonConvert.DeserializeObject<ResultDetail.WithSetId>(warn.AdditionalDetail);
                    detail.SetIds = detail.SetIds.Concat(ids).ToArray();
                    warn.AdditionalDetail = JsonConvert.SerializeObject(detail);
                }

                // Past firmware adds the databand warning only when at least one past entry is
                // Skip, not for CahngeDataBandOnly alone. The message is not added twice if the
                // target already added it.
                if (m_firmFileManageUtil.PastVerFileUtil.Any(f => f.RegistInfoChangeType == VersionFileUtil.ChangeType.Skip))
                {
                    if (!warns.Any(r => r.MessageId == "WRN_SKIP_MODEL_DATABAND"))
                    {
                        warns.Add(new ResultDetail
                        {
                            MessageId = "WRN_SKIP_MODEL_DATABAND"
                        });
                    }
                }
            }

            // Skip FirmType 0x01 FormatVerson 2.0
            if (!m_firmFileManageUtil.NeedToRuleFileInfoUpdate)
            {
                // Applies only when NeedToRuleFileInfoUpdate is false. A rule format version
                // comparing below 2.0 gets the VER1 message; 2.0 or above gets the VER2 message
                // with three sub-messages.
                if (RuleFileManager.CompareFormatVersion(m_firmFileManageUtil.RuleInfo.FormatVersion, "2.0") < 0)
                {
                    warns.Add(new ResultDetail
                    {
                        MessageId = "WRN_SKIP_OUT_FIRM_TYPE_VER1"
                    });
                }
                else
                {
                    warns.Add(new ResultDetail
                    {
                        MessageId = "WRN_SKIP_OUT_FIRM_TYPE_VER2",
                        SubMessageIds = new[] {
                            "WRN_SKIP_OUT_FIRM_TYPE_VER2.attribute",
                            "WRN_SKIP_OUT_FIRM_TYPE_VER2.firmType",
                            "WRN_SKIP_OUT_FIRM_TYPE_VER2.excluded"
                        }
                    });
                }
            }
            return warns.ToArray();
        }

        /// <summary>
        /// folder path. Folder deletion
        /// </summary>
        /// <param name="i_folderPath">Folder deletion</param>
        private void DeleteFolder(string i_folderPath)
        {
            try
            {
                // Only CdsException is caught and logged as a warning; any other exception type
                // passes on to the caller.
                FirmUploadCommonUtil.DeleteTempFolder(i_folderPath);
            }
            catch (CdsException cdsEx)
            {
                s_logger.Warn(cdsEx, "Failed to delete tmp folder. [{0}]", i_folderPath);
            }
        }

        /// <summary>
        /// file path. file deletion
        /// </summary>
        /// <param name="i_filePath">file deletion</param>
        private void DeleteFile(string i_filePath)
        {
            try
            {
                // Every exception from the delete is caught and logged, so a failed delete never
                // changes the result StartFileUpload returns.
                File.Delete(i_filePath);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Failed to delete upload file. [{0}]", i_filePath);
            }
        }

        /// <summary>
        /// Firmware canceled to upload operation.
        /// </summary>
        /// <returns>Processing result of progress lock</returns>
        public RegisterPostingResult CancelUpload()
        {
            // The worker is signalled only if ProgressState accepts Canceling; the result is
            // returned to the caller either way.
            RegisterPostingResult result =
                ProgressState.Instance.Set(
                    RegisterProgress.Canceling,
                    null
                );

            if (ProgressState.IsSuccess(result))
            {
                CancelUploadingThread();
            }

            return result;
        }

        /// <summary>
        /// Cancel the upload thread.
        /// </summary>
        /// <note>Sets the shared member variable of the upload worker thread.</note>
        private void CancelUploadingThread()
        {
            // Null until an upload or registration has assigned the field. In that case only a log
            // entry is written, and the Canceling state set by CancelUpload remains.
            if (m_firmFileManageUtil == null)
            {
                s_logger.Info("FirmFileManageUtil is null.");
                return;
            }
            // Cancellation only sets a flag on the shared instance, and the running task must
            // check ImportCanceled itself. The field is volatile, so this thread reads the most
            // recently assigned instance.
            m_firmFileManageUtil.ImportCanceled = true;
        }

        /// <summary>
        /// Decide not to register the firmware file.
        /// </summary>
        /// <param name="i_webFolderPath">web folder path</param>
        /// <returns>Processing result of progress lock</returns>
        public RegisterPostingResult DiscardUploadFile(
            string i_webFolderPath)
        {
            // Switch to registration in progress
            RegisterPostingResult result =
                ProgressState.Instance.Set(
                    RegisterProgress.None,
                    null
                );

            // Temp data is removed only after progress returns to None; a refused transition
            // leaves the files in place.
            if (ProgressState.IsSuccess(result))
            {
                DeleteFolder(i_webFolderPath);
            }

            return result;
        }

        /// <summary>
        /// Cancel the firmware file registration.
        /// </summary>
        /// <param name="i_webFolderPath">web folder path</param>
        /// <returns>Processing result of progress lock</returns>
        public RegisterPostingResult CancelRegistering(
            string i_webFolderPath)
        {
            // Only while waiting for approval or for another delivery to finish
            if (ProgressState.Instance.Is(RegisterProgress.ApprovalPending) ||
                ProgressState.Instance.Is(RegisterProgress.OtherDelivering)) {
                // From ApprovalPending or OtherDelivering, cancelling is the same as discarding:
                // state goes to None and the temp folder is deleted. From any other state,
                // MismatchError is returned and nothing changes.
                return DiscardUploadFile(
                    i_webFolderPath
                );
            }

            // Progress status mismatch error
            return RegisterPostingResult.MismatchError;
        }

        /// <summary>
        /// Gets the upload and registration status of the firmware modules firmware.
        /// </summary>
        /// <returns>Progress display information</returns>
        public RegisterProgressInfo GetProgress()
        {
            // Delegates to ProgressState; callers poll this to learn how the background tasks
            // above ended.
            return ProgressState.Instance.Get();
        }
    }
}
