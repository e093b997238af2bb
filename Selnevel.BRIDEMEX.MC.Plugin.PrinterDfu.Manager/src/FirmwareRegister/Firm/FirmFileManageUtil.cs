using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using NLog;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Holder;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm;
using static Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm.RuleFileManager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// FirmFolder file manager class.
    /// </summary>
    public class FirmFileManageUtil
    {
        #region Class

        /// <summary>
        /// Count of rule files.
        /// </summary>
        private const int NUM_OF_RULE_FILES = 1;

        /// <summary>
        /// Max length of group version.
        /// </summary>
        private const int MAX_GROUP_VERSION = 32;

        /// <summary>
        /// Max length of remote update flag.
        /// </summary>
        private const int MAX_LEN_REMOTE_UPD_FLG = 1;

        /// <summary>
        /// Length of base setId and additional setId(part).
        /// </summary>
        private const int LEN_BASE_ADD_SET_ID = 17;

        /// <summary>
        /// Length of base setId or additional setId.
        /// </summary>
        private const int LEN_SET_ID = 20;

        /// <summary>
        /// Max length of out firm type.
        /// </summary>
        private const int MAX_FIRM_TYPE = 32;

        #region RuleFile

        /// <summary>
        /// The string of rule file format.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_RULEFILE_FORMAT = "RULEFILE_FORMAT";

        /// <summary>
        /// The string of header of target version's directory structure.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_TARGET_VERSION = "VERSION";

        /// <summary>
        /// The string of header of past version's directory structure.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_PAST_VERSION = "PAST_VERSION";

        /// <summary>
        /// The string of header of remote update flag.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_REMOTE_UPDATE_FLAG = "REMOTE_UPDATE_FLG";

        /// <summary>
        /// The string of header of base directory.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_BASE_DIRECTORY = "BASE_DIR";

        /// <summary>
        /// The string of header of additional directory.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_ADD_DIRECTORY = "ADD_DIR";

        /// <summary>
        /// The string of header of out firm type directory.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_OUT_TYPE_DATE = "OUT_TYPE_DATE";

        /// <summary>
        /// The string of header of out firm type.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string STR_HEAD_OUT_TYPE = "OUT_TYPE";

        /// <summary>
        /// Remote update flag on.
        /// </summary>
        /// <remarks>Constant value.</remarks>
        private const int REMOTE_UPDATE_FLAG_ON = 1;

        /// <summary>
        /// Remote update flag off.
        /// </summary>
        /// <remarks>Constant value.</remarks>
        private const int REMOTE_UPDATE_FLAG_OFF = 0;

        /// <summary>
        /// Remote update flag invalid.
        /// </summary>
        /// <remarks>Constant value.</remarks>
        private const int REMOTE_UPDATE_FLAG_INVALID = -1;

        /// <summary>
        /// The char of "/".
        /// </summary>
        /// <remarks>Constant value.</remarks>
        private const char CHAR_SLASH = '/';

        /// <summary>
        /// The char of "\".
        /// </summary>
        /// <remarks>Constant value.</remarks>
        private const char CHAR_BACKSLASH = '\\';

        /// <summary>
        /// Format of out firm type confirm time.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string FORMAT_OUT_FIRM_CONFIRM_TIME = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// Item count of out firm type date line in ruleFile.
        /// </summary>
        private const int ITEM_COUNT_OUT_TYPE_DATE_LINE = 2;

        /// <summary>
        /// The pair of comparision firm type kind and message key.
        /// </summary>
        /// <remarks>readOnly dictionary.</remarks>
        private readonly Dictionary<ComparisionFirmTypeKind, long> KEY_OUT_FTK_LIST_FOR_DATABAND_CHECK;

        #endregion

        /// <summary>
        /// Double separator.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string SEPARATOR_TYPE_DOUBLE = ("##");

        /// <summary>
        /// Single separator.
        /// </summary>
        /// <remarks>Constant string.</remarks>
        private const string SEPARATOR_TYPE_SINGLE = ("#");

        /// <summary>
        /// Product group list getting from DB.
        /// </summary>
        private List<DeviceProductRegistInfo> m_devProRegistList;

        #endregion

        #region Property

        /// <summary>
        /// Gets or sets log header for each firm type kind.
        /// </summary>
        public Dictionary<ComparisionFirmTypeKind, string> FirmTypeKindLogHeader { get; set; }

        /// <summary>
        /// Gets or sets Folder path for web upload firm.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public string WebFolder { get; set; }

        /// <summary>
        /// Gets or sets Folder path for temp upload firm.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public string TempFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use forward compatible flag .
        /// </summary>
        public bool ForwardCompatibleFlag { get; set; }

        /// <summary>
        /// Gets or sets Target Version Rule Info.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public TargetVerRuleInfo TargetVersionRuleInfo { get; set; }

        /// <summary>
        /// Gets or sets Past Version Rule Info List.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public List<PastVerRuleInfo> PastVersionRuleInfoList { get; set; }

        /// <summary>
        /// Gets or sets Target Version File Util.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public VersionFileUtil TargetVerFileUtil { get; set; }

        /// <summary>
        /// Gets or sets Past Version File Util List.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public VersionFileUtil[] PastVerFileUtil { get; set; }

        /// <summary>
        /// Gets or sets Out Firm Type Info.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public OutFirmTypeInfo OutTypeInfo { get; set; }

        /// <summary>
        /// Gets or sets Global information of this rule file.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public RulefileInfo RuleInfo { get; set; }

        /// <summary>
        /// Gets or sets ContentsListFile.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public ContentsListFileManager ContentsListFile { get; set; }

        /// <summary>
        /// Gets or sets If need to rule file info update.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public bool NeedToRuleFileInfoUpdate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Import of the rule of the firmware for the printer was canceled.
        /// </summary>
        /// <remarks>Public member of this class.</remarks>
        public bool ImportCanceled { get; set; }

        #endregion

        /// <summary>
        /// Count of target version.
        /// </summary>
        private const int TARGET_VER_COUNT = 1;

        private const int PERCENTAGE_START_CHECK_DATABAND_COMPATIBILITY = 98;

        private const int PERCENTAGE_START_CHECK_FIRMKIND_WARN = 99;

        private const int PERCENTAGE_END_UPLOAD_CHECK = 100;

        /// <summary>
        /// stock percentage to dispaly event when register information behind 100%
        /// </summary>
        private const int PERCENTAGE_START_REGIST_RULE_INFO = 97;

        private const int PERCENTAGE_START_REGIST_FAMILY_KIND = 98;

        private const int PERCENTAGE_START_COMPARISION_FIRM_TYPE = 99;

        private const int PERCENTAGE_END_REGIST = 100;

        /// <summary>
        /// Raising event to update uploaded firm check progress status.
        /// </summary>
        /// <param name="i_progress">progress.</param>
        private void UpdateUploadingProgress(Processing i_progress)
        {
            // upload processed  + 1 
            i_progress.Processed++;
            var percentage = (double)i_progress.Processed / (double)i_progress.Total;
            // Upload checks scale onto 0..98 so the later fixed steps at 98, 99 and 100 always
            // come after them; with 1 target and 2 past versions, processed 2 of 3 gives
            // (int)(0.667 * 98) = 65.
            i_progress.Parcentage = (int)(percentage * PERCENTAGE_START_CHECK_DATABAND_COMPATIBILITY);
            ProgressState.Instance.UpdateUploadingProgress(i_progress);
        }

        /// <summary>
        /// Raising event to update registered firm status.
        /// </summary>
        /// <param name="i_progress">progress.</param>
        private void UpdateRegisteringProgress(Processing i_progress)
        {
            // register processed  + 1 
            i_progress.Processed++;
            var persent = (double)i_progress.Processed / (double)i_progress.Total;
            // Registration steps scale onto 0..97 so the fixed steps at 97 through 100 come after
            // them; with a total of 4, processed 3 gives (int)(0.75 * 97) = 72.
            i_progress.Parcentage = (int)(persent * PERCENTAGE_START_REGIST_RULE_INFO);
            ProgressState.Instance.UpdateRegisteringProgress(i_progress);
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FirmFileManageUtil"/> class.
        /// </summary>
        /// <param name="i_tempFldPath">folder path.</param>
        /// <remarks>Public method of this class.</remarks>
        public FirmFileManageUtil(string i_tempFldPath)
        {
            this.m_devProRegistList = null;
            
            this.TempFolder = i_tempFldPath;
            this.WebFolder = null;
            this.ForwardCompatibleFlag = false;

            this.TargetVersionRuleInfo = null;
            this.PastVersionRuleInfoList = null;
            this.TargetVerFileUtil = null;
            this.PastVerFileUtil = null;
            this.OutTypeInfo = null;

            this.RuleInfo = new RulefileInfo();
            this.ContentsListFile = new ContentsListFileManager();

            this.KEY_OUT_FTK_LIST_FOR_DATABAND_CHECK = this.InitKeyOutFtkListForDataBandCheck();
            this.FirmTypeKindLogHeader = this.InitKeyOutFtkLogHeaderTable();
        }

        /// <summary>
        /// Init KEY_OUT_FTK_LIST_FOR_DATABAND_CHECK constant table.
        /// </summary>
        /// <returns>Table.</returns>
        private Dictionary<ComparisionFirmTypeKind, long> InitKeyOutFtkListForDataBandCheck()
        {
            return new Dictionary<ComparisionFirmTypeKind, long>
                {
                   { ComparisionFirmTypeKind.OutTypeDataBand , 50724876 },
                   { ComparisionFirmTypeKind.ExcludeCompareDataBand , 50724882 }
                };
        }

        /// <summary>
        /// Init FirmTypeKindLogHeader constant table.
        /// </summary>
        /// <returns>Table.</returns>
        private Dictionary<ComparisionFirmTypeKind, string> InitKeyOutFtkLogHeaderTable()
        {
            return new Dictionary<ComparisionFirmTypeKind, string>
            {
                { ComparisionFirmTypeKind.OutTypeDataBand, "OUT_TYPE_DATA_BAND" },
                { ComparisionFirmTypeKind.OutType, "OUT_TYPE_ALL" },
                { ComparisionFirmTypeKind.ExcludeCompareDataBand, "EXCLUDE_COMPARE_DATA_BAND" },
                { ComparisionFirmTypeKind.ExcludeCompare, "EXCLUDE_COMPARE_ALL" }
            };
        }

        /// <summary>
        /// Common process of Ascertain before registration by RuleFile and contents_list.ini.
        /// </summary>
        /// <param name="i_provider">cdsService provide class.</param>
        /// <param name="i_tempFolderPath">temp folder path.</param>
        /// <remarks>Public method of this class.</remarks>
        public void CheckUploadFile(CdsServiceProvider i_provider, string i_tempFolderPath)
        {
            s_logger.Info("*************** [Start] checkUploadFile.");

            //// Setting the value to temporary.
            this.WebFolder = i_tempFolderPath;
            //// Starting Check
            this.ReadRuleFile(i_provider);
            
            //// Progress
            Processing progress = new Processing();
            //// Uploading progress = All Target(this name)ver info(1) + All PastVer(Optional)
            progress.Total = (this.PastVersionRuleInfoList != null ? this.PastVersionRuleInfoList.Count : 0) + TARGET_VER_COUNT;

            ProgressState.Instance.UpdateUploadingProgress(progress);

            // Only the target file util gets the rule list; past version utils are created with
            // null.
            var ruleInfos = this.GetRuleInfoList();
            this.TargetVerFileUtil = new VersionFileUtil(this.TempFolder, true, ruleInfos);

            List<DeviceProduct> oCheckedDataBandList = new List<DeviceProduct>();
            this.ReadBaseAddVersionFile(this.TargetVerFileUtil, this.TargetVersionRuleInfo, ref oCheckedDataBandList);
            //// Progress
            this.UpdateUploadingProgress(progress);

            if (this.PastVersionRuleInfoList != null && this.PastVersionRuleInfoList.Count > 0)
            {
                this.PastVerFileUtil = new VersionFileUtil[this.PastVersionRuleInfoList.Count];
                for (var i = 0; i < this.PastVerFileUtil.Length; i++)
                {
                    this.PastVerFileUtil[i] = new VersionFileUtil(this.TempFolder, false, null);
                    this.ReadBaseAddVersionFile(this.PastVerFileUtil[i], this.PastVersionRuleInfoList[i], ref oCheckedDataBandList);
                    //// Progress
                    this.UpdateUploadingProgress(progress);
                }
            }

            progress.Parcentage = PERCENTAGE_START_CHECK_DATABAND_COMPATIBILITY;

            ProgressState.Instance.UpdateUploadingProgress(progress);

            // The data-band list filled by every ReadBaseAddVersionFile call above is checked
            // here, so all versions must be read first.
            this.CheckDataBandCompatibility(oCheckedDataBandList);

            progress.Parcentage = PERCENTAGE_START_CHECK_FIRMKIND_WARN;

            ProgressState.Instance.UpdateUploadingProgress(progress);

            this.CheckFirmKindWarn(i_provider, i_tempFolderPath);

            progress.Parcentage = PERCENTAGE_END_UPLOAD_CHECK;

            ProgressState.Instance.UpdateUploadingProgress(progress);

            s_logger.Info("*************** [End] checkUploadFile.");
        }

        /// <summary>
        /// Checking firm kind warn.
        /// </summary>
        /// <param name="i_provider">provider.</param>
        /// <param name="i_tempFolderPath">temp folder path.</param>
        private void CheckFirmKindWarn(CdsServiceProvider i_provider, string i_tempFolderPath)
        {            
            string contentsListFileName = this.TargetVerFileUtil.FirmData.BasesetInfo.FirmInfoList.FirstOrDefault(firmInfo => firmInfo.FirmType == "CONTENTS_LIST_VER")?.FileName;
            // Without a CONTENTS_LIST_VER entry the firm kind warning is turned off, which also
            // causes RegisterFirmFamilyKind to be skipped.
            if (string.IsNullOrEmpty(contentsListFileName))
            {
                this.ContentsListFile.FirmKindWarnResult.IsDisplay = false;
                return;
            }

            this.ContentsListFile.ContentsListFilePath = Path.Combine(this.TargetVerFileUtil.FirmData.BasesetInfo.FirmFilePath, contentsListFileName);
            var tagertModels = this.TargetVerFileUtil.FirmData.BasesetInfo.DeviceProductInfoList.Select(data => data.DeviceProductCode);
            this.ContentsListFile.CheckFirmKind(i_provider, tagertModels, i_tempFolderPath);
        }

        /// <summary>
        /// Checking target and past version firm files before registration.
        /// </summary>
        /// <param name="i_provider">provider.</param>
        /// <remarks>Public method of this class.</remarks>
        public void CheckRegisterFirmInfo(CdsServiceProvider i_provider)
        {
            s_logger.Info("********** [Start] CheckRegisterFirmInfo");
            try
            {
                this.TargetVerFileUtil.CheckRegistData(i_provider);

                if (this.PastVerFileUtil != null && this.PastVerFileUtil.Length > 0)
                {
                    foreach (var data in this.PastVerFileUtil)
                    {
                        data.CheckRegistData(i_provider);
                    }
                }

                // The registration list is built after every CheckRegistData call, because it
                // depends on each util's RegistInfoChangeType.
                this.m_devProRegistList = this.GetDeviceProductRegistInfoList(i_provider);
                this.CheckRegistListDatabandDuplication();            
                                             
                s_logger.Info("********** [End] CheckRegisterFirmInfo");
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in checkRegisterFirmInfo.");
                throw;
            }
        }

        /// <summary>
        /// Registering target and past version firm files.
        /// </summary>
        /// <remarks> 
        /// ・Update registered version file information from version files. 
        /// </remarks>
        /// <param name="i_provider">cdsService provider.</param>
        /// <param name="i_updMethod">update method.</param>
        public void RegisterFirmInfo(
            CdsServiceProvider i_provider,
            CompatibilityValue i_updMethod)
        {
            s_logger.Info("********** [Start] RegisterFirmInfo");
            
            Processing progress = new Processing()
                                        {
                                            Total = 1 + (this.PastVerFileUtil?.Count() ?? 0)
                                        };
            
            ProgressState.Instance.UpdateRegisteringProgress(progress);
            
            // The list holds past version base set IDs first and the target's last.
            IEnumerable<long> baseSetIds = this.GetBaseSetIds();

            // The list passed as additional set IDs also starts with every base set ID.
            List<long> addSetIds = baseSetIds.ToList();
            addSetIds.AddRange(this.GetAddSetIds());

            IEnumerable<Guid> firmGroupIds = i_provider.GetBaseSets(baseSetIds).Select(baseSet => baseSet.FirmGroupId);

            CdsServiceHolder holder = new CdsServiceHolder(i_provider);
            // Everything is loaded into the holder first and written to the database only by Save
            // at the end, so a throw before Save writes nothing.
            holder.Load(baseSetIds, addSetIds, firmGroupIds);

            try
            {
                FirmRegistUtil.UpdateDeviceProductRegistInfo(holder, this.m_devProRegistList);
                if (this.PastVerFileUtil != null)
                {
                    foreach (var pastVer in this.PastVerFileUtil)
                    {
                        // Past versions are registered before the target version.
                        pastVer.RegistData(holder, i_updMethod, this.WebFolder);
                        this.UpdateRegisteringProgress(progress);
                    }
                }

                this.TargetVerFileUtil.RegistData(holder, i_updMethod, this.WebFolder);
                this.UpdateRegisteringProgress(progress);

                progress.Parcentage = PERCENTAGE_START_REGIST_RULE_INFO;
                ProgressState.Instance.UpdateRegisteringProgress(progress);

                this.RegisterRulefileInfo(holder);
                progress.Parcentage = PERCENTAGE_START_REGIST_FAMILY_KIND;
                ProgressState.Instance.UpdateRegisteringProgress(progress);

                this.RegisterFirmFamilyKind(holder);
                progress.Parcentage = PERCENTAGE_START_COMPARISION_FIRM_TYPE;
                ProgressState.Instance.UpdateRegisteringProgress(progress);

                this.RegisterOutFirmTypeInfo(holder);
                // Delivery checks run after all data is in the holder and before it is saved.
                this.PastVerFileUtil?.ToList().ForEach(u => u.CheckDelivery(i_provider));
                this.TargetVerFileUtil.CheckDelivery(i_provider);
       
                s_logger.Info("***** [Start] DB Save");
                holder.Save(baseSetIds, addSetIds, firmGroupIds);
                s_logger.Info("***** [End] DB Save");

                progress.Parcentage = PERCENTAGE_END_REGIST;
                ProgressState.Instance.UpdateRegisteringProgress(progress);
                s_logger.Info("********** [End] RegisterFirmInfo");

                s_logger.Info("Target and past version info registered successfully.");

            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in registerFirmInfo.");
                throw;
            }
        }

        /// <summary>
        /// Get Base Id List.
        /// </summary>
        /// <returns>Base Id List.</returns>
        private IEnumerable<long> GetBaseSetIds()
        {
            List<long> result = new List<long>();
            if (this.PastVerFileUtil != null)
            {
                result.AddRange(this.PastVerFileUtil.Select(pastVer => pastVer.FirmData.BasesetInfo.BaseSetId));
            }

            result.Add(this.TargetVerFileUtil.FirmData.BasesetInfo.BaseSetId);
            return result;
        }

        /// <summary>
        /// Get Add Set Id List.
        /// </summary>
        /// <returns>Add Set Id List.</returns>
        private IEnumerable<long> GetAddSetIds()
        {
            List<long> result = new List<long>();

            if (this.PastVerFileUtil != null)
            {
                result = this.PastVerFileUtil.SelectMany(pastVer => pastVer.FirmData.BasesetInfo.AdditionaSetList.Select(addSet => addSet.AdditionalSetId)).ToList();
            }

            result.AddRange(this.TargetVerFileUtil.FirmData.BasesetInfo.AdditionaSetList.Select(addSet => addSet.AdditionalSetId));
            return result;
        }

        /// <summary>
        /// Reading rule file and checking.
        /// </summary>
        /// <param name="i_provider">CdsServiceProvider class.</param>
        /// <remarks>Private method of this class.</remarks>
        private void ReadRuleFile(CdsServiceProvider i_provider)
        {
            string[] allLine = this.GetRuleFileAllLines();
            this.ExecuteRuleFileProcess(allLine, i_provider);
        }

        /// <summary>
        /// Get all lines in Rule file.
        /// </summary>
        /// <returns>All lines.</returns>
        private string[] GetRuleFileAllLines()
        {
            IEnumerable<string> ruleFiles = FirmFileUtil.GetFiles(this.TempFolder, ".csv");
            string[] allLine;

            // Exactly one .csv file must be in the temp folder, or the upload is rejected.
            if (ruleFiles.Count() != 1)
            {
                var error = string.Format("[format] Number of rule files are not : {0}", NUM_OF_RULE_FILES);
                s_logger.Error(error);
                throw new CdsException("E", 50724865, error);
            }

            allLine = FirmFileUtil.GetAllLines(ruleFiles.First());

            if (allLine == null)
            {
                s_logger.Error("[format] Rule file is empty.");
                throw new CdsException("E", 50724866, "[format] Rule file is empty.");
            }

            return allLine;
        }

        /// <summary>
        /// Executing rule file process.
        /// </summary>
        /// <param name="i_ruleFileDatas">rule file data to be read.</param>
        /// <param name="i_provider">CdsServiceProvider class.</param>
        private void ExecuteRuleFileProcess(string[] i_ruleFileDatas, CdsServiceProvider i_provider)
        {
            SubRuleInfoCreatorManager subRuleInfoCreatorManager = new SubRuleInfoCreatorManager(i_ruleFileDatas, i_provider);

            subRuleInfoCreatorManager.Execute();

            this.ForwardCompatibleFlag = subRuleInfoCreatorManager.GetForwardCompatibleFlag();
            this.RuleInfo.FormatVersion = subRuleInfoCreatorManager.GetFormatVersion();
            var ruleFileTable = subRuleInfoCreatorManager.GetRuleFileTable();

            var majorVersion = this.GetMajorVersion();
            // Format versions other than 1.x and 2.x parse without error but fill no rule info, so
            // later steps find it null.
            if (majorVersion == 1)
            {
                this.ExecuteRuleFileProcess1X(this.RemoveFormatVersionLine(i_ruleFileDatas));
            }
            else if (majorVersion == 2)
            {
                this.ExecuteRuleFileProcess2X(ruleFileTable);
            }
        }

        /// <summary>
        /// Format version line in Rule file.
        /// </summary>
        /// <param name="i_allLine">ruleFile all lines.</param>
        /// <returns>Removed ruleFile all lines.</returns>
        private string[] RemoveFormatVersionLine(string[] i_allLine)
        {
            List<string> ruleFileList = i_allLine.ToList();
            // Only a first line whose first item is RULEFILE_FORMAT is dropped; any other first
            // line is kept.
            if (FirmFileUtil.GetLineItemList(ruleFileList[0], ",")[0] == STR_HEAD_RULEFILE_FORMAT)
            {
                ruleFileList.RemoveAt(0);
            }

            return ruleFileList.ToArray();
        }

        /// <summary>
        /// Get major version of rule file.
        /// </summary>
        /// <returns>MajorVersion.</returns>
        private int GetMajorVersion()
        {
            // The major version is the text before the first dot; "2.1" gives 2, and text that is
            // not a number throws a FormatException.
            return int.Parse(this.RuleInfo.FormatVersion.Split('.')[0]);
        }

        private void ExecuteRuleFileProcess1X(string[] i_ruleFileDatas)
        {
            this.TargetVersionRuleInfo = null;
            this.PastVersionRuleInfoList = new List<PastVerRuleInfo>();
            this.OutTypeInfo = new OutFirmTypeInfo();

            // Data for storing the names of the additional sets included in the firmware of the target version.
            List<string> diffFirmSetIdList;

            int rowIndex = 0;

            //// Seperator Line
            if (this.CheckSeparatorLine(i_ruleFileDatas[rowIndex++], SEPARATOR_TYPE_DOUBLE) == false)
            {
                var error = string.Format(
                    "[format] seperator({0}) line invalid at line : {1}",
                    SEPARATOR_TYPE_DOUBLE,
                    rowIndex);

                s_logger.Error(error);
                throw new CdsException("E", 50724867, error);
            }

            string lineHeader = this.GetLineHeaderInfo(i_ruleFileDatas[rowIndex]);
            //// Check if STR_HEAD_TARGET_VERSION
            try
            {
                if (lineHeader.Equals(STR_HEAD_TARGET_VERSION) == false)
                {
                    var error = string.Format(
                        "[format] Line header not equals to : {0} at line : {1}",
                        STR_HEAD_TARGET_VERSION,
                        rowIndex);

                    s_logger.Error(error);
                    throw new CdsException("E", 50724872, error);
                }
            }
            catch (CdsException)
            {
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(83886080));
                throw new CdsException("E", 83886080, e);
            }

            //// ----- Target Version Folder Reading -----
            // Create place to store the list of additional set names [ diffFirmSetId ] .
            diffFirmSetIdList = new List<string>();
            //// Target Version folder input processing
            this.TargetVersionRuleInfo = this.CheckTargetPastVerFolderInfo(
                STR_HEAD_TARGET_VERSION,
                i_ruleFileDatas,
                ref rowIndex,
                ref diffFirmSetIdList);

            this.CheckTargetVersionFolderInfo(
                rowIndex,
                i_ruleFileDatas,
                lineHeader,
                diffFirmSetIdList);
        }

        private void CheckTargetVersionFolderInfo(
            int i_rowIndex,
            string[] i_ruleFileDatas,
            string i_lineHeader,
            List<string> i_diffFirmSetIdList)
        {
            int rowIndex = i_rowIndex;
            string lineHeader = i_lineHeader;
            List<string> diffFirmSetIdList = i_diffFirmSetIdList;

            // Each round reads one "##" separator and then either a PAST_VERSION block, which
            // loops again, or the OUT_TYPE_DATE block, which ends the file.
            while (true)
            {
                //// Seperator Line
                if (rowIndex >= i_ruleFileDatas.Length || this.CheckSeparatorLine(i_ruleFileDatas[rowIndex++], SEPARATOR_TYPE_DOUBLE) == false)
                {
                    var error = string.Format(
                        "[format] seperator({0}) line invalid at line : {1}",
                        SEPARATOR_TYPE_DOUBLE,
                        rowIndex);

                    s_logger.Error(error);
                    throw new CdsException("E", 50724867, error);
                }

                // A separator at the end of the file is an error, because the file must end with
                // out-firm-type data.
                if (rowIndex >= i_ruleFileDatas.Length)
                {
                    var error = string.Format(
                        "[format] past version/out firm type info does not exist at line : {0}",
                        rowIndex);

                    s_logger.Error(error);
                    throw new CdsException("E", 50724873, error);
                }

                lineHeader = this.GetLineHeaderInfo(i_ruleFileDatas[rowIndex]);

                try
                {
                    if (lineHeader.Equals(STR_HEAD_PAST_VERSION))
                    {
                        this.PastVersionRuleInfoList.Add((PastVerRuleInfo)this.CheckTargetPastVerFolderInfo(
                            STR_HEAD_PAST_VERSION,
                            i_ruleFileDatas,
                            ref rowIndex,
                            ref diffFirmSetIdList));
                    }
                    else if (lineHeader.Equals(STR_HEAD_OUT_TYPE_DATE))
                    {
                        this.OutTypeInfo = this.CheckOutFirmTypeInfo(i_ruleFileDatas, ref rowIndex);

                        break;
                    }
                    else
                    {
                        var error = string.Format(
                            "[format] Line header is not [{0}] or [{1}] at line: {2}",
                            STR_HEAD_PAST_VERSION,
                            STR_HEAD_OUT_TYPE_DATE,
                            rowIndex);

                        s_logger.Error(error);
                        throw new CdsException("E", 50724873, error);
                    }
                }
                catch (CdsException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    s_logger.Error(e, CommonUtil.FindErrMessage(83886080));
                    throw new CdsException("E", 83886080, e);
                }
            }
        }

        private void ExecuteRuleFileProcess2X(Dictionary<int, List<string[]>> i_ruleFileTable)
        {
            MainRuleInfoCreatorManager mainRuleInfoCreatorManager = new MainRuleInfoCreatorManager(i_ruleFileTable, this.TempFolder);
            mainRuleInfoCreatorManager.Execute();

            this.TargetVersionRuleInfo = mainRuleInfoCreatorManager.GetTargetVerRule();
            this.PastVersionRuleInfoList = mainRuleInfoCreatorManager.GetPastVerRule();
            this.OutTypeInfo = mainRuleInfoCreatorManager.GetOutFirmType();

            this.RuleInfo.AllUpdateAttribute = mainRuleInfoCreatorManager.GetAllUpdateAttributeInfo();
        }

        /// <summary>
        /// Only Target Version Update process.
        /// </summary>
        /// <param name="i_verType">version type.</param>
        /// <param name="i_readDatas">rule file data to be read.</param>
        /// <param name="io_currentIndex">current index.</param>
        /// <param name="io_diffFirmSetIdList">list for keeping different firm set id.</param>
        /// <returns>TargetVerRuleInfo object.</returns>
        private TargetVerRuleInfo CheckTargetPastVerFolderInfo(
           string i_verType,
           string[] i_readDatas,
           ref int io_currentIndex,
           ref List<string> io_diffFirmSetIdList)
        {
            try
            {
                // Get Group Version
                string strGrpVersion = this.GetGroupVersion(
                    i_verType,
                    i_readDatas,
                    ref io_currentIndex);

                TargetVerRuleInfo oRuleInfo;

                if (i_verType.Equals(STR_HEAD_TARGET_VERSION))
                {
                    oRuleInfo = new TargetVerRuleInfo() { GrpVersion = strGrpVersion };
                }
                else
                {
                    // A past version must not reuse the target's group version; this relies on the
                    // target block having been read before any past block.
                    if (this.TargetVersionRuleInfo.GrpVersion.Equals(strGrpVersion))
                    {
                        var error = string.Format(
                            "[format] group version duplication with target firm, line : {0}",
                            io_currentIndex);

                        s_logger.Error(error);
                        throw new CdsException("E", 50724868, error);
                    }
                    else if (this.PastVersionRuleInfoList.Any(r => r.GrpVersion == strGrpVersion))
                    {
                        var error = string.Format(
                            "[format] group version duplication with past version, line : {0}",
                            io_currentIndex);

                        s_logger.Error(error);
                        throw new CdsException("E", 50724868, error);
                    }

                    oRuleInfo = new PastVerRuleInfo() { GrpVersion = strGrpVersion };

                    // Get Remote Update Flag
                    ((PastVerRuleInfo)oRuleInfo).UpdateFlag = this.GetRemoteUpdateFlag(
                        i_readDatas,
                        ref io_currentIndex);
                }

                // Get Sepalator(# Segment)
                this.ReadSeperatorLine(i_readDatas, ref io_currentIndex);

                // Blank lines between the "#" separator and the BASE_DIR line are skipped.
                while (io_currentIndex < i_readDatas.Length)
                {
                    if (i_readDatas[io_currentIndex].Length == 0)
                    {
                        ++io_currentIndex;
                    }
                    else
                    {
                        break;
                    }
                }

                // Set List (Store Set Ids in this version.)
                List<string> thisFirmSetIdList = new List<string>();

                // BaseSet Folder Path
                if (io_currentIndex >= i_readDatas.Length)
                {
                    var error = string.Format(
                        "[format] Base Set Folder info does not exist at line : {0}",
                        io_currentIndex);

                    s_logger.Error(error);
                    throw new CdsException("E", 50724869, error);
                }

                oRuleInfo.BaseSetInfo = this.CheckFldPathInfoLine(
                    i_readDatas[io_currentIndex++],
                    STR_HEAD_BASE_DIRECTORY,
                    io_diffFirmSetIdList,
                    ref thisFirmSetIdList);

                if (oRuleInfo.BaseSetInfo == null)
                {
                    throw new CdsException("E", 50724869,
                        string.Format("[ format ] Base Set Folder info does not exist at line: {0}",
                        io_currentIndex));
                }

                // AddSet Folder Path List
                oRuleInfo.AddSetInfo.AddRange(this.GetAddSetFolderPathList(
                    i_readDatas,
                    ref io_currentIndex,
                    ref io_diffFirmSetIdList,
                    ref thisFirmSetIdList));

                // Sum
                io_diffFirmSetIdList.AddRange(thisFirmSetIdList);

                return oRuleInfo;
            }
            catch (CdsException)
            {
                s_logger.Error("[format] Base Set Folder info invalid at line : {0}", io_currentIndex);
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Get Group Version.
        /// </summary>
        /// <param name="i_verType">Version type.</param>
        /// <param name="i_readDatas">Rule file contents.</param>
        /// <param name="io_currentIndex">Current index.</param>
        /// <returns>Group Version.</returns>
        private string GetGroupVersion(
            string i_verType, 
            string[] i_readDatas, 
            ref int io_currentIndex)
        {
            if (io_currentIndex >= i_readDatas.Length)
            {
                var error = string.Format(
                        "[format] version info does not exist at line : {0}",
                        io_currentIndex);

                s_logger.Error(error);
                throw new CdsException("E", 50724868, error);
            }

            string strGrpVersion = this.CheckFirmGroupVersionLine(i_readDatas[io_currentIndex++], i_verType);
            if (strGrpVersion == null)
            {
                var error = string.Format(
                        "[format] version info invalid at line : {0}",
                        io_currentIndex);

                s_logger.Error(error);
                throw new CdsException("E", 50724868, error);
            }

            return strGrpVersion;
        }

        /// <summary>
        /// Get Remote Update Flag.
        /// </summary>
        /// <param name="i_readDatas">Rule file contents.</param>
        /// <param name="io_currentIndex">Current index.</param>
        /// <returns>Remote update flag.</returns>
        private bool GetRemoteUpdateFlag(string[] i_readDatas, ref int io_currentIndex)
        {
            if (io_currentIndex >= i_readDatas.Length)
            {
                var error = string.Format(
                        "[format] Remote update flag info does not exist at line : {0}",
                        io_currentIndex);

                s_logger.Error(error);
                throw new CdsException("E", 50724869, error);
            }

            int remoteUpdMethod = this.CheckRemoteUpdateFlagLine(i_readDatas[io_currentIndex++]);
            if (remoteUpdMethod == REMOTE_UPDATE_FLAG_INVALID)
            {
                var error = string.Format(
                        "[format] Remote update flag info invalid at line : {0}",
                        io_currentIndex);

                s_logger.Error(error);
                throw new CdsException("E", 50724869, error);
            }

            // Only 1 maps to true; 0 is the one other value that gets this far.
            return remoteUpdMethod == REMOTE_UPDATE_FLAG_ON;
        }

        /// <summary>
        /// Read seperator line.
        /// </summary>
        /// <param name="i_readDatas">Rule file contents.</param>
        /// <param name="io_currentIndex">Current index.</param>
        private void ReadSeperatorLine(
            string[] i_readDatas, 
            ref int io_currentIndex)
        {
            if (io_currentIndex >= i_readDatas.Length)
            {
                var error = string.Format(
                        "[format] Seperator({0}) does not exist at line : {1}",
                        SEPARATOR_TYPE_SINGLE,
                        io_currentIndex);

                s_logger.Error(error);
                throw new CdsException("E", 50724867, error);
            }

            if (this.CheckSeparatorLine(i_readDatas[io_currentIndex++], SEPARATOR_TYPE_SINGLE) == false)
            {
                var error = string.Format(
                        "[format] seperator({0}) line invalid at line : {1}",
                        SEPARATOR_TYPE_SINGLE,
                        io_currentIndex);

                s_logger.Error(error);
                throw new CdsException("E", 50724867, error);
            }
        }

        /// <summary>
        /// Get AddSet Folder Path List.
        /// </summary>
        /// <remarks>
        /// The code from "['#' row] to ['##' row]" is checked.
        /// It must be folder that 'ADD_DIR' show.
        /// </remarks>
        /// <param name="i_readDatas">Rule file contents.</param>
        /// <param name="io_currentIndex">Current index.</param>
        /// <param name="io_diffFirmSetIdList">Different firm set id list.</param>
        /// <param name="i_thisFirmSetIdList">List that is setId in tagert and past version.</param>
        /// <returns>Folder path list.</returns>
        private List<PathSetId> GetAddSetFolderPathList(
            string[] i_readDatas,
            ref int io_currentIndex,
            ref List<string> io_diffFirmSetIdList,
            ref List<string> i_thisFirmSetIdList)
        {
            List<PathSetId> io_retObjList = new List<PathSetId>();

            while (i_readDatas.Length > io_currentIndex)
            {
                // Empty
                if (i_readDatas[io_currentIndex].Length == 0)
                {
                    ++io_currentIndex;

                    continue;
                }

                // A "##" line ends the block; it is left unread so the caller can check it as the
                // separator before the next block.
                if (this.CheckSeparatorLine(i_readDatas[io_currentIndex], SEPARATOR_TYPE_DOUBLE))
                {
                    break; // End of Target/PastVersion block.
                }

                var pathSetObj = this.CheckFldPathInfoLine(
                    i_readDatas[io_currentIndex++],
                    STR_HEAD_ADD_DIRECTORY,
                    io_diffFirmSetIdList,
                    ref i_thisFirmSetIdList);

                if (pathSetObj == null)
                {
                    var error = string.Format(
                        "[format] Add Set Folder info invalid at line : {0}",
                        io_currentIndex);

                    s_logger.Error(error);
                    throw new CdsException("E", 50724870, error);
                }
                else
                {
                    io_retObjList.Add(pathSetObj);
                }
            }

            return io_retObjList;
        }

        /// <summary>
        /// Reading BaseAdd version file.
        /// </summary>
        /// <param name="i_versionFileUtil">Version file util.</param>
        /// <param name="i_targetVerRuleInfo">Rule file info.</param>
        /// <param name="io_oCheckedDataBandList">Databand duplication check list.</param>
        private void ReadBaseAddVersionFile(
            VersionFileUtil i_versionFileUtil,
            TargetVerRuleInfo i_targetVerRuleInfo,
            ref List<DeviceProduct> io_oCheckedDataBandList)
        {
            // Cancellation is checked before each set is read; it ends the upload with a
            // warning-level exception.
            if (this.ImportCanceled)
            {
                s_logger.Info("To detect the cancellation.[ReadBaseSetVersionFile]");
                throw new CdsException("W", 50528271);
            }
            i_versionFileUtil.CheckBasesetVersionFile(
                i_targetVerRuleInfo.GrpVersion,
                i_targetVerRuleInfo.BaseSetInfo.SetId,
                i_targetVerRuleInfo.BaseSetInfo.Path,
                ref io_oCheckedDataBandList);

            // Additional Set processing
            if (i_targetVerRuleInfo.AddSetInfo == null || i_targetVerRuleInfo.AddSetInfo.Count == 0)
            {
                return;
            }

            foreach (PathSetId obj in i_targetVerRuleInfo.AddSetInfo)
            {
                if (this.ImportCanceled)
                {
                    s_logger.Info("To detect the cancellation.[ReadAddSetVersionFile]");
                    throw new CdsException("W", 50528271);
                }
                i_versionFileUtil.CheckAddsetVersionFile(
                    obj.SetId,
                    obj.Path);
            }
        }

        /// <summary>
        /// Checking seperator line.
        /// </summary>
        /// <param name="i_lineData">Rule file contents [ 1 line].</param>
        /// <param name="i_seperator">Seperator.</param>
        /// <returns>Check result.</returns>
        private bool CheckSeparatorLine(string i_lineData, string i_seperator)
        {
            try
            {
                // A null line throws here and is wrapped as a string operation error.
                return i_lineData.Equals(i_seperator);
            }
            catch (Exception e)
            {
                string error = "Error occurred : string operation error.";                

                s_logger.Error(e, error);
                throw new CdsException("E", 50331648, error, e);
            }
        }

        /// <summary>
        /// Checking firm group version.
        /// </summary>
        /// <param name="i_lineData">Rule file contents [ 1 line].</param>
        /// <param name="i_verType">Version type.</param>
        /// <returns>GrpVersion or null.</returns>
        private string CheckFirmGroupVersionLine(string i_lineData, string i_verType)
        {
            // Divides with ','
            string[] strArray = FirmFileUtil.GetLineItemList(i_lineData, ",");

            try
            {
                // Check what it is not divided by 2 or a Symbol was incorrect
                if ((strArray.Length != 2) ||
                    i_verType.Equals(strArray[0]) == false)
                {
                    s_logger.Error("[format] FirmGroupVersion Items Invalid.");
                    return null;
                }
            }
            catch (Exception e)
            {
                s_logger.Error(e,"Error occurred : string operation error");
                throw new CdsException("E", 50331648, "string operation error", e);
            }

            // Length Check
            if (strArray[1].Length == 0 || strArray[1].Length > MAX_GROUP_VERSION)
            {
                s_logger.Error("[format] GroupVersion length error.");
                return null;
            }

            // Format Check
            if (FirmFileUtil.CheckNumeric(strArray[1]) == false)
            {
                s_logger.Error(
                    "[format] GroupVersion not in version format : {0}",
                    strArray[1]);

                return null;
            }

            return strArray[1];
        }

        /// <summary>
        /// Get line header information in rule file.
        /// </summary>
        /// <param name="i_lineData">Rule file contents [ 1 line].</param>
        /// <returns>Line header information.</returns>
        private string GetLineHeaderInfo(string i_lineData)
        {
            try
            {
                // The header is the first comma-separated item of the line.
                return FirmFileUtil.GetLineItemList(i_lineData, ",").First();
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in getLineHeaderInfo.");
                throw;
            }
        }

        /// <summary>
        /// Checking remote update flag.
        /// </summary>
        /// <remarks>
        /// Argument specification:
        /// Target Firm  Rule file      => REMOTE_UPDATE_FLG , 1 / 0.
        /// Target Firm  Registry value => REMOTE_UPDATE_FLG , 1.
        /// Past Firm    Rule file      => REMOTE_UPDATE_FLG , 1 / 0.
        /// Past Firm    Registry value => REMOTE_UPDATE_FLG , 0.
        /// </remarks>
        /// <param name="i_lineData">Rule file contents [ 1 line].</param>
        /// <returns>Update flag value or error return value.</returns>
        private int CheckRemoteUpdateFlagLine(string i_lineData)
        {
            // Divide by ','
            string[] strArray = FirmFileUtil.GetLineItemList(i_lineData, ",");

            try
            {
                // Check what it is not divided by 2 or a Symbol was incorrect
                if ((strArray.Length != 2) ||
                    strArray[0].Equals(STR_HEAD_REMOTE_UPDATE_FLAG) == false)
                {
                    s_logger.Error("[format] Remote update flag Items Invalid.");
                    return REMOTE_UPDATE_FLAG_INVALID;
                }
            }
            catch (Exception e)
            {
                s_logger.Error(e, "Error occurred.");
                throw new CdsException("E", 50331648, "string operation error", e);
            }

            // Length Check
            if (strArray[1].Length != MAX_LEN_REMOTE_UPD_FLG)
            {
                s_logger.Error("[format] Remote update flag length error.");
                return REMOTE_UPDATE_FLAG_INVALID;
            }

            try
            {
                int nRemoteUpdMethod = int.Parse(strArray[1]);

                // Check the valid value
                if (nRemoteUpdMethod != REMOTE_UPDATE_FLAG_ON && nRemoteUpdMethod != REMOTE_UPDATE_FLAG_OFF)
                {
                    s_logger.Error("[format] Remote update flag value error : {0}", strArray[1]);
                    return REMOTE_UPDATE_FLAG_INVALID;
                }

                return nRemoteUpdMethod;
            }
            catch (Exception e)
            {
                s_logger.Error(e, "Error occurred : int convert error.");
                throw new CdsException("E", 50331648, "int convert error", e);
            }
        }

        /// <summary>
        /// Checking folder path.
        /// </summary>
        /// <param name="i_lineData">Rule file contents [ 1 line].</param>
        /// <param name="i_folderldType">Type of folder.</param>
        /// <param name="i_diffFirmSetIdList">List for keeping set id.</param>
        /// <param name="io_thisFrimSetIDList">setId in this version.</param>
        /// <returns>Folder path.</returns>
        private PathSetId CheckFldPathInfoLine(
            string i_lineData,
            string i_folderldType,
            List<string> i_diffFirmSetIdList,
            ref List<string> io_thisFrimSetIDList)
        {
            try
            {
                // Divide by ","
                string[] strArray = FirmFileUtil.GetLineItemList(i_lineData, ",");

                // Check what it is not divided by 2 or a Symbol was incorrect
                if ((strArray.Length != 2) ||
                    (strArray[0].Equals(i_folderldType) == false))
                {
                    s_logger.Error("[format] Folder path Items Invalid.");
                    return null;
                }

                // Format Check
                if (FirmFileUtil.CheckPath(strArray[1]) == false)
                {
                    s_logger.Error("[format] Folder path error : {0}", strArray[1]);
                    return null;
                }

                // It is interrupted if "/" is at the head
                // Create Set Id
                string folder = strArray[1].Trim('/');
                string setId = folder;

                int nLastIndex = folder.LastIndexOf('/');

                if (nLastIndex > 0)
                {
                    // The set ID is the last path segment; after trimming slashes a path such as
                    // "a/b/ID" yields "ID", while a single-segment path is used whole.
                    setId = folder.Substring(nLastIndex + 1);
                }

                // Check Set Id Length.
                if (setId.Length != LEN_SET_ID)
                {
                    s_logger.Error(
                        "[format] Set Id length is invalid. crrurent Len : {0} Required Len : {1}",
                        setId.Length,
                        LEN_SET_ID);

                    return null;
                }

                // SetId Check
                if (FirmFileUtil.CheckNumber(setId) == false)
                {
                    s_logger.Error(
                        "[format] Set Id is not in number format, SetId : {0}",
                        setId);

                    return null;
                }

                // Duplicate checks compare only the first 17 digits of the 20-digit set ID, so two
                // folders whose IDs differ only in the last 3 digits count as the same set.
                var setIdLeft = setId.Substring(0, LEN_BASE_ADD_SET_ID);

                // Firm Dupl Check
                if (i_folderldType.Equals(STR_HEAD_ADD_DIRECTORY))
                {
                    // It becomes duplication with existing BaseSet Id or additional Set Id or incorrect
                    if (io_thisFrimSetIDList.Contains(setIdLeft))
                    {
                        s_logger.Error(
                            "[format] BaseSet/AddSet Id: {0} exists in same firm info.",
                            setIdLeft);

                        return null;
                    }
                }

                // It becomes duplication with existing BaseSet Id or additional Set Id or incorrect
                if (i_diffFirmSetIdList.Contains(setIdLeft))
                {
                    s_logger.Error(
                        "[format] BaseSet/AddSet Id: {0} exists in different firm info.",
                        setIdLeft);

                    return null;
                }

                // Slashes become backslashes so the relative folder joins TempFolder as a Windows
                // path; the stored Path keeps this backslash form.
                folder = folder.Replace(CHAR_SLASH, CHAR_BACKSLASH);
                string wkFolder = Path.Combine(this.TempFolder, folder);

                // Existence Check
                if (CommonFileUtil.CheckDirectoryExists(wkFolder) == false)
                {
                    s_logger.Error("[format] Folder not exists : {0}", wkFolder);
                    return null;
                }

                // Sum
                io_thisFrimSetIDList.Add(setIdLeft);

                return new PathSetId() { Path = folder, SetId = setId };
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in checkFldPathInfoLine.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Checking out firm type info process.
        /// </summary>
        /// <param name="i_readDatas">Rule file contents.</param>
        /// <param name="io_curIndex">Current index.</param>
        /// <returns>Out firm type infomation.</returns>
        private OutFirmTypeInfo CheckOutFirmTypeInfo(string[] i_readDatas, ref int io_curIndex)
        {
            // Check out firm type confirm date line.
            if (io_curIndex >= i_readDatas.Length)
            {
                var errorMsg = "[format] Out firm type confirm date line Invalid.";
                s_logger.Error(errorMsg);
                throw new CdsException("E", 50724874, errorMsg);
            }

            // The confirm date line comes straight after the OUT_TYPE_DATE header line.
            OutFirmTypeInfo outFirmTypeInfo = new OutFirmTypeInfo { ConfirmDate = this.CheckOutFirmTypeConfirmTimeLine(i_readDatas[io_curIndex++]) };

            try
            {
                List<DeviceProductRegistInfo> outFirmTypeInfoList = new List<DeviceProductRegistInfo>();

                while (io_curIndex < i_readDatas.Length)
                {
                    if (i_readDatas[io_curIndex].Length == 0)
                    {
                        ++io_curIndex;
                    }
                    else
                    {
                        if (this.CheckOutFirmTypeLine(i_readDatas[io_curIndex++], ref outFirmTypeInfoList) == false)
                        {
                            var errorMsg = "[format] Out firm type data error.";
                            s_logger.Error(errorMsg);
                            throw new CdsException("E", 50724875, errorMsg);
                        }
                    }
                }

                // At least one OUT_TYPE line is required, and this block reads on to the end of
                // the file, so OUT_TYPE_DATE must be the last block.
                if (outFirmTypeInfoList.Count == 0)
                {
                    var errorMsg = "[format] Out firm type data not Exists.";
                    s_logger.Error(errorMsg);
                    throw new CdsException("E", 50724875, errorMsg);
                }

                outFirmTypeInfo.OutFirmTypeDataBandInfoList = outFirmTypeInfoList;

                return outFirmTypeInfo;
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in checkOutFirmTypeInfo.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Checking out firm type confirm time.
        /// </summary>
        /// <param name="i_lineData">Rule file contents [ 1 line].</param>
        /// <returns>Out firm type confirm time.</returns>
        private DateTime CheckOutFirmTypeConfirmTimeLine(string i_lineData)
        {
            try
            {
                // Divide by ','
                string[] strArray = FirmFileUtil.GetLineItemList(i_lineData, ",");

                // Check what it is not divided by 2
                if (strArray.Length != ITEM_COUNT_OUT_TYPE_DATE_LINE)
                {
                    var error = "[format] Out firm type confirm date line Invalid.";
                    s_logger.Error(error);
                    throw new CdsException("E", 50724874, error);
                }

                // The representation time of UTC is acquired
                return DateTime.SpecifyKind(
                    DateTime.ParseExact(strArray[1], FORMAT_OUT_FIRM_CONFIRM_TIME, System.Globalization.CultureInfo.InvariantCulture),
                    DateTimeKind.Utc);
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in checkOutFirmTypeConfirmTimeLine.");
                throw;
            }
            catch (FormatException e)
            {
                s_logger.Error("[format] OutFirmType ConfirmTime error. {0}", e.Message);
                throw new CdsException("E", 50724874, e);
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Checking out firm type line.
        /// </summary>
        /// <param name="i_lineData">Rule file contents [ 1 line].</param>
        /// <param name="io_outFirmTypeInfoList">Out firm type information list.</param>
        /// <returns>Checking result.</returns>
        private bool CheckOutFirmTypeLine(string i_lineData, ref List<DeviceProductRegistInfo> io_outFirmTypeInfoList)
        {
            try
            {
                // Divide header part and other part
                int separatorIndex = i_lineData.IndexOf(",");

                // Header(OUT_TYPE) check
                if (separatorIndex == -1)
                {
                    s_logger.Error("[format] Out firm type line header part Invalid.");
                    return false;
                }

                // Only the first comma divides the header from the rest, so the firm type list can
                // hold commas inside quotes.
                string outFirmHeader = i_lineData.Substring(0, separatorIndex).Trim();
                string outFirmOther = i_lineData.Substring(separatorIndex + 1).Trim();
                if (outFirmHeader.Equals(STR_HEAD_OUT_TYPE) == false)
                {
                    s_logger.Error(
                        "[format] Out firm type line header is not Equal to : {0}",
                        STR_HEAD_OUT_TYPE);
                    return false;
                }

                // Divide other section part(Databand info part and out firm type info part list).
                separatorIndex = outFirmOther.IndexOf(",");

                // Check if it's in two parts
                if (separatorIndex == -1)
                {
                    s_logger.Error("[format] Out firm type line data part Invalid.");
                    return false;
                }

                string dataBand = outFirmOther.Substring(0, separatorIndex).Trim();
                // The list part is not trimmed here, so a leading space comes before an opening
                // quote and the unquoted path is taken.
                string outFirmList = outFirmOther.Substring(separatorIndex + 1);

                // Check data band part.
                string[] dateBandArray = FirmFileUtil.GetLineItemList(dataBand, "-");

                // Check if it's in two parts
                if (dateBandArray.Length != 2)
                {
                    s_logger.Error("[format] Model DataBand info error.");
                    return false;
                }
                else
                {
                    if (DeviceProductUtil.CheckDataBandFormat(dateBandArray[0], dateBandArray[1]) == false)
                    {
                        s_logger.Error("[format] Model DataBand format error.");
                        return false;
                    }
                }

                // data band duplication check.
                DeviceProductRegistInfo devRegInfo = new DeviceProductRegistInfo
                                                         {
                                                             DeviceProductInfo = new DeviceProduct
                                                             {
                                                                 DeviceProductCode = dateBandArray[0],
                                                                 DataBandFrom = dateBandArray[0],
                                                                 DataBandTo = dateBandArray[1],
                                                             }
                                                         };

                var devProInfoList = DeviceProductRegistInfo.GetDeviceProductInfoList(io_outFirmTypeInfoList);                
                if (devProInfoList == null)
                {
                    s_logger.Error("Error occurred oDevProInfoList is null.");
                    return false;
                }

                // A new band must not overlap any band already read from an earlier OUT_TYPE line
                // in the file.
                if (DeviceProductUtil.CheckDataBandDuplicationForList(devProInfoList, devRegInfo.DeviceProductInfo) != 0)
                {
                    s_logger.Error("[format] Model DataBand Duplication error.");
                    return false;
                }

                // check out firm type info.
                List<string> outFirmTypeInfo = this.GetOutFirmTypeInfo(outFirmList);
                if (outFirmTypeInfo == null)
                {
                    s_logger.Error("[format] Out firm type info error.");
                    return false;
                }

                var outFirmTypeTable = new Dictionary<ComparisionFirmTypeKind, List<string>>()
                                       {
                                           { ComparisionFirmTypeKind.OutTypeDataBand, outFirmTypeInfo }
                                       };

                devRegInfo.OutFirmTypeTable = outFirmTypeTable;
                io_outFirmTypeInfoList.Add(devRegInfo);
                return true;
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in checkOutFirmTypeLine.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Get outFirmType info.
        /// </summary>
        /// <param name="i_outFirmTypeInfo">Rule file contents.</param>
        /// <returns>Out firm type info.</returns>
        private List<string> GetOutFirmTypeInfo(string i_outFirmTypeInfo)
        {
            try
            {
                List<string> outFirmTypeList = new List<string>();

                // Divide by '"'
                if (i_outFirmTypeInfo.StartsWith("\""))
                {
                    // A quoted list must close with its only other quote as the last character;
                    // "\"A,B\"" passes, while "\"A\"B" fails.
                    if (i_outFirmTypeInfo.IndexOf("\"", 1) != i_outFirmTypeInfo.Length - 1)
                    {
                        s_logger.Error("[format] OutFirmType info Error, [\"] position error.");
                        return null;
                    }

                    i_outFirmTypeInfo = i_outFirmTypeInfo.Trim('\"');
                }
                else
                {
                    // Without quotes a comma cannot appear, so an unquoted value holds at most one
                    // firm type.
                    if (i_outFirmTypeInfo.IndexOf(",") != -1)
                    {
                        s_logger.Error("[format] OutFirmType info Error, [\"] missing error.");
                        return null;
                    }
                }

                // Divide by ','
                string[] outFirmTypeArray = FirmFileUtil.GetLineItemList(i_outFirmTypeInfo, ",");

                // An empty list is allowed and gives a band with no out firm types.
                if (outFirmTypeArray.Length == 1 && string.IsNullOrEmpty(outFirmTypeArray[0]))
                {
                    return outFirmTypeList;
                }

                foreach (string strOutFirmType in outFirmTypeArray)
                {
                    // check format
                    if (this.CheckOutFirmTypeFormat(strOutFirmType) == false)
                    {
                        s_logger.Error("[format] OutFirmType Format Error.");
                        return null;
                    }

                    if (outFirmTypeList.Contains(strOutFirmType))
                    {
                        s_logger.Error("[format] OutFirmType Duplicate Error.");
                        return null;
                    }

                    outFirmTypeList.Add(strOutFirmType);
                }

                return outFirmTypeList;
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in getOutFirmTypeInfo.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// check out firm type's format
        /// charater and length.
        /// </summary>
        /// <param name="i_outFirmType">Rule file contents.</param>
        /// <returns>Check result.</returns>
        private bool CheckOutFirmTypeFormat(string i_outFirmType)
        {
            // Length Check
            if (i_outFirmType.Length == 0 || i_outFirmType.Length > MAX_FIRM_TYPE)
            {
                s_logger.Error("[format] OutFirmType length error.");
                return false;
            }

            try
            {
                if (FirmFileUtil.CheckAscii(i_outFirmType) == false)
                {
                    s_logger.Error("[format] OutFirmType is not in ASCII.");
                    return false;
                }

                return true;
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred FileUtil.CheckAscii() error.");
                throw;
            }
        }

        /// <summary>
        /// Check data band compatibility.
        /// </summary>
        /// <param name="i_checkedDataBandList">Current checked data band list.</param>
        private void CheckDataBandCompatibility(List<DeviceProduct> i_checkedDataBandList)
        {
            var majorVersion = this.GetMajorVersion();

            if (majorVersion == 1)
            {
                this.CheckDataBandCompatibilityCommon(i_checkedDataBandList, this.OutTypeInfo.OutFirmTypeDataBandInfoList, ComparisionFirmTypeKind.OutTypeDataBand);
            }
            else if (majorVersion == 2)
            {
                this.CheckDataBand2X(i_checkedDataBandList);
            }
        }

        /// <summary>
        /// Check data band compatibility common.
        /// </summary>
        /// <param name="i_checkedDataBandList">Current checked data band list.</param>
        /// <param name="i_devProRegInfoList">A device product list.</param>
        /// <param name="i_firmTypeKind">Firm type kind to register.</param>
        private void CheckDataBandCompatibilityCommon(
            List<DeviceProduct> i_checkedDataBandList,
            IEnumerable<DeviceProductRegistInfo> i_devProRegInfoList,
            ComparisionFirmTypeKind i_firmTypeKind)
        {
            // check count
            if (i_checkedDataBandList.Count != i_devProRegInfoList.Count())
            {
                string error = "[format] Databand info count not same in Out Firm Type info and Version Files.";
                s_logger.Error(error);

                long messageKey;
                // Every kind passed here has an entry in the table, so the message key is always
                // found.
                this.KEY_OUT_FTK_LIST_FOR_DATABAND_CHECK.TryGetValue(i_firmTypeKind, out messageKey);
                throw new CdsException("E", messageKey, error);
            }

            try
            {
                var devProInfoList = DeviceProductRegistInfo.GetDeviceProductInfoList(i_devProRegInfoList);

                if (devProInfoList == null)
                {
                    string error = "devProInfoList is null.";
                    s_logger.Error(error);

                    throw new CdsException("E", 50331648, error);
                }

                // Every data band read from the version files must match exactly one out-firm-type
                // entry; a result other than 1 means it was not found or did not match.
                var devProduct = i_checkedDataBandList.FirstOrDefault(d => DeviceProductUtil.CheckDataBandDuplicationForList(devProInfoList, d) != 1);

                // if not include
                if (devProduct != null)
                {
                    string error = "[format] Databand does not exist or range not same in Out Firm Type info, DataBand start : " + devProduct.DataBandFrom + " end : " + devProduct.DataBandTo;
                    s_logger.Error(error);

                    // Out Firm Type DataBand not match
                    long messageKey;
                    this.KEY_OUT_FTK_LIST_FOR_DATABAND_CHECK.TryGetValue(i_firmTypeKind, out messageKey);
                    throw new CdsException("E", messageKey, error);
                }
            }
            catch (CdsException)
            {
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        private void CheckDataBand2X(List<DeviceProduct> i_checkedDataBandList)
        {
            foreach (var outFtkKey in this.KEY_OUT_FTK_LIST_FOR_DATABAND_CHECK.Keys)
            {
                // In format 2 each data-band kind is checked only against entries that carry that
                // kind; a kind with no entries is skipped and no count check is made for it.
                var targetOutFirmTypeInfos = this.OutTypeInfo.OutFirmTypeDataBandInfoList.Where(o => o.OutFirmTypeTable.ContainsKey(outFtkKey)).ToArray();
                if (targetOutFirmTypeInfos.Any())
                {
                    this.CheckDataBandCompatibilityCommon(i_checkedDataBandList, targetOutFirmTypeInfos, outFtkKey);
                }
            }
        }

        /// <summary>
        /// Registering rulefile info.
        /// </summary>
        /// <param name="i_holder">A holder of CdsSevice.</param>
        private void RegisterRulefileInfo(CdsServiceHolder i_holder)
        {
            try
            {
                FirmRulefileCreator firmRulefileCreator = new FirmRulefileCreator(i_holder, this.RuleInfo.AllUpdateAttribute, this.RuleInfo.FormatVersion, this.OutTypeInfo.ConfirmDate);

                // Rule file entries are listed with past versions first and the target last; when
                // there are no past versions only the target entry is added.
                List<RuleFile> ruleFileList = this.PastVerFileUtil?.Select(pastVer => firmRulefileCreator.Create(pastVer))?.ToList();
                if (ruleFileList == null)
                {
                    ruleFileList = new List<RuleFile>();
                }

                ruleFileList.Add(firmRulefileCreator.Create(this.TargetVerFileUtil));

                FirmRegistUtil.RegistRulefileInfo(i_holder, ruleFileList);
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in registerRulefileInfo.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Registering firm family kind.
        /// </summary>
        /// <param name="i_holder">A holder of CdsSevice.</param>
        private void RegisterFirmFamilyKind(CdsServiceHolder i_holder)
        {
            if (this.ContentsListFile.FirmKindWarnResult.IsDisplay == false)
            {
                return;
            }

            try
            {
                // A family kind is registered only when the target is new, updated, or
                // NotChangeDataBandOnly.
                if ((this.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.New) ||
                    (this.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.Update) ||
                    (this.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.NotChangeDataBandOnly))
                {
                    FirmFamilyKind firmFamilyKind = new FirmFamilyKind
                        {
                            BaseSetId = this.TargetVerFileUtil.FirmData.BasesetInfo.BaseSetId,
                            FamilyAttribute = this.ContentsListFile.FirmKindWarnResult.TargetFirmKindInfo.FamilyAttribute,
                            FirmVersion = this.ContentsListFile.FirmKindWarnResult.TargetFirmKindInfo.FirmVersion
                        };

                    FirmRegistUtil.RegistFirmFamilyKind(i_holder, firmFamilyKind);
                }
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Registering out firm type info.
        /// </summary>
        /// <param name="i_holder">A holder of CdsSevice.</param>
        private void RegisterOutFirmTypeInfo(CdsServiceHolder i_holder)
        {
            List<DeviceProduct> deviceProductList = new List<DeviceProduct>();
            List<ComparisonFirmTypeOption> firmTypeList = new List<ComparisonFirmTypeOption>();

            RulefileRegisterDecision rulefileRegisterDecision = new RulefileRegisterDecision
                                                                    {
                                                                        RulefileFormatVersion = this.RuleInfo.FormatVersion,
                                                                        ExportTime = this.OutTypeInfo.ConfirmDate
                                                                    };

            try
            {
                DeviceProductRulefileCreator deviceProductRulefileCreator = new DeviceProductRulefileCreator(i_holder, rulefileRegisterDecision);
                foreach (var outFirmTypeInfo in this.OutTypeInfo.OutFirmTypeDataBandInfoList)
                {
                    DeviceProduct deviceProduct;
                    ComparisonFirmTypeOption[] firmTypeOption;
                    deviceProductRulefileCreator.Create(i_holder, outFirmTypeInfo, out deviceProduct, out firmTypeOption);
                    deviceProductList.Add(deviceProduct);
                    firmTypeList.AddRange(firmTypeOption);

                    // The flag only ever turns on here; once any data band needs an update it
                    // stays true.
                    this.NeedToRuleFileInfoUpdate |= deviceProductRulefileCreator.NeedToUpdate;
                }

                this.OutputOutFirmTypeLog(deviceProductList, firmTypeList);
                var firmTypeKindList = deviceProductRulefileCreator.GetFirmTypeKindList();

                FirmRegistUtil.RegistOutFirmTypeInfo(i_holder, firmTypeList, firmTypeKindList);
                FirmRegistUtil.UpdateDeviceProduct(i_holder, deviceProductList.ToArray());
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in registerOutFirmTypeInfo.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// To output the registered content to the log.
        /// </summary>
        /// <param name="i_deviceProductList">Device product list.</param>
        /// <param name="i_comparisionFirmTypeList">Comparision firm type list.</param>
        private void OutputOutFirmTypeLog(
            List<DeviceProduct> i_deviceProductList,
            List<ComparisonFirmTypeOption> i_comparisionFirmTypeList)
        {
            s_logger.Info("-------(Out firm type info for register) Start-------");
            s_logger.Info("DeviecProductCode,DataBandStart,DataBandEnd,OutFirmType");

            // If either list is empty, only the start and end lines are logged.
            if (i_deviceProductList == null || i_deviceProductList.Count == 0 || i_comparisionFirmTypeList == null || i_comparisionFirmTypeList.Count == 0)
            {
                s_logger.Info("-------(Out firm type info for register) End-------");
                return;
            }

            foreach (var devProduct in i_deviceProductList)
            {
                var compatibilities = this.ExtractComparisionFirmType(i_comparisionFirmTypeList, devProduct);

                // Get log prefix.
                var prefix = devProduct.DeviceProductCode + ","
                    + devProduct.DataBandFrom + ","
                    + devProduct.DataBandTo + ",";

                foreach (var kind in compatibilities.Keys)
                {
                    var values = compatibilities[kind];
                    string header;
                    // A kind not in the header table logs an empty header.
                    this.FirmTypeKindLogHeader.TryGetValue(kind, out header);

                    StringBuilder outFtkCodes = new StringBuilder();
                    values.ForEach(comparisionFirmType => outFtkCodes.Append("," + comparisionFirmType));
                    s_logger.Info("$$$,{0}{1}{2}", prefix, header, outFtkCodes.ToString());
                }
            }

            s_logger.Info("-------(Out firm type info for register) End-------");
        }

        private Dictionary<ComparisionFirmTypeKind, List<string>> ExtractComparisionFirmType(List<ComparisonFirmTypeOption> i_comparisionFirmTypeList, DeviceProduct i_deviceProduct)
        {
            var outFtkDict = new Dictionary<ComparisionFirmTypeKind, List<string>>();

            // Firm types are grouped by product code alone, so two bands that share a code share
            // one set of log lines.
            foreach (var outFtk in i_comparisionFirmTypeList.Where(c => c.DeviceProductCode == i_deviceProduct.DeviceProductCode))
            {
                if (!outFtkDict.ContainsKey(outFtk.FirmTypeKind))
                {
                    outFtkDict[outFtk.FirmTypeKind] = new List<string>();
                }

                outFtkDict[outFtk.FirmTypeKind].Add(outFtk.FirmType);
            }

            return outFtkDict;
        }

        private IEnumerable<RuleInfoData> GetRuleInfoList()
        {
            List<RuleInfoData> ret = new List<RuleInfoData>();

            // The target version always gets update flag true; past versions keep the flag from
            // their rule file.
            var targetData = new RuleInfoData
                                 {
                                     FirmGroupVersion = this.TargetVersionRuleInfo.GrpVersion,
                                     UpdateFlag = true
                                 };

            ret.Add(targetData);

            if (this.PastVersionRuleInfoList != null)
            {
                ret.AddRange(this.PastVersionRuleInfoList.Select(data => new RuleInfoData
                {
                    FirmGroupVersion = data.GrpVersion,
                    UpdateFlag = data.UpdateFlag
                }));
            }

            return ret;
        }

        private IEnumerable<long> GetBaseSetIDListForDatabandUpdate()
        {
            try
            {
                List<long> ret = new List<long>();
                // A base set gets a data-band update only when it is new, updated, or
                // CahngeDataBandOnly; other versions are left out.
                if ((this.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.New) ||
                    (this.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.Update) ||
                    (this.TargetVerFileUtil.RegistInfoChangeType == VersionFileUtil.ChangeType.CahngeDataBandOnly))
                {
                    ret.Add(this.TargetVerFileUtil.FirmData.BasesetInfo.BaseSetId);
                }

                if (this.PastVerFileUtil != null)
                {
                    var targetPastVerFileUtilList = this.PastVerFileUtil.Where(pastVerFile => (
                            (pastVerFile.RegistInfoChangeType == VersionFileUtil.ChangeType.New) ||
                            (pastVerFile.RegistInfoChangeType == VersionFileUtil.ChangeType.Update) ||
                            (pastVerFile.RegistInfoChangeType == VersionFileUtil.ChangeType.CahngeDataBandOnly))).ToList();

                    ret.AddRange(targetPastVerFileUtilList.Select(data => data.FirmData.BasesetInfo.BaseSetId));
                }

                ret.ForEach(b => s_logger.Info("Base Set ID for Databand update is : {0}", b));
                return ret;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Get DeviceProduct Regist Information List.
        /// </summary>
        /// <param name="i_provider">cdsService provider.</param>
        /// <returns>DeviceProduct Regist Information List.</returns>
        private List<DeviceProductRegistInfo> GetDeviceProductRegistInfoList(CdsServiceProvider i_provider)
        {
            try
            {
                var objList = this.GetBaseSetIDListForDatabandUpdate();

                // Get DeviceProductBaseSet List
                var deviceProductBaseSetList = i_provider.GetDeviceProductBaseSets(objList);

                // verify return value
                if (deviceProductBaseSetList == null)
                {
                    string error = "deviceProductBaseSetList is null.";
                    s_logger.Error(error);
                    throw new CdsException("E", 33816578, error);
                }

                IEnumerable<DeviceProduct> deviceProductList = i_provider.GetDeviceProducts();
                if (deviceProductList == null)
                {
                    string error = "deviceProductList is null.";
                    s_logger.Error(error);
                    throw new CdsException("E", 33816578, error);
                }

                // model group list for condition comparison
                List<string> list = deviceProductBaseSetList.Select(p => p.DeviceProductCode).ToList();

                // By product code, count the base sets of each device product.
                return deviceProductList.Select(deviceProduct => new DeviceProductRegistInfo
                                                                     {
                                                                         DeviceProductInfo = deviceProduct,
                                                                         RegistFlag = true,
                                                                         NotTargetFirmCount = list.Count(p => p == deviceProduct.DeviceProductCode),
                                                                         TargetFirmCount = 0
                                                                     }).ToList();
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in getDeviceProductRegistInfoList.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, CommonUtil.FindErrMessage(50331648));
                throw new CdsException("E", 50331648, e);
            }
        }

        /// <summary>
        /// Checking registered Databand info.
        /// </summary>
        private void CheckRegistListDatabandDuplication()
        {
            try
            {
                // The target version is checked before past versions, and each check can change
                // the shared list that the next one sees.
                this.TargetVerFileUtil.CheckDataBand(ref this.m_devProRegistList);
                this.PastVerFileUtil?.ToList().ForEach(p => p.CheckDataBand(ref this.m_devProRegistList));
            }
            catch (CdsException)
            {
                s_logger.Error("[format] Databand Dupalication error.");
                throw;
            }
        }

        /// <summary>
        /// Copying firmware files.
        /// </summary>
        /// <remarks>
        /// public/Firm/{ GUID }/{ 20桁のSetID }
        /// </remarks>
        public void CopyFrimFiles()
        {
            try
            {
                s_logger.Info("***** [Start] CopyFirmFiles");
                // Create path.
                string wkStrSetId = string.Empty;
                string regRelativePath = string.Empty;

                try
                {
                    // The storage folder name is the base set ID padded to 17 digits plus the
                    // update count padded to 3, which gives the 20-digit set ID; ID 123 with count
                    // 4 becomes "00000000000000123004".
                    wkStrSetId = this.TargetVerFileUtil.FirmData.BasesetInfo.BaseSetId.ToString("D17") +
                        this.TargetVerFileUtil.FirmData.BasesetInfo.UpdateCount.ToString("D3");
                    // A new GUID per call keeps each registration in its own folder, so a repeated
                    // upload never writes over earlier files.
                    regRelativePath = "public/Firm/" + Guid.NewGuid().ToString() + CHAR_SLASH +
                        wkStrSetId;
                    s_logger.Info("RegistPath : {0}", regRelativePath);
                }
                catch (Exception e)
                {
                    s_logger.Error(e, "Error : make path error ID[{0}]", wkStrSetId);
                    throw new CdsException("E", 50331648, "path making error", e);
                }

                // Set Regist firm file path in List.
                var newFirmFilePathList = (
                     from firmInfo in this.TargetVerFileUtil.FirmData.BasesetInfo.FirmInfoList select firmInfo.FileName
                        into fileName select regRelativePath + CHAR_SLASH + fileName).ToList();

                if (this.TargetVerFileUtil.FirmData.BasesetInfo.AdditionaSetList != null)
                {
                    List<string> newAddFirmList = (
                        from addSet in this.TargetVerFileUtil.FirmData.BasesetInfo.AdditionaSetList
                        from firmInfo in addSet.FirmInfoList
                        select regRelativePath + CHAR_SLASH + firmInfo.FileName).ToList();

                    newFirmFilePathList.AddRange(newAddFirmList);
                }

                this.TargetVerFileUtil.NewFirmFilePathList = newFirmFilePathList;

                // Atention This.TempFolderPath is BaseSetIDfolder, and Registrationed is only file.
                var tempFiles = Directory.EnumerateFiles(this.TempFolder, "*", SearchOption.AllDirectories);

                // Distinct keeps a file listed by both the base set and an additional set from
                // being saved twice.
                var containedFiles = newFirmFilePathList.Distinct();

                List<Tuple<string, string, string>> fileTupleList = new List<Tuple<string, string, string>>();

                foreach (var registedFile in containedFiles)
                {
                    var fileName = Path.GetFileName(registedFile);

                    // Files are matched by file name alone across all temp subfolders; when two
                    // folders hold the same name, the first one enumerated is used.
                    var mappedFirmFile = tempFiles.Where(x => Path.GetFileName(x) == fileName);
                    if (!mappedFirmFile.Any())
                    {
                        s_logger.Error("Inadequate FirmFile.");
                        throw new CdsException("E", 50331648, "Inadequate FirmFile.");
                    }

                    // Setting argument
                    fileTupleList.Add(new Tuple<string, string, string>(registedFile, fileName, mappedFirmFile.First()));
                }

                StorageManager storageManager = new StorageManager();

                //// Process in file units.
                try
                {
                    storageManager.AddSave(fileTupleList);
                }
                catch (Exception ex)
                {
                    s_logger.Error(ex);
                    throw;
                }

                s_logger.Info("***** [End] CopyFirmFiles");
            }
            catch (CdsException)
            {
                s_logger.Error("Error : Firm files copy error.");
                throw;
            }
            catch (Exception e)
            {
                s_logger.Error(e, "Error : Firm files copy error.");
                throw new CdsException("E", 50331648, "Firm files copy error.", e);
            }
        }

        #region ValueClass
        /// <summary>
        /// Target Version Rule Info.
        /// </summary>
        /// <remarks>
        /// RuleFile's VERSION not alteration.
        /// </remarks>
        public class TargetVerRuleInfo
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TargetVerRuleInfo"/> class.
            /// Constructor.
            /// </summary>
            public TargetVerRuleInfo()
            {
                // AddSetInfo has no setter, so it always exists and is filled with AddRange.
                this.AddSetInfo = new List<PathSetId>();
            }

            /// <summary>
            /// Gets or sets Group version.
            /// </summary>
            public string GrpVersion { get; set; }

            /// <summary>
            /// Gets or sets Base set info.
            /// </summary>
            public PathSetId BaseSetInfo { get; set; }
            
            /// <summary>
            /// Gets Add Set Info.
            /// </summary>
            public List<PathSetId> AddSetInfo { get; }
        }

        /// <summary>
        /// Past Version Rule Info.
        /// </summary>
        public class PastVerRuleInfo : TargetVerRuleInfo
        {
            /// <summary>
            /// Gets or sets a value indicating whether if remote update flag [true].
            /// </summary>
            public bool UpdateFlag { get; set; }
        }

        /// <summary>
        /// Set id information.
        /// </summary>
        public class PathSetId
        {
            /// <summary>
            /// Gets or sets Folder path.
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// Gets or sets Set id.
            /// </summary>
            public string SetId { get; set; }
        }

        /// <summary>
        /// Out Firm Type Info.
        /// </summary>
        public class OutFirmTypeInfo
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="OutFirmTypeInfo"/> class.
            /// Constructor.
            /// </summary>
            public OutFirmTypeInfo()
            {
                this.OutFirmTypeDataBandInfoList = null;
                this.DeviceProductRegistInfoTable = null;
            }

            /// <summary>
            /// Gets or sets Output Firm Type Time.
            /// </summary>
            public DateTime ConfirmDate { get; set; }

            /// <summary>
            /// Gets or sets Output Firm Type list.
            /// </summary>
            public IEnumerable<DeviceProductRegistInfo> OutFirmTypeDataBandInfoList { get; set; }

            /// <summary>
            /// Gets or sets Out firm type info key is databand.
            /// </summary>
            public Dictionary<string, DeviceProductRegistInfo> DeviceProductRegistInfoTable { get; set; }
        }

        /// <summary>
        /// Global information of this rule file.
        /// </summary>
        public class RulefileInfo
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RulefileInfo"/> class.
            /// Constructor.
            /// </summary>
            public RulefileInfo()
            {
                this.FormatVersion = null;
                this.AllUpdateAttribute = null;
            }

            /// <summary>
            /// Gets or sets formatVersion.
            /// </summary>
            public string FormatVersion { get; set; }

            /// <summary>
            /// Gets or sets allUpdateAttribute.
            /// </summary>
            public int? AllUpdateAttribute { get; set; }
        }
        #endregion

        /// <summary>
        /// The sLogger.
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
    }
}
