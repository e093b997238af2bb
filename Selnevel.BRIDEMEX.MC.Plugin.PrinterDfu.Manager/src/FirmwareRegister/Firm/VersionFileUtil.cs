/*
 * Validates a firmware version file, the single CSV under a folder below the module path, first
 * for a base set and then for each additional set, and collects the parsed values in FirmData. It
 * then compares them with stored registrations to choose a ChangeType and writes through
 * FirmRegistUtil. CheckBasesetVersionFile must run before CheckAddsetVersionFile, whose checks
 * compare against the base set held in FirmData. Private line checkers return 0 or a result code,
 * and the public methods throw a CdsException for any nonzero code. CheckRegistData sets
 * RegistInfoChangeType, which CheckDataBand, CheckDelivery and RegistData read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Holder;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// Version File Execute Class
    /// </summary>
    public class VersionFileUtil
    {
        /// <summary>
        /// Message template for a failing row of the firmware table: the first placeholder receives
        /// the 1-based line number in the file and the second a label such as "DataColumn" or
        /// "FirmWareInfo".
        /// </summary>
        private const string LINE_ERROR_MSG_FORMAT = "[format][LINE:{0}] {1}";

        /// <summary>
        /// ReadFile rejects files with fewer lines than this: nine fixed header lines, the column
        /// title line, and at least one more line for firmware rows.
        /// </summary>
        private const int MINIMUM_LINE_LENGTH = 11;
        /// <summary>
        /// Inclusive maximum lengths for header values and firmware row items; each check also
        /// rejects an empty value, so the valid length range is 1 up to the limit.
        /// </summary>
        private const int MAX_GROUP_NAME = 64;
        private const int MAX_GROUP_VERSION = 32;
        /// <summary>
        /// Split point of the 20-digit SET_ID value: the first 17 characters parse to the set ID
        /// and the remaining 3 to the update count.
        /// </summary>
        private const int MAX_SET_ID = 17;
        private const int MAX_UPDATE_COUNT = 3;
        private const int MAX_FIRM_INFO = 128;
        private const int MAX_FIRM_LABEL = 64;
        private const int MAX_FIRM_TYPE = 32;
        private const int MAX_FIRM_FILENAME = 128;
        private const int MAX_FIRM_VERSION = 64;

        /// <summary>
        /// Item count of every two-item header line (header name, value); ITEM_DATA_COUNT is the
        /// column count of the title line and of each firmware row.
        /// </summary>
        private const int ITEM_COUNT = 2;
        private const int ITEM_DATA_COUNT = 5;

        /// <summary>
        /// Header names are compared with string Equals, so the first item of each line must match
        /// exactly, including case.
        /// </summary>
        private const string HEAD_FILE_VERSION = "VERSIONFILE_FORMAT";
        private const string HEAD_DATABAND = "DEVICE_DATA_BAND";
        private const string HEAD_GROUP_NAME = "FIRM_GROUP_NAME";
        private const string HEAD_GROUP_VERSION = "FIRM_GROUP_VERSION";
        private const string HEAD_SET_ID = "SET_ID";
        private const string HEAD_FIRM_INFO = "FIRM_INFO";
        private const string HEAD_FIRM_LABEL = "FIRM_LABEL";
        private const string HEAD_FIRM_TYPE = "FIRM_TYPE";
        private const string HEAD_FILE_NAME = "FIRM_FILE_NAME";
        private const string HEAD_FIRM_VERSION = "FIRM_VERSION";
        private const string HEAD_FIRM_REVISION = "FIRM_REVISION";
        private const string HEAD_NO_DL_FLG = "NO_DL_FLG";

        /// <summary>
        /// Only this format value is accepted on the first line; SEPARATOR_TYPE2 must be the whole
        /// fifth line and SEPARATOR_TYPE1 the whole ninth line.
        /// </summary>
        private const string VALUE_FILE_VERSION = "1.0";
        private const string SEPARATOR_TYPE1 = "#";
        private const string SEPARATOR_TYPE2 = "##";

        /// <summary>
        /// A CONTENTS_LIST_VER row switches the set type to XPT2; language rows are counted and
        /// kept unique across sets by the LANG prefix under XPT1 and by the optlang prefix under
        /// XPT2.
        /// </summary>
        private const string FIRM_TYPE_CONTENTSLIST = "CONTENTS_LIST_VER";
        private const string FIRM_TYPE_LABEL_LANG = "LANG";
        private const string FIRM_TYPE_LABEL_OPLANG = "optlang";

        /// <summary>
        /// First argument of the CdsExceptions thrown here: CODE_ERROR for format and processing
        /// failures, RESULT_WARN for registration conflicts such as a bigger stored update count,
        /// an existing group or set ID, or a band range clash.
        /// </summary>
        private const string CODE_ERROR = "E";
        private const string RESULT_WARN = "W";

        /// <summary>
        /// Result codes carried by CdsException; the check methods return one of them on failure
        /// and 0 on success.
        /// </summary>
        private const long RESULT_FAIL_FILL = 50331648L;
        private const long RESULT_FAIL_FORMAT_HEADER = 50528257L;
        private const long RESULT_FAIL_FORMAT_LINE_DATA = 50528258L;
        private const long RESULT_FAIL_FORMAT_FILEFORMAT = 50528259L;
        private const long RESULT_FAIL_FORMAT_FIRM_GROUP_NAME = 50528260L;
        private const long RESULT_FAIL_FORMAT_GROUP_VERSION = 50528261L;
        private const long RESULT_FAIL_FORMAT_DATA_BAND = 50528262L;
        private const long RESULT_FAIL_FORMAT_SET_ID = 50528263L;
        private const long RESULT_FAIL_FORMAT_FIRM_INFO = 50528264L;
        private const long RESULT_FAIL_FORMAT_FIRM_LABEL = 50528265L;
        private const long RESULT_FAIL_FORMAT_FIRMWAREINFO = 50528266L;
        private const long RESULT_FAIL_FORMAT_SEPARATOR = 50528267L;
        private const long RESULT_FAIL_FINDFIRM_VERSIONFILE = 50528269L;
        /// <summary>
        /// CheckData treats this code as a signal to drop a row that repeats an accepted FirmType
        /// and file name, and then continues with the next row.
        /// </summary>
        private const long RESULT_WARN_FORMAT_FILENAME_DUPLICATION_FIRM_TYPE = 50528270L;
        private const long RESULT_WARN_INSERT_BIGGER_DATA = 50790401L;
        private const long RESULT_WARN_INSERT_DATA_OUTSIDE_RANGE = 50790402L;
        private const long RESULT_FAIL_SAME_FIRMGROUP = 50790403L;
        private const long RESULT_FAIL_SAME_SETID = 50790404L;
        private const long RESULT_FAIL_EXIST_DELIVERY_FIRM = 50790405L;

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set type of the data being checked. It starts as XPT1 and becomes XPT2 once a base set
        /// row has FirmType CONTENTS_LIST_VER. It stays on the instance, so later addset checks use
        /// the base set's type.
        /// </summary>
        private CdsConst.FirmSetType m_setType;
        /// <summary>
        /// Root folder that every i_filePath passed to the check methods is combined with.
        /// </summary>
        private readonly string m_tempPath;
        /// <summary>
        /// Stored firm group that an Update registration replaces; set by SetTargetFirmRegistType
        /// or SetVersionFirmRegistType and read by HoldExistentInfo and RegistData to address the
        /// old group.
        /// </summary>
        private CdsService.Model.FirmGroup m_backUpGroup;

        /// <summary>
        /// Registration data built up by the version file checks: group info and base set from
        /// CheckBasesetVersionFile, plus the additional sets appended by CheckAddsetVersionFile.
        /// </summary>
        public FirmRegInfoData FirmData { get; set; }
        /// <summary>
        /// True selects target mode. Firmware files must then exist beside the version file, the
        /// registration decision comes from SetTargetFirmRegistType, and RegistData derives a
        /// relative path from NewFirmFilePathList.
        /// </summary>
        public bool TargetFlag { get; set; }
        /// <summary>
        /// Registration decision; it is New from the constructor until CheckRegistData replaces it
        /// based on the stored base set.
        /// </summary>
        public ChangeType RegistInfoChangeType { get; set; }
        /// <summary>
        /// File paths of the stored group's firmware files, filled by HoldExistentInfo only in
        /// target mode for Update or NotChangeDataBandOnly.
        /// </summary>
        public IEnumerable<string> ExistentFirmFilePathList { get; set; }
        /// <summary>
        /// Read by RegistData: in target mode its first entry gives the relative folder, and the
        /// whole list is passed to the base set registration calls.
        /// </summary>
        public IEnumerable<string> NewFirmFilePathList { get; set; }
        /// <summary>
        /// Rule file of the stored base set, replaced by HoldExistentInfo before an update; starts
        /// as an empty RuleFile.
        /// </summary>
        public RuleFile ExistentRuleFileInfo { get; set; }
        /// <summary>
        /// Device product codes of the stored base set, captured by HoldExistentInfo for
        /// NotChangeDataBandOnly so RegistBasesetDataNoDataBand can reuse them.
        /// </summary>
        private IEnumerable<string> ExistentDeviceProductCode { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="i_modulePath">Module path</param>
        /// <param name="i_isTarget">Target Flag</param>
        public VersionFileUtil(string i_modulePath, bool i_isTarget, 
            IEnumerable<RuleInfoData> i_ruleList)
        {
            // The module path is only stored here; it is combined with a file path when a check
            // method runs.
            this.m_tempPath = i_modulePath;
            this.TargetFlag = i_isTarget;
            this.FirmData = new FirmRegInfoData();
            this.RegistInfoChangeType = ChangeType.New;
            // Each instance starts as XPT1, so it has no contents list until CheckContentsListInfo
            // switches it to XPT2.
            this.m_setType = CdsConst.FirmSetType.XPT1;
            // The rule list is carried in the base set info as given and is not validated by this
            // class.
            this.FirmData.BasesetInfo.RuleInfoList = i_ruleList;
            this.m_backUpGroup = null;
            this.ExistentRuleFileInfo = new RuleFile();

        }

        /// <summary>
        /// Check Baseset VersionFile
        /// </summary>
        /// <param name="i_filePath">File path</param>
        public void CheckBasesetVersionFile(string i_groupVer, string i_setID, string i_filePath, 
            ref List<DeviceProduct> io_checkedDataBandList)
        {
            string strKeyPath = string.Empty;

            // Any exception from Path.Combine, for example for a null argument, is logged and
            // rethrown as a CdsException with RESULT_FAIL_FILL.
            try
            {
                strKeyPath = System.IO.Path.Combine(this.m_tempPath, i_filePath);
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "path combine error : TempPath[{0}], FilePath[{1}]",
                    this.m_tempPath, i_filePath);
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "path combine error", e);
            }

            string strVersionFile = string.Empty;

            try
            {
                // Search and get version file
                strVersionFile = this.GetVersionFile(strKeyPath);

                // Read version file
                string[] strLineDataList = this.ReadFile(strVersionFile);
                // Index of the next line to check. Every header step post-increments it, so after
                // the ninth line it holds 9, the index of the column title line passed to
                // CheckData.
                int nDataIndex = 0;

                // 第一行目：FILE_FORMAT
                long nErrorCode = this.CheckFileFormatLine(strLineDataList[nDataIndex++]);
                // Header lines are checked strictly in file order, and the first failing line
                // aborts with its own result code; later lines are not examined.
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第二行目：DATA_BAND
                List<DeviceProduct> oSetDataBandList;
                // io_checkedDataBandList collects the bands of every base set checked through it.
                // A band here that overlaps, without being identical to, a band of an earlier base
                // set fails.
                nErrorCode = this.CheckDataBandLine(strLineDataList[nDataIndex++], 
                    ref io_checkedDataBandList, out oSetDataBandList);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第三行目：FIRMグループ名
                string strGroupName;
                // The group name is returned unchanged and becomes FirmGroupName; addsets must
                // later repeat it exactly.
                nErrorCode = this.CheckFirmGroupName(strLineDataList[nDataIndex++], out strGroupName);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第四行目：FIRMグループバージョン
                nErrorCode = this.CheckFirmGroupVersion(strLineDataList[nDataIndex++], i_groupVer);
                // The file's group version must compare equal to the caller's i_groupVer under
                // CompareGroupVer.
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第五行目："##"
                nErrorCode = this.CheckSeparatorLine2(strLineDataList[nDataIndex++]);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第六行目：SET_ID
                long nFormatSetID;
                int nUpdateCount;
                // The SET_ID value must equal i_setID exactly and is split into set ID and update
                // count; for example "00000000000000123005" gives set ID 123 and update count 5.
                nErrorCode = this.CheckSetID(strLineDataList[nDataIndex++], i_setID, 
                    out nFormatSetID, out nUpdateCount);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第七行目：FIRM_INFO
                string strFirmInfo;
                // FIRM_INFO and FIRM_LABEL values are kept for storage, and the addset path also
                // uses this pair to detect duplicate addsets.
                nErrorCode = this.CheckFirmInfoLine(strLineDataList[nDataIndex++], out strFirmInfo);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第八行目：FIRM_LABEL
                string strFirmLabel;
                nErrorCode = this.CheckFirmLabelLine(strLineDataList[nDataIndex++], out strFirmLabel);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第九行目："#"
                nErrorCode = this.CheckSeparatorLine1(strLineDataList[nDataIndex++]);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第十行目以降：バージョンファイル内容
                ArrayList oFirmInfoDataList;
                // false selects base set mode: a CONTENTS_LIST_VER row is allowed, and no
                // cross-set firm type or language checks run.
                nErrorCode = this.CheckData(strLineDataList, nDataIndex, strKeyPath, false, out oFirmInfoDataList);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // Holding Registration Information
                FirmData.FirmGroupInfo.FirmGroupId = Guid.NewGuid();
                // The group gets a fresh Guid from the line above on every base set check; name
                // and version come from the file and the caller.
                FirmData.FirmGroupInfo.FirmGroupName = strGroupName;
                FirmData.FirmGroupInfo.FirmGroupVersion = i_groupVer;

                FirmData.BasesetInfo.BaseSetId = nFormatSetID;
                FirmData.BasesetInfo.UpdateCount = nUpdateCount;
                // The data band update count starts equal to the update count;
                // CheckUpdateCountDataBand may later replace it with a higher stored value.
                FirmData.BasesetInfo.UpdateCountDataBand = nUpdateCount;
                FirmData.BasesetInfo.FirmInfo = strFirmInfo;
                FirmData.BasesetInfo.FirmLabel = strFirmLabel;
                // The bands are in ascending order as built by AddDataBandList, which
                // CheckDataBandForAddset relies on when it compares addset bands by index.
                FirmData.BasesetInfo.DeviceProductInfoList = oSetDataBandList;
                FirmData.BasesetInfo.FirmInfoList = 
                    (FirmVersionInfoData[])oFirmInfoDataList.ToArray(typeof(FirmVersionInfoData));
                // Folder of the base set's version file; addset checks fall back to it when a
                // firmware file is missing from the addset's own folder.
                FirmData.BasesetInfo.FirmFilePath = strKeyPath;

                s_logger.Info("[format] VersionFile Check OK : FileName[{0}]", strVersionFile);
            }
            catch (CdsException)
            {
                // Only CdsException is caught here, to log the failing file before rethrowing;
                // strVersionFile is still empty if GetVersionFile failed.
                s_logger.Error("[format] VersionFile Check NG : FileName[{0}]", strVersionFile);
                throw;
            }
        }

        public void CheckAddsetVersionFile(string i_setID, string i_filePath)
        {
            // Checks an additional set's version file against the base set already held in
            // FirmData and, if it passes, appends the addset to the base set. The line layout is
            // the same as for a base set, with extra checks after the band line, the group name
            // line and the label line.
            string strKeyPath = string.Empty;

            try
            {
                strKeyPath = System.IO.Path.Combine(this.m_tempPath, i_filePath);
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "path combine error : TempPath[{0}], FilePath[{1}]",
                    this.m_tempPath, i_filePath);
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "path combine error", e);
            }

            string strVersionFile = string.Empty;

            try
            {
                strVersionFile = this.GetVersionFile(strKeyPath);

                string[] strLineDataList = this.ReadFile(strVersionFile);
                int nDataIndex = 0;

                // 第一行目：FILE_FORMAT
                long nErrorCode = this.CheckFileFormatLine(strLineDataList[nDataIndex++]);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第二行目：DATA_BAND
                List<DeviceProduct> oSetDataBandList;
                // Null disables the cross-base-set band check in CheckDataBandLineFormat; the
                // addset bands are compared with the base set's bands by CheckDataBandForAddset
                // instead.
                List<DeviceProduct> oDataBandList = null;
                nErrorCode = this.CheckDataBandLine(strLineDataList[nDataIndex++],
                    ref oDataBandList, out oSetDataBandList);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // Addset Check
                nErrorCode = this.CheckDataBandForAddset(oSetDataBandList);
                // The addset must list exactly the same bands as the base set, in the same sorted
                // order.
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第三行目：FIRMグループ名
                string strGroupName;
                nErrorCode = this.CheckFirmGroupName(strLineDataList[nDataIndex++], out strGroupName);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // AddSet Check
                if (!strGroupName.Equals(this.FirmData.FirmGroupInfo.FirmGroupName))
                {
                    // The group name must equal the base set's name exactly under ordinal Equals,
                    // and the version is then checked against the base set's version instead of a
                    // caller value.
                    s_logger.Error("[format]FirmGroupName is to be different for BaseSet.");
                    throw new CdsException(CODE_ERROR, RESULT_FAIL_FORMAT_FIRM_GROUP_NAME);
                }

                // 第四行目：FIRMグループバージョン
                nErrorCode = this.CheckFirmGroupVersion(strLineDataList[nDataIndex++],
                    this.FirmData.FirmGroupInfo.FirmGroupVersion);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第五行目："##"
                nErrorCode = this.CheckSeparatorLine2(strLineDataList[nDataIndex++]);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第六行目：SET_ID
                long nFormatSetID;
                int nUpdateCount;
                // The addset line is compared with i_setID, not with the base set ID, so each
                // addset carries its own set ID and update count.
                nErrorCode = this.CheckSetID(strLineDataList[nDataIndex++], i_setID, 
                    out nFormatSetID, out nUpdateCount);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第七行目：FIRM_INFO
                string strFirmInfo;
                nErrorCode = this.CheckFirmInfoLine(strLineDataList[nDataIndex++], out strFirmInfo);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第八行目：FIRM_LABEL
                string strFirmLabel;
                nErrorCode = this.CheckFirmLabelLine(strLineDataList[nDataIndex++], out strFirmLabel);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // Addset Check
                nErrorCode = this.CheckDuplicableAddset(strFirmInfo, strFirmLabel);
                // Rejects an addset whose FirmInfo and FirmLabel pair equals that of an addset
                // already appended; this runs before the separator and the rows are read.
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第九行目："#"
                nErrorCode = this.CheckSeparatorLine1(strLineDataList[nDataIndex++]);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                // 第十行目以降：バージョンファイル内容
                ArrayList oFirmInfoDataList;
                // true selects addset mode: CONTENTS_LIST_VER rows are rejected, firm types are
                // compared with the base set and earlier addsets, and at least one language row is
                // required.
                nErrorCode = this.CheckData(strLineDataList, nDataIndex, strKeyPath, true, out oFirmInfoDataList);
                if (nErrorCode != 0)
                {
                    throw new CdsException(CODE_ERROR, nErrorCode);
                }

                AdditionalSet oNewSet = new AdditionalSet
                {
                    AdditionalSetId = nFormatSetID,
                    UpdateCount = nUpdateCount,
                    FirmInfo = strFirmInfo,
                    FirmLabel = strFirmLabel,
                    FirmInfoList = (FirmVersionInfoData[])oFirmInfoDataList.ToArray(typeof(FirmVersionInfoData)),
                    FirmFilePath = strKeyPath
                };

                // The addset is appended only after every check has passed, so a failing addset
                // leaves FirmData unchanged.
                FirmData.BasesetInfo.AddAdditionalSet(oNewSet);

                s_logger.Info("[format] VersionFile Check OK : FileName[{0}]", strVersionFile);
            }
            catch (CdsException)
            {
                s_logger.Error("[format] VersionFile Check NG : FileName[{0}]", strVersionFile);
                throw;
            }
        }

        public void CheckRegistData(CdsServiceProvider i_provider)
        {
            // Decides RegistInfoChangeType from the stored base set and group, then checks the
            // addset IDs. For Skip and CahngeDataBandOnly, RegistData writes no addsets, so their
            // IDs are not checked.
            this.CheckRegistFirm(i_provider);

            if ((this.RegistInfoChangeType == ChangeType.Skip) ||
                (this.RegistInfoChangeType == ChangeType.CahngeDataBandOnly))
            {
                return;
            }

            this.CheckRegistAddset(i_provider);
        }

        public void CheckDataBand(ref List<DeviceProductRegistInfo> i_devProRegistList)
        {
            // Skip writes nothing and NotChangeDataBandOnly keeps the stored bands, so neither
            // contributes bands to the shared registration list.
            if ((this.RegistInfoChangeType == ChangeType.Skip) ||
                (this.RegistInfoChangeType == ChangeType.NotChangeDataBandOnly))
            {
                s_logger.Info("Skip ID : {0}", this.FirmData.BasesetInfo.BaseSetId);
                return;
            }

            try
            {
                // Selects the bands of this base set that are not already in the hold list, as
                // judged by DeviceProduct equality in Except; only these are checked and possibly
                // added.
                IEnumerable<DeviceProduct> oHoldDataBandList = i_devProRegistList.Select(data => data.DeviceProductInfo);

                // DataBand of the VersionFile that is not held yet
                IEnumerable<DeviceProduct> oNecessaryToCheckList =
                    this.FirmData.BasesetInfo.DeviceProductInfoList.Except(oHoldDataBandList);

                if (oNecessaryToCheckList.Any())
                {
                    this.CheckDuplicableDataBand(ref i_devProRegistList, oNecessaryToCheckList);
                }
            }
            catch (CdsException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                // Except runs lazily, so failures while enumerating surface at Any() and are
                // wrapped here as RESULT_FAIL_FILL.
                s_logger.Error(e, "Error occurred : Linq operation error.");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "Linq operation error", e);
            }
        }

        private void CheckDuplicableDataBand(ref List<DeviceProductRegistInfo> io_deviceRegistList,
            IEnumerable<DeviceProduct> i_necessaryToCheckList)
        {
            try
            {
                // check devPro duplicate or data band range error
                foreach (DeviceProduct oNecessaryToCheckData in i_necessaryToCheckList)
                {
                    // Each new band is compared with every held entry through
                    // CheckDataBandDuplication. Result 1 counts this version file as another
                    // target of that held band, result 2 fails only when the held band has a
                    // nonzero NotTargetFirmCount, and any other result is ignored.
                    bool isDuplicate = false;

                    foreach (DeviceProductRegistInfo oHoldData in io_deviceRegistList)
                    {
                        int iResult = DeviceProductUtil.CheckDataBandDuplication(oHoldData.DeviceProductInfo,
                            oNecessaryToCheckData);

                        switch (iResult)
                        {
                            // DataBand Duplicated
                            case 1:
                                // A band can match several held entries; each match raises that
                                // entry's TargetFirmCount, and the band is then not added as a new
                                // entry.
                                oHoldData.TargetFirmCount += 1;
                                isDuplicate = true;
                                break;

                            // DataBandRange error
                            case 2:
                                // A range clash is tolerated against entries whose
                                // NotTargetFirmCount is 0; otherwise it becomes a RESULT_WARN
                                // CdsException carrying the band's From and To values.
                                if (oHoldData.NotTargetFirmCount != 0)
                                {
                                    s_logger.Error("Model DataBand Range Invalid : {0} to {1}",
                                        oNecessaryToCheckData.DataBandFrom, oNecessaryToCheckData.DataBandTo);
                                    throw new CdsException(RESULT_WARN,
                                        RESULT_WARN_INSERT_DATA_OUTSIDE_RANGE,
                                        new string[] { oNecessaryToCheckData.DataBandFrom, oNecessaryToCheckData.DataBandTo });
                                }
                                break;

                            default:
                                break;
                        }
                    }

                    // New bands enter with RegistFlag false and a target count of 1. Because they
                    // join the same list, later bands of this base set are compared against them
                    // as well.
                    if (!isDuplicate)
                    {
                        s_logger.Info("DataBand is Add : {0} to {1}", oNecessaryToCheckData.DataBandFrom,
                            oNecessaryToCheckData.DataBandTo);
                        // Output SetData to HoldList for DB registration(set VersionFile only)
                        DeviceProductRegistInfo oNewData = new DeviceProductRegistInfo
                        {
                            DeviceProductInfo = oNecessaryToCheckData,
                            RegistFlag = false,
                            NotTargetFirmCount = 0,
                            TargetFirmCount = 1
                        };
                        io_deviceRegistList.Add(oNewData);
                    }
                }
            }
            catch (CdsException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error occurred : arraylist operation error.");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "arraylist operation error", e);
            }
        }

        public void CheckDelivery(CdsServiceProvider i_provider)
        {
            // Delivery states that block registration: any delivery record of this base set in
            // Receiving or Updating makes the method throw.
            DeliveryStatus[] oDelivery = new DeliveryStatus[] { DeliveryStatus.Receiving, DeliveryStatus.Updating };
            if (this.RegistInfoChangeType == ChangeType.Skip)
            {
                s_logger.Info("Skip ID : {0}", this.FirmData.BasesetInfo.BaseSetId);
                return;
            }

            IEnumerable<FirmDeliveryBase> oDeliveryFirmList;
            try
            {
                // Exceptions from the provider are logged and rethrown unchanged, not wrapped in a
                // CdsException.
                oDeliveryFirmList = i_provider.GetFirmDeliveryBases(
                    this.FirmData.BasesetInfo.BaseSetId, oDelivery);
            }
            catch (System.Exception)
            {
                s_logger.Error("CheckDelivery interrupted : DB Error");
                throw;
            }

            // Check firm in delivery
            if (oDeliveryFirmList.Any())
            {
                s_logger.Warn("Delivery firm is Exists.");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_EXIST_DELIVERY_FIRM);
            }
        }

        public void RegistData(CdsServiceHolder i_holder, CompatibilityValue i_diff, string i_webFolderPath)
        {
            // Writes the decision made by CheckRegistData, which must have run first; otherwise
            // RegistInfoChangeType is still New and a full new registration is attempted.
            if (this.RegistInfoChangeType == ChangeType.Skip)
            {
                s_logger.Info("Skip ID : {0}", this.FirmData.BasesetInfo.BaseSetId);
                return;
            }

            string registRelativePath = string.Empty;
            // In target mode NewFirmFilePathList must hold at least one path, and the folder of
            // its first entry is the relative path handed to FirmRegistUtil; outside target mode
            // the path stays empty.
            if (this.TargetFlag)
            {
                registRelativePath = System.IO.Path.GetDirectoryName(NewFirmFilePathList.First());
                s_logger.Info("registRelativePath : {0}", registRelativePath);
            }

            try
            {
                FirmRegistUtil oRegistUtil = new FirmRegistUtil(i_holder, registRelativePath);

                switch (this.RegistInfoChangeType)
                {
                    // New: registers the group first, then the base set under the group ID
                    // generated in CheckBasesetVersionFile.
                    case ChangeType.New:
                        // Registration process
                        oRegistUtil.RegistFirmGroupData(this.FirmData.FirmGroupInfo, this.TargetFlag);
                        oRegistUtil.RegistBasesetData(this.FirmData.FirmGroupInfo.FirmGroupId,
                            this.FirmData.BasesetInfo, i_diff, this.TargetFlag, NewFirmFilePathList);
                        break;

                    case ChangeType.Update:
                        // HoldExistentInfo runs before the delete calls so the stored rule file,
                        // device product codes and firmware file paths are captured first;
                        // m_backUpGroup, set when Update was chosen, addresses the old group.
                        HoldExistentInfo(i_holder);
                        // Delete data : Firm and Room
                        oRegistUtil.DeleteFirmInfo(this.m_backUpGroup.FirmGroupId, this.FirmData.BasesetInfo.BaseSetId);
                        // Registration process
                        oRegistUtil.RegistFirmGroupData(this.FirmData.FirmGroupInfo, this.TargetFlag);
                        oRegistUtil.RegistBasesetData(this.FirmData.FirmGroupInfo.FirmGroupId,
                            this.FirmData.BasesetInfo, i_diff, this.TargetFlag, NewFirmFilePathList);
                        break;

                    case ChangeType.NotChangeDataBandOnly:
                        // NotChangeDataBandOnly replaces the firmware but keeps the bands: the
                        // no-band delete and register variants are used, and the stored device
                        // product codes are passed back in.
                        HoldExistentInfo(i_holder);
                        // Delete data : Firm and Room
                        oRegistUtil.DeleteFirmInfoNoDataBand(this.m_backUpGroup.FirmGroupId, this.FirmData.BasesetInfo.BaseSetId);
                        // Registration process
                        oRegistUtil.RegistFirmGroupData(this.FirmData.FirmGroupInfo, this.TargetFlag);
                        oRegistUtil.RegistBasesetDataNoDataBand(this.FirmData.FirmGroupInfo.FirmGroupId,
                            this.FirmData.BasesetInfo, i_diff, this.TargetFlag, NewFirmFilePathList, this.ExistentDeviceProductCode);
                        break;

                    case ChangeType.CahngeDataBandOnly:
                        // Only the device to base set relations are replaced; group and firmware
                        // records are not touched, and m_backUpGroup is not needed.
                        HoldExistentInfo(i_holder);
                        oRegistUtil.DeleteDeviceBasesetRel(this.FirmData.BasesetInfo.BaseSetId);
                        oRegistUtil.RegistDeviceBasesetRel(this.FirmData.BasesetInfo.BaseSetId,
                                this.FirmData.BasesetInfo.DeviceProductInfoList);
                        break;
                }
            }
            catch (CdsException)
            {
                throw;
            }
        }

        /// <summary>
        /// Get Version File
        /// </summary>
        /// <param name="i_path"></param>
        private string GetVersionFile(string i_path)
        {
            IEnumerable<string> filePathList;
            try
            {
                s_logger.Info("Search dir : {0}", i_path);
                // Exactly one .csv file must be found. None and more than one both fail with the
                // same result code, and a search failure is rethrown with that code too.
                filePathList = FirmFileUtil.GetFiles(i_path, ".csv");
            }
            catch (CdsException e)
            {
                s_logger.Error("Get VersionFile interrupted : getFiles error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FINDFIRM_VERSIONFILE, e);
            }

            if (!filePathList.Any())
            {
                s_logger.Error("VersionFile is not found.");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FINDFIRM_VERSIONFILE);
            }
            else if (filePathList.Count() > 1)
            {
                s_logger.Error("VersionFile is multi found.");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FINDFIRM_VERSIONFILE);
            }

            return filePathList.First();
        }

        /// <summary>
        /// Read File
        /// </summary>
        /// <param name="i_fileName"></param>
        private string[] ReadFile(string i_fileName)
        {
            string[] strLineDataList;
            try
            {
                s_logger.Info("Read VersionFile : {0}", i_fileName);
                // The lines are not trimmed here; the separator checks compare whole lines with
                // Equals.
                strLineDataList = FirmFileUtil.GetAllLines(i_fileName);
            }
            catch (CdsException e)
            {
                s_logger.Error("readFile interrupted : read error");
                // A read failure is reported with the header format code rather than a file search
                // code.
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FORMAT_HEADER, e);
            }

            // At least 11 lines are required, which keeps the fixed index reads of the nine header
            // lines and the title line inside the array.
            if ((strLineDataList == null) || (strLineDataList.Length < MINIMUM_LINE_LENGTH))
            {
                s_logger.Error("[format]LineData is Invalid.");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FORMAT_LINE_DATA);
            }

            return strLineDataList;
        }

        /// <summary>
        /// Check "VERSIONFILE_FORMAT" Line
        /// </summary>
        private long CheckFileFormatLine(string i_lineData)
        {
            try
            {
                string[] strLineItemList = FirmFileUtil.GetLineItemList(i_lineData, ",");

                // The line must have exactly two items: the header name and the value "1.0".
                if ((strLineItemList.Length != ITEM_COUNT)
                    || (!strLineItemList[0].Equals(VersionFileUtil.HEAD_FILE_VERSION))
                    || (!strLineItemList[1].Equals(VersionFileUtil.VALUE_FILE_VERSION)))
                {
                    s_logger.Error("[format]FileFormat Items Invalid.");
                    return RESULT_FAIL_FORMAT_FILEFORMAT;
                }

                return 0;
            }
            catch (CdsException)
            {
                s_logger.Error("checkFileFormatLine interrupted : line data error");
                throw;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : FileFormat-string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string.Equals error", e);
            }
        }

        /// <summary>
        /// Check "DATA_BAND" Line
        /// </summary>
        private long CheckDataBandLine(string i_strLineData, ref List<DeviceProduct> io_checkedDataBandList, out List<DeviceProduct> o_dataBandList)
        {
            // Starts as an empty list so the out value is non-null even on the early failure
            // returns.
            o_dataBandList = new List<DeviceProduct>();

            // Only the first comma separates header from value, because the value itself may be a
            // quoted, comma-separated band list.
            int iDelimitPoint = i_strLineData.IndexOf(",");
            if (iDelimitPoint == -1)
            {
                s_logger.Error("[format]Model DataBand Items Invalid.");
                return RESULT_FAIL_FORMAT_DATA_BAND;
            }

            try
            {
                string strHeader = i_strLineData.Substring(0, iDelimitPoint).Trim();
                string strLineData = i_strLineData.Substring(iDelimitPoint + 1).Trim();

                if (!strHeader.Equals(VersionFileUtil.HEAD_DATABAND))
                {
                    s_logger.Error("[format]Model DataBand Items Invalid : Header Invalid");
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }

                // An empty value fails. Otherwise the whole value must be wrapped in quotes, like
                // "0100-0199,0300-0399" in quotes, or be a single unquoted band without commas.
                if (strLineData.Length == 0)
                {
                    s_logger.Error("[format]MercuryCode length is 0.");
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }

                // Check File Data Duquotation.
                if (strLineData.StartsWith("\""))
                {
                    // The next quote after the opening one must be the last character, so exactly
                    // one pair of quotes wraps the value; a lone quote fails because IndexOf
                    // returns -1 there.
                    if (strLineData.IndexOf("\"", 1) != (strLineData.Length - 1))
                    {
                        s_logger.Error("[format]Model DataBand is Invalid [\"]");
                        return RESULT_FAIL_FORMAT_DATA_BAND;
                    }

                    // Trim removes the enclosing quotes before the bands are split on commas.
                    strLineData = strLineData.Trim("\"".ToCharArray());
                }
                else if (strLineData.IndexOf(",") != -1)
                {
                    s_logger.Error("[format]Model DataBand is Invalid [\"]");
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }

                string[] strDataBandList = FirmFileUtil.GetLineItemList(strLineData, ",");
                // A list that yields no items, or only one empty item such as an empty pair of
                // quotes, contains no bands.
                if ((strDataBandList.Length == 0) ||
                    ((strDataBandList.Length == 1) && (strDataBandList[0].Length == 0)))
                {
                    s_logger.Error("[format]Model DataBand is not exist.");
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }

                long lErrorCode;
                List<DeviceProduct> oSetDataBandList;
                // check Data Range(From-To)
                lErrorCode = CheckDataBandLineFormat(strDataBandList, out oSetDataBandList, ref io_checkedDataBandList);
                if (lErrorCode != 0)
                {
                    return lErrorCode;
                }

                o_dataBandList = oSetDataBandList;

                return 0;
            }
            catch (CdsException)
            {
                s_logger.Error("checkDataBandLine interrupted.");
                throw;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : Mode DataBand : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check "DATA_BAND" Line's Items(like AAAA-BBBB)
        /// </summary>
        private long CheckDataBandLineFormat(string[] i_strDataList, out List<DeviceProduct> o_list, ref List<DeviceProduct> io_checkedDataBandList)
        {
            o_list = new List<DeviceProduct>();

            // Data Item check
            for (int iCnt = 0; iCnt < i_strDataList.Length; iCnt++)
            {
                // Each band needs From and To separated by a hyphen; for example "0100-0199" gives
                // From "0100" and To "0199", and the From value also becomes the
                // DeviceProductCode.
                string[] strDataItemList = FirmFileUtil.GetLineItemList(i_strDataList[iCnt], "-");
                if (strDataItemList.Length != 2)
                {
                    s_logger.Error("[format]Mode DataBand Item count error.");
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }

                // check From - To Format
                if (!DeviceProductUtil.CheckDataBandFormat(strDataItemList[0], strDataItemList[1]))
                {
                    s_logger.Error("[format]Model DataBand is Format error.");
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }

                // Generate DataBand Information
                DeviceProduct oNewData = new DeviceProduct
                {
                    DataBandFrom = strDataItemList[0],
                    DataBandTo = strDataItemList[1],
                    DeviceProductCode = strDataItemList[0]
                };

                // Check duplication for all DataBand
                if (!AddDataBandList(oNewData, ref o_list))
                {
                    // A band that overlaps or touches another band of the same file fails here,
                    // because AddDataBandList inserts only into a free gap.
                    s_logger.Error("[format]Model DataBand is Duplication : {0} to {1}",
                        strDataItemList[0], strDataItemList[1]);
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }

                // Check duplication for baseset band
                if ((io_checkedDataBandList != null)
                    && (!AddDataBandList(oNewData, ref io_checkedDataBandList)))
                {
                    // Insertion into the shared list failed. This is accepted only if a band with
                    // identical From and To is already there, meaning another base set uses the
                    // same band, and the band is then not added a second time.
                    if (io_checkedDataBandList.FindIndex(p => ((p.DataBandFrom.CompareTo(oNewData.DataBandFrom) == 0)
                        && (p.DataBandTo.CompareTo(oNewData.DataBandTo) == 0))) == -1)
                    {
                        s_logger.Error("[format]Model DataBand is RangeError : {0} to {1}",
                            strDataItemList[0], strDataItemList[1]);
                        return RESULT_FAIL_FORMAT_DATA_BAND;
                    }
                }
            }

            return 0;
        }

        private static bool AddDataBandList(DeviceProduct i_target, ref List<DeviceProduct> io_devProListForCheck)
        {
            // Keeps the list sorted by string comparison with strictly separated bands and inserts
            // i_target only into a free gap, returning false on any overlap, including bands that
            // share an endpoint.
            try
            {
                // On From
                if (!io_devProListForCheck.Any())
                {
                    // Empty list: the band simply becomes the first entry.
                    io_devProListForCheck.Add(i_target);
                    return true;
                }

                // On Last
                if (io_devProListForCheck[io_devProListForCheck.Count - 1].DataBandTo.CompareTo(i_target.DataBandFrom) < 0)
                {
                    // The band goes after the last one when its From sorts above the last band's
                    // To.
                    io_devProListForCheck.Add(i_target);
                    return true;
                }

                // On First
                if (i_target.DataBandTo.CompareTo(io_devProListForCheck[0].DataBandFrom) < 0)
                {
                    // The band goes in front when its To sorts below the first band's From.
                    io_devProListForCheck.Insert(0, i_target);
                    return true;
                }

                // On Middle
                int iTargetIndex = io_devProListForCheck.FindLastIndex(p => p.DataBandTo.CompareTo(i_target.DataBandFrom) < 0);
                // iTargetIndex cannot be the last index here, because that case was taken by the
                // On Last branch, so iTargetIndex + 1 is within the list.
                if ((iTargetIndex != -1)
                    && (i_target.DataBandTo.CompareTo(io_devProListForCheck[iTargetIndex + 1].DataBandFrom) < 0))
                {
                    io_devProListForCheck.Insert(iTargetIndex + 1, i_target);
                    return true;
                }

                // No gap fits: the target overlaps or touches at least one band in the list.
                return false;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error occurred.");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, e);
            }
        }

        /// <summary>
        /// Check "FIRM_GROUP_NAME" Line
        /// </summary>
        private long CheckFirmGroupName(string i_strLineData, out string o_strGroupName)
        {
            // Requires exactly two items with the FIRM_GROUP_NAME header and a value of 1 to 64
            // characters that passes CheckAscii; the value is returned unchanged.
            o_strGroupName = string.Empty;
            string[] strLineItemList = FirmFileUtil.GetLineItemList(i_strLineData, ",");

            try
            {
                if ((strLineItemList.Length != ITEM_COUNT)
                    || (!strLineItemList[0].Equals(VersionFileUtil.HEAD_GROUP_NAME)))
                {
                    s_logger.Error("[format]FirmGroupName Items Invalid.");
                    return RESULT_FAIL_FORMAT_FIRM_GROUP_NAME;
                }
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : Firm Group Name : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }

            // Check FirmGroupName Length
            if ((strLineItemList[1].Length == 0)
                || (strLineItemList[1].Length > VersionFileUtil.MAX_GROUP_NAME))
            {
                s_logger.Error("[format]GroupName length error [{0}]", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRM_GROUP_NAME;
            }

            // Check FirmGroupName Regex
            try
            {
                if (!FirmFileUtil.CheckAscii(strLineItemList[1]))
                {
                    s_logger.Error("[format]GroupName Regex error [{0}]", strLineItemList[1]);
                    return RESULT_FAIL_FORMAT_FIRM_GROUP_NAME;
                }
            }
            catch (CdsException)
            {
                s_logger.Error("checkFirmGroupName interrupted : Group Name error [{0}]", strLineItemList[1]);
                throw;
            }

            o_strGroupName = strLineItemList[1];

            return 0;
        }

        /// <summary>
        /// Check "FIRM_GROUP_VERSION" Line
        /// </summary>
        private long CheckFirmGroupVersion(string i_strLineData, string i_strGroupVer)
        {
            // The version value must be 1 to 32 characters long, pass CheckNumeric and compare
            // equal to the expected version; it is not returned, since the caller already has it.
            string[] strLineItemList = FirmFileUtil.GetLineItemList(i_strLineData, ",");

            // Check Line Items Count
            try
            {
                if ((strLineItemList.Length != ITEM_COUNT)
                    || (!strLineItemList[0].Equals(VersionFileUtil.HEAD_GROUP_VERSION)))
                {
                    s_logger.Error("[format]FirmGroupVeriosn Items Invalid.");
                    return RESULT_FAIL_FORMAT_GROUP_VERSION;
                }
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : Firm Group Verion : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }

            // Check Version Length
            if ((strLineItemList[1].Length == 0)
                || (strLineItemList[1].Length > VersionFileUtil.MAX_GROUP_VERSION))
            {
                s_logger.Error("[format]GroupVersion length error [{0}]", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_GROUP_VERSION;
            }

            // Check Version Regex
            try
            {
                // CheckNumeric runs before CompareGroupVer, so the comparison only sees values
                // that passed it.
                if (!FirmFileUtil.CheckNumeric(strLineItemList[1]))
                {
                    s_logger.Error("[format]GroupVersion Regex error [{0}]", strLineItemList[1]);
                    return RESULT_FAIL_FORMAT_GROUP_VERSION;
                }

                // Check SameFirm
                if (FirmUtil.CompareGroupVer(strLineItemList[1], i_strGroupVer) != 0)
                {
                    s_logger.Error("[format]Not GroupVersion : [Input]{0} [File]{1}",
                        i_strGroupVer, strLineItemList[1]);
                    return RESULT_FAIL_FORMAT_GROUP_VERSION;
                }

                return 0;
            }
            catch (CdsException)
            {
                s_logger.Error("checkFirmGroupVersion interrupted : Group Version exception[{0}]", strLineItemList[1]);
                throw;
            }
        }

        /// <summary>
        /// Hold existent info for version update
        /// </summary>
        /// <param name="i_holder"></param>
        private void HoldExistentInfo(CdsServiceHolder i_holder)
        {
            // Reads the stored rule file for every caller. For NotChangeDataBandOnly it also reads
            // the stored base set's device product codes, materialized with ToList so later use
            // does not query the holder again.
            this.ExistentRuleFileInfo = i_holder.GetRuleFile(this.FirmData.BasesetInfo.BaseSetId);
            if (this.RegistInfoChangeType == ChangeType.NotChangeDataBandOnly)
            {
                this.ExistentDeviceProductCode = i_holder.GetDeviceProductBaseSets(this.FirmData.BasesetInfo.BaseSetId)
                    .Select(data => data.DeviceProductCode).ToList();
            }

            // Target mode also reads the stored group's firmware file paths through m_backUpGroup,
            // which CheckRegistFirm sets whenever it chooses Update or NotChangeDataBandOnly.
            if (this.TargetFlag)
            {
                if ((this.RegistInfoChangeType == ChangeType.Update)
                    || (this.RegistInfoChangeType == ChangeType.NotChangeDataBandOnly))
                {
                    this.ExistentFirmFilePathList = i_holder.GetFirmFiles(this.m_backUpGroup.FirmGroupId)
                        .Select(firmInfo => firmInfo.FilePath).ToList();
                }
            }
        }

        /// <summary>
        /// Check "#" Line
        /// </summary>
        private long CheckSeparatorLine1(string i_strLineData)
        {
            // The ninth line must be exactly "#", with no spaces or other items.
            try
            {
                if (!i_strLineData.Equals(VersionFileUtil.SEPARATOR_TYPE1))
                {
                    s_logger.Error("[format]# Invalid.");
                    return RESULT_FAIL_FORMAT_SEPARATOR;
                }

                return 0;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : Separator(#) : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check "##" Line
        /// </summary>
        private long CheckSeparatorLine2(string i_strLineData)
        {
            // The fifth line must be exactly "##", with no spaces or other items.
            try
            {
                if (!i_strLineData.Equals(VersionFileUtil.SEPARATOR_TYPE2))
                {
                    s_logger.Error("[format]## Invalid.");
                    return RESULT_FAIL_FORMAT_SEPARATOR;
                }

                return 0;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : Separator(##) : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check "SET_ID" Line
        /// </summary>
        private long CheckSetID(string i_strLineData, string i_strSetID,
            out long o_nSetID, out int o_nCount)
        {
            // Both outputs stay 0 on every failure path and are set only after all checks pass.
            o_nSetID = 0;
            o_nCount = 0;
            string[] strLineItemList = FirmFileUtil.GetLineItemList(i_strLineData, ",");

            // Check Line Items Count
            try
            {
                if ((strLineItemList.Length != ITEM_COUNT)
                    || (!strLineItemList[0].Equals(VersionFileUtil.HEAD_SET_ID)))
                {
                    s_logger.Error("[format]SetID Items Invalid.");
                    return RESULT_FAIL_FORMAT_SET_ID;
                }
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : SetID : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }

            // Check SetID Length
            if ((strLineItemList[1].Length == 0)
                || (strLineItemList[1].Length != 20))
            {
                // The value must be exactly 20 characters: a 17-digit set ID followed by a 3-digit
                // update count.
                s_logger.Error("[format]SetID length error [{0}]", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_SET_ID;
            }

            // Check SetID
            try
            {
                // Check Regex
                if (!FirmFileUtil.CheckNumber(strLineItemList[1]))
                {
                    // CheckNumber must accept the value before it is compared and parsed.
                    s_logger.Error("[format]SetID Regex error [{0}]", strLineItemList[1]);
                    return RESULT_FAIL_FORMAT_SET_ID;
                }

                // Check Match Input and File
                if (!strLineItemList[1].Equals(i_strSetID))
                {
                    s_logger.Error("[format]Not SetID : [Input]{0} [File]{1}",
                        i_strSetID, strLineItemList[1]);
                    return RESULT_FAIL_FORMAT_SET_ID;
                }

                // Parsing reads i_strSetID, which equals the file value at this point; a 17-digit
                // number fits in a long and the last three digits fit in an int.
                o_nSetID = long.Parse(i_strSetID.Substring(0, VersionFileUtil.MAX_SET_ID));
                o_nCount = int.Parse(i_strSetID.Substring(VersionFileUtil.MAX_SET_ID));

                return 0;
            }
            catch (CdsException)
            {
                s_logger.Error("checkSetID interrupted : SetID error [{0}]", strLineItemList[1]);
                throw;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : SetID : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check "FIRM_INFO" Line
        /// </summary>
        private long CheckFirmInfoLine(string i_strLineData, out string o_strFirmInfo)
        {
            // Requires two items with the FIRM_INFO header and a value of 1 to 128 characters that
            // passes CheckAscii.
            o_strFirmInfo = string.Empty;
            string[] strLineItemList = FirmFileUtil.GetLineItemList(i_strLineData, ",");

            // Check Line Items Count
            try
            {
                if ((strLineItemList.Length != ITEM_COUNT)
                    || (!strLineItemList[0].Equals(VersionFileUtil.HEAD_FIRM_INFO)))
                {
                    s_logger.Error("[format]FirmInfo Items Invalid.");
                    return RESULT_FAIL_FORMAT_FIRM_INFO;
                }
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : FirmInfo- string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }

            // Check FirmInfo Length
            if ((strLineItemList[1].Length == 0)
                || (strLineItemList[1].Length > VersionFileUtil.MAX_FIRM_INFO))
            {
                s_logger.Error("[format]firmInfo length error [{0}]", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRM_INFO;
            }

            // Check FirmInfo Regex
            if (!FirmFileUtil.CheckAscii(strLineItemList[1]))
            {
                s_logger.Error("[format]firmInfo is invalid [{0}]", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRM_INFO;
            }

            o_strFirmInfo = strLineItemList[1];

            return 0;
        }

        /// <summary>
        /// Check "FIRM_LABEL" Line
        /// </summary>
        private long CheckFirmLabelLine(string i_strLineData, out string o_strFirmLabel)
        {
            // Requires two items with the FIRM_LABEL header and a value of 1 to 64 characters that
            // passes CheckAscii.
            o_strFirmLabel = string.Empty;
            string[] strLineItemList = FirmFileUtil.GetLineItemList(i_strLineData, ",");

            // Check Line Items Count
            try
            {
                if ((strLineItemList.Length != ITEM_COUNT)
                    || (!strLineItemList[0].Equals(VersionFileUtil.HEAD_FIRM_LABEL)))
                {
                    s_logger.Error("[format]FirmLabel Items Invalid.");
                    return RESULT_FAIL_FORMAT_FIRM_LABEL;
                }
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : FirmLabel : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }

            // Check FirmLabel Length
            if ((strLineItemList[1].Length == 0)
                || (strLineItemList[1].Length > VersionFileUtil.MAX_FIRM_LABEL))
            {
                s_logger.Error("[format]firmLabel length error [{0}]", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRM_LABEL;
            }

            // Check FirmLabel Regex
            if (!FirmFileUtil.CheckAscii(strLineItemList[1]))
            {
                s_logger.Error("[format]firmLabel is invalid [{0}]", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRM_LABEL;
            }

            o_strFirmLabel = strLineItemList[1];

            return 0;
        }

        /// <summary>
        /// Check Firm Version File Lines
        /// </summary>
        private long CheckData(string[] i_strLineDataList, int i_nCheckedIndex, string i_strFilePath, bool i_isAddset,
            out ArrayList o_oFirmDataList)
        {
            o_oFirmDataList = null;
            // Starts at the column title line. Each later row is checked and collected only if
            // every check passes, and o_oFirmDataList stays null on any failure.
            int iDataIndex = i_nCheckedIndex;

            // 第十行目：タイトル行
            long lErrorCode = this.CheckDataColumnLine(i_strLineDataList[iDataIndex++]);
            if (lErrorCode != 0)
            {
                // Reports i_nCheckedIndex + 1, the 1-based number of the title line, for example
                // 10 for index 9.
                s_logger.Error(VersionFileUtil.LINE_ERROR_MSG_FORMAT, i_nCheckedIndex + 1,
                    "DataColumn");
                return lErrorCode;
            }

            ArrayList oFirmDataList = new ArrayList();
            // Counts language rows for the addset rule that is checked after the loop.
            int iLangCount = 0;

            // 第十一行目以降：FirmWareInfo
            for (int iLineCount = iDataIndex; iLineCount < i_strLineDataList.Length; iLineCount++)
            {
                // Empty lines, such as a trailing blank line, are skipped anywhere among the rows.
                if (i_strLineDataList[iLineCount].Length == 0)
                {
                    continue;
                }

                FirmVersionInfoData oVersionData;
                // The rows accepted so far are passed in, so duplicates and version mismatches are
                // judged against earlier rows of the same file.
                lErrorCode = this.CheckFirmWareInfoLine(i_strLineDataList[iLineCount], i_strFilePath, i_isAddset,
                    oFirmDataList, out oVersionData);

                // Skip duplicated FirmInfo
                if (lErrorCode == RESULT_WARN_FORMAT_FILENAME_DUPLICATION_FIRM_TYPE)
                {
                    // A row repeating an accepted FirmType and file name is dropped without error,
                    // and the first occurrence is kept.
                    lErrorCode = 0;
                    continue;
                }

                if (lErrorCode != 0)
                {
                    s_logger.Error(VersionFileUtil.LINE_ERROR_MSG_FORMAT, iLineCount + 1, "FirmWareInfo");
                    return lErrorCode;
                }

                try
                {
                    // A CONTENTS_LIST_VER row is rejected in addset mode or when one was already
                    // seen; otherwise it switches m_setType to XPT2.
                    lErrorCode = this.CheckContentsListInfo(oVersionData, i_isAddset);
                    if (lErrorCode != 0)
                    {
                        return lErrorCode;
                    }

                    // In addset mode, counts rows whose FirmType starts with the language prefix
                    // of the current set type.
                    this.CheckAddSetData(oVersionData, i_isAddset, ref iLangCount);
                }
                catch (CdsException)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    s_logger.Error(e, "Error : Firm Type : string operation error");
                    throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
                }

                // Hold FIRM data
                oFirmDataList.Add(oVersionData);
            }

            // Check FirmInfo Count
            lErrorCode = this.CheckFirmInfoLine(oFirmDataList, i_isAddset, iLangCount);
            // Fails when no row was accepted, or, in addset mode, when no language row was found.
            if (lErrorCode != 0)
            {
                return lErrorCode;
            }

            o_oFirmDataList = oFirmDataList;

            return 0;
        }

        /// <summary>
        /// Check "optlang FirmType And SetType"
        /// </summary>
        private long CheckContentsListInfo(FirmVersionInfoData i_versionData, bool i_isAddset)
        {
            // Check CONTENTS_LIST_VER
            if (i_versionData.FirmType.Equals(FIRM_TYPE_CONTENTSLIST))
            {
                // CONTENTS_LIST_VER is allowed only once and only in a base set; a second one
                // fails because m_setType is already XPT2.
                if ((i_isAddset) || (this.m_setType == CdsConst.FirmSetType.XPT2))
                {
                    s_logger.Error("[format]CONTENTS_LIST_VER Invalid.");
                    return RESULT_FAIL_FORMAT_FIRMWAREINFO;
                }

                // The switch persists on the instance and decides which language prefix later
                // addset checks use.
                this.m_setType = CdsConst.FirmSetType.XPT2;
            }

            return 0;
        }

        /// <summary>
        /// "Set AddSet Data"
        /// </summary>
        private void CheckAddSetData(FirmVersionInfoData i_versionData, bool i_isAddset,
            ref int i_langCount)
        {
            // IsAddset
            if (!i_isAddset)
            {
                // Only addset rows are counted; base set rows return here without touching the
                // counter.
                return;
            }

            // Lang Count
            if (((this.m_setType == CdsConst.FirmSetType.XPT1)
                && i_versionData.FirmType.StartsWith(FIRM_TYPE_LABEL_LANG))
                ||
                ((this.m_setType == CdsConst.FirmSetType.XPT2)
                && i_versionData.FirmType.StartsWith(FIRM_TYPE_LABEL_OPLANG)))
            {
                // Matching is by StartsWith, so any FirmType beginning with LANG under XPT1, or
                // with optlang under XPT2, counts once per row.
                i_langCount += 1;
            }
        }

        /// <summary>
        /// Check "FirmInfo Count"
        /// </summary>
        private long CheckFirmInfoLine(ArrayList i_checkedDataList, bool i_isAddset, int i_langCount)
        {
            // FIRM data
            if (i_checkedDataList.Count == 0)
            {
                // An empty list means the rows after the title were all blank or dropped as
                // duplicates.
                s_logger.Error("[format]Firm Info is nothing.");
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // An addset must contain at least one language row for its set type.
            if (i_isAddset && (i_langCount == 0))
            {
                s_logger.Error("[format]FirmType [LANG/optlang] Count is 0");
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            return 0;
        }

        /// <summary>
        /// Check "Firm Version Info Title Line"
        /// </summary>
        private long CheckDataColumnLine(string i_strLineData)
        {
            // The title line must have exactly five headers in the order FIRM_TYPE,
            // FIRM_FILE_NAME, FIRM_VERSION, FIRM_REVISION, NO_DL_FLG.
            string[] strLineItemList = FirmFileUtil.GetLineItemList(i_strLineData, ",");

            // Check Line Item Count and Header Name
            try
            {
                if ((strLineItemList.Length != ITEM_DATA_COUNT)
                    || (!strLineItemList[0].Equals(VersionFileUtil.HEAD_FIRM_TYPE))
                    || (!strLineItemList[1].Equals(VersionFileUtil.HEAD_FILE_NAME))
                    || (!strLineItemList[2].Equals(VersionFileUtil.HEAD_FIRM_VERSION))
                    || (!strLineItemList[3].Equals(VersionFileUtil.HEAD_FIRM_REVISION))
                    || (!strLineItemList[4].Equals(VersionFileUtil.HEAD_NO_DL_FLG)))
                {
                    s_logger.Error("[format]FirmwareInfo TitleLine Items Invalid.");
                    return RESULT_FAIL_FORMAT_FIRMWAREINFO;
                }

                return 0;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : Data title : string operation error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check Firm Information Line（Firmware type，Firmware File Name，Firmware version，
        /// Firmware revision，NO_DL_FLG）
        /// </summary>
        private long CheckFirmWareInfoLine(string i_strLineData, string i_strFilePath,
            bool i_isAddFlag, ArrayList i_oCheckedDataList,
            out FirmVersionInfoData o_oVersionData)
        {
            // Runs the row checks in order: item format with duplicate detection, version
            // consistency within the file, cross-set firm types for addsets, the NO_DL_FLG value,
            // and the firmware file's presence in target mode. The row becomes a
            // FirmVersionInfoData only when all of them pass.
            o_oVersionData = null;
            string[] strLineItemList = FirmFileUtil.GetLineItemList(i_strLineData, ",");

            // Check Line Items(5 items)
            long lErrorCode = this.CheckFirmWareInfoFormat(strLineItemList, i_oCheckedDataList);
            if (lErrorCode != 0)
            {
                return lErrorCode;
            }

            // Check Same File
            lErrorCode = this.CheckFirmTypeAndVersion((FirmVersionInfoData[])i_oCheckedDataList.ToArray(typeof(FirmVersionInfoData)),
                strLineItemList[0], strLineItemList[2]);
            // A row whose FirmType already appeared with a different version under CompareFirmVer
            // fails, so each firm type carries one version per file.
            if (lErrorCode != 0)
            {
                return lErrorCode;
            }

            // Check Duplicate FirmType
            if (i_isAddFlag)
            {
                // Addset rows must also agree with the base set and the addsets appended earlier.
                lErrorCode = this.CheckFirmTypeForAddset(strLineItemList[0], strLineItemList[2]);
                if (lErrorCode != 0)
                {
                    return lErrorCode;
                }
            }

            // Check NO_DL_FLG：1 only
            if ((strLineItemList[4].Length >= 2)
                || ((strLineItemList[4].Length == 1) && !strLineItemList[4].Equals("1")))
            {
                // NO_DL_FLG may be empty or "1"; any other value, such as "0" or "11", fails.
                s_logger.Error("[format]NO_DL_FLG is Invalid [{0}]", strLineItemList[4]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // Check Exist Firm File
            if (this.TargetFlag && !FirmFileUtil.CheckFileExists(i_strFilePath, strLineItemList[1]))
            {
                // Skip Check FirmFile For Addset Availability 
                if (i_isAddFlag && FirmFileUtil.CheckFileExists(this.FirmData.BasesetInfo.FirmFilePath, strLineItemList[1]))
                {
                    // In addset mode, a file missing beside the addset's version file is accepted
                    // when it exists in the base set's folder; lErrorCode is 0 at this point.
                    o_oVersionData = new FirmVersionInfoData(strLineItemList);
                    return lErrorCode;
                }

                // In target mode every listed firmware file must exist in one of these folders.
                s_logger.Error("[format]FirmFile not found : {0}", strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // Outside target mode the firmware files are not looked for at all.
            o_oVersionData = new FirmVersionInfoData(strLineItemList);

            return lErrorCode;
        }

        /// <summary>
        /// Check "FirmWare Info"
        /// </summary>
        private long CheckFirmWareInfoFormat(string[] i_strLineItemList, ArrayList i_checkedDataList)
        {
            // Check Line Items(5 items)
            if (i_strLineItemList.Length != ITEM_DATA_COUNT)
            {
                // The row must have five items. FirmType (1 to 32 characters), file name (1 to
                // 128) and version (1 to 64) must each pass CheckAscii, and the file name must
                // also pass CheckFileName.
                s_logger.Error("[format]FirmWareInfo Line Items Invalid.");
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // Check FirmType Length
            if ((i_strLineItemList[0].Length == 0)
                || (i_strLineItemList[0].Length > VersionFileUtil.MAX_FIRM_TYPE))
            {
                s_logger.Error("[format]FirmType length error [{0}]", i_strLineItemList[0]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // FullWidth Check
            if (!FirmFileUtil.CheckAscii(i_strLineItemList[0]))
            {
                s_logger.Error("[format]FirmType is no ASCII [{0}]", i_strLineItemList[0]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // Check FirmFileName Length
            if ((i_strLineItemList[1].Length == 0)
                || (i_strLineItemList[1].Length > VersionFileUtil.MAX_FIRM_FILENAME))
            {
                s_logger.Error("[format]FirmFileName length error [{0}]", i_strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // FullWidth Check and FirmName Check
            if (!FirmFileUtil.CheckAscii(i_strLineItemList[1]) || !FirmFileUtil.CheckFileName(i_strLineItemList[1]))
            {
                s_logger.Error("[format]FirmFileName is no Match [{0}]", i_strLineItemList[1]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // The duplicate check runs before the version checks, so a repeated FirmType and file
            // name row is skipped by CheckData even if its version field is invalid.
            long lErrorCode = this.CheckFirmFile((FirmVersionInfoData[])i_checkedDataList.ToArray(typeof(FirmVersionInfoData)),
                i_strLineItemList[0], i_strLineItemList[1]);
            if (lErrorCode != 0)
            {
                return lErrorCode;
            }

            // Check FirmVersion Length
            if ((i_strLineItemList[2].Length == 0)
                || (i_strLineItemList[2].Length > VersionFileUtil.MAX_FIRM_VERSION))
            {
                s_logger.Error("[format]FirmVersion length error [{0}]", i_strLineItemList[2]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            // FullWidth Check
            if (!FirmFileUtil.CheckAscii(i_strLineItemList[2]))
            {
                s_logger.Error("[format]FirmVersion is no ASCII [{0}]", i_strLineItemList[2]);
                return RESULT_FAIL_FORMAT_FIRMWAREINFO;
            }

            return 0;
        }

        /// <summary>
        /// Check DataBand For Lager Addset
        /// </summary>
        private long CheckDataBandForAddset(List<DeviceProduct> i_addsetDataBandList)
        {
            // Check Model DataBand Count
            if (FirmData.BasesetInfo.DeviceProductInfoList.Count != i_addsetDataBandList.Count)
            {
                // The addset must have as many bands as the base set.
                s_logger.Error("[format]Model Databand count : {0} (baseset count : {1})",
                    i_addsetDataBandList.Count, FirmData.BasesetInfo.DeviceProductInfoList.Count);
                return RESULT_FAIL_FORMAT_DATA_BAND;
            }

            // Check Model DataBand Value
            for (int iCount = 0; iCount < i_addsetDataBandList.Count; iCount++)
            {
                // Both lists are sorted by AddDataBandList, so comparing From and To index by
                // index detects any band that differs.
                if (i_addsetDataBandList[iCount].DataBandFrom.CompareTo(FirmData.BasesetInfo.DeviceProductInfoList[iCount].DataBandFrom) != 0
                    || i_addsetDataBandList[iCount].DataBandTo.CompareTo(FirmData.BasesetInfo.DeviceProductInfoList[iCount].DataBandTo) != 0)
                {
                    s_logger.Error("[format]Model Databand is no baseset : {0} to {1}",
                        i_addsetDataBandList[iCount].DataBandFrom, i_addsetDataBandList[iCount].DataBandTo);
                    return RESULT_FAIL_FORMAT_DATA_BAND;
                }
            }

            return 0;
        }

        /// <summary>
        /// Check DuplicableAddset
        /// </summary>
        private long CheckDuplicableAddset(string i_strFirmInfo, string i_strFirmLabel)
        {
            // FirmInfo and FirmLabel must not both equal those of an addset already appended;
            // matching only one of the two is allowed.
            try
            {
                // Check Duplicate FirmLabel And FirmInfo For AddSet
                if (FirmData.BasesetInfo.AdditionaSetList.Any(
                    a => (a.FirmInfo == i_strFirmInfo) && (a.FirmLabel == i_strFirmLabel)))
                {
                    s_logger.Error("Duplicable : [FirmLabel]{0} [FirmInfo]{1}",
                        i_strFirmLabel, i_strFirmInfo);
                    return RESULT_FAIL_FORMAT_FIRM_INFO;
                }

                return 0;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : FirmInfo, FirmLabel check error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "FirmInfo, FirmLabel check error", e);
            }
        }

        /// <summary>
        /// Check "Firm File" File Name, FirmType
        /// </summary>
        private long CheckFirmFile(FirmVersionInfoData[] i_oFirmList, string i_strFirmType, string i_strFirmFile)
        {
            // Returns the duplicate warning code, not a failure, when an earlier row has the same
            // FirmType and the same file name; CheckData skips such rows.
            try
            {
                if (i_oFirmList.Any(f => (f.FirmType == i_strFirmType) && (f.FileName == i_strFirmFile)))
                {
                    s_logger.Error("FirmType/FileName is Same : [{0}]/[{1}]", i_strFirmType, i_strFirmFile);
                    return RESULT_WARN_FORMAT_FILENAME_DUPLICATION_FIRM_TYPE;
                }

                return 0;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : FirmType/FileName comparison error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check "Same SetFirmType And Version"
        /// </summary>
        private long CheckFirmTypeAndVersion(FirmVersionInfoData[] i_oFirmList,
            string i_strFirmType, string i_strVersion)
        {
            // Fails when an earlier row of the file has the same FirmType with a version that
            // differs under CompareFirmVer; a FirmType not seen before always passes.
            try
            {
                if (i_oFirmList.Any(f => (f.FirmType == i_strFirmType)
                            && (FirmUtil.CompareFirmVer(f.Version, i_strVersion) != 0)))
                {
                    s_logger.Error("[format]FirmVersion is no Match : {0}", i_strFirmType);
                    return RESULT_FAIL_FORMAT_FIRMWAREINFO;
                }

                return 0;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : FirmType comparison error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check "Same Set FirmType"
        /// </summary>
        private long CheckFirmType(FirmVersionInfoData[] i_oFirmList, string i_strFirmType, string i_strVersion)
        {
            // Compares an addset row with the rows of another set that share its FirmType. The
            // versions must match, and a language type under the base set's set type may not
            // repeat across sets.
            try
            {
                foreach (FirmVersionInfoData oFirmInfoData in i_oFirmList.Where(f => f.FirmType == i_strFirmType))
                {
                    // Check Version
                    if (FirmUtil.CompareFirmVer(oFirmInfoData.Version, i_strVersion) != 0)
                    {
                        s_logger.Error("[format]FirmVersion is no Match : {0}", i_strFirmType);
                        return RESULT_FAIL_FORMAT_FIRMWAREINFO;
                    }

                    // Basic Check
                    if ((this.m_setType == CdsConst.FirmSetType.XPT1)
                        && (i_strFirmType.StartsWith(FIRM_TYPE_LABEL_LANG)))
                    {
                        // The prefix test is on the row's own FirmType, and the set type is the
                        // one fixed while the base set was checked.
                        s_logger.Error("[format]Same Lang FirmType : {0}", i_strFirmType);
                        return RESULT_FAIL_FORMAT_FIRMWAREINFO;
                    }

                    // OpLang Check
                    if ((this.m_setType == CdsConst.FirmSetType.XPT2)
                        && (i_strFirmType.StartsWith(FIRM_TYPE_LABEL_OPLANG)))
                    {
                        s_logger.Error("[format]Same optlang FirmType : {0}", i_strFirmType);
                        return RESULT_FAIL_FORMAT_FIRMWAREINFO;
                    }
                }

                return 0;
            }
            catch (System.Exception e)
            {
                s_logger.Error(e, "Error : FirmType comparison error");
                throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL, "string operation error", e);
            }
        }

        /// <summary>
        /// Check Duplicate FirmType For Lager Addset
        /// </summary>
        private long CheckFirmTypeForAddset(string i_strFirmType, string i_strVersion)
        {
            // Check BaseSet
            long lErrCode = CheckFirmType(FirmData.BasesetInfo.FirmInfoList, i_strFirmType, i_strVersion);
            // The base set's rows are checked first, then those of each addset appended so far,
            // and the first mismatch is returned.
            if (lErrCode != 0)
            {
                s_logger.Error("Check Baseset/Addset FirmType error.");
                return lErrCode;
            }

            // Check Addset
            foreach (AdditionalSet oAddSetData in FirmData.BasesetInfo.AdditionaSetList)
            {
                lErrCode = CheckFirmType(oAddSetData.FirmInfoList, i_strFirmType, i_strVersion);
                if (lErrCode != 0)
                {
                    s_logger.Error("Check Other Addset FirmType error.");
                    return lErrCode;
                }
            }

            // All sets passed, so lErrCode is 0 here.
            return lErrCode;
        }

        /// <summary>
        /// Check Regist Control Data For Baseset
        /// </summary>
        private void CheckRegistFirm(CdsServiceProvider i_provider)
        {
            // Looks up the stored base set by the parsed set ID. If it exists, its group must be
            // among the stored groups, the mode decides the change type, and
            // CheckUpdateCountDataBand refines it. Without a stored base set the type is left
            // unchanged and the group ID stays Guid.Empty.
            Guid firmGroupId = Guid.Empty;
            var firmGroupList = i_provider.GetFirmGroups();
            var oBaseset = i_provider.GetBaseSet(this.FirmData.BasesetInfo.BaseSetId);

            if (oBaseset != null)
            {
                var oFirmGroup = firmGroupList?.
                    FirstOrDefault(p => p.FirmGroupId.Equals(oBaseset.FirmGroupId));

                // A stored base set whose group is missing, or a null group list, is treated as a
                // processing failure.
                if (oFirmGroup == null)
                {
                    s_logger.Error("FirmGroup info is none [GroupID] : {0}", oBaseset.FirmGroupId);
                    throw new CdsException(CODE_ERROR, RESULT_FAIL_FILL,
                        "FirmGroup Info is none");
                }

                firmGroupId = oFirmGroup.FirmGroupId;

                if (this.TargetFlag)
                {
                    this.SetTargetFirmRegistType(oBaseset, oFirmGroup);
                }
                else
                {
                    this.SetVersionFirmRegistType(oBaseset, oFirmGroup);
                }
                // Runs after the mode decision, because it refines the Skip and Update choices.
                CheckUpdateCountDataBand(oBaseset);
            }

            // Runs in every case, so a new base set still fails when its group name and version
            // already belong to a stored group.
            CheckFirmGroupInfo(firmGroupList, firmGroupId);
        }

        private void SetTargetFirmRegistType(CdsService.Model.BaseSet i_baseSet, CdsService.Model.FirmGroup i_groupData)
        {
            // Target mode defaults to Update of the stored group. When the group has files, stored
            // count 3 against file count 2 throws, 2 against 2 gives Skip, and 1 against 2 stays
            // Update; when it has none, Update is kept whatever the counts.
            this.RegistInfoChangeType = ChangeType.Update;
            this.m_backUpGroup = i_groupData;

            if ((i_baseSet.UpdateCount > FirmData.BasesetInfo.UpdateCount) && i_groupData.FileExists)
            {
                s_logger.Error("Same Firm is registed [BasesetID] : {0}", i_baseSet.BaseSetId);
                throw new CdsException(RESULT_WARN,
                    RESULT_WARN_INSERT_BIGGER_DATA);
            }

            if ((i_baseSet.UpdateCount == FirmData.BasesetInfo.UpdateCount) && i_groupData.FileExists)
            {
                this.RegistInfoChangeType = ChangeType.Skip;
                this.m_backUpGroup = null;
            }
        }

        private void SetVersionFirmRegistType(CdsService.Model.BaseSet i_baseSet, CdsService.Model.FirmGroup i_groupData)
        {
            // Version-only mode defaults to Skip and updates only when the file's update count is
            // higher and the stored group has no files. For example, stored 1 and file 2 give
            // Update without files and Skip with files.
            this.RegistInfoChangeType = ChangeType.Skip;

            if ((i_baseSet.UpdateCount < FirmData.BasesetInfo.UpdateCount) && !i_groupData.FileExists)
            {
                this.RegistInfoChangeType = ChangeType.Update;
                this.m_backUpGroup = i_groupData;
            }
        }

        private void CheckUpdateCountDataBand(CdsService.Model.BaseSet i_baseSet)
        {
            // Compares the stored band update count with the file's update count. For example, a
            // Skip with stored band count 2 and file count 4 becomes CahngeDataBandOnly, and an
            // Update with stored band count 6 and file count 4 becomes NotChangeDataBandOnly.
            if ((i_baseSet.UpdateCountDataBand < FirmData.BasesetInfo.UpdateCount)
                && (this.RegistInfoChangeType == ChangeType.Skip))
            {
                this.RegistInfoChangeType = ChangeType.CahngeDataBandOnly;
                return;
            }

            if ((i_baseSet.UpdateCountDataBand > FirmData.BasesetInfo.UpdateCount)
                && (this.RegistInfoChangeType == ChangeType.Update))
            {
                this.RegistInfoChangeType = ChangeType.NotChangeDataBandOnly;
                // The higher stored band count replaces the file's value in the base set data
                // handed to RegistData.
                FirmData.BasesetInfo.UpdateCountDataBand = i_baseSet.UpdateCountDataBand;
            }
        }

        private void CheckFirmGroupInfo(IEnumerable<CdsService.Model.FirmGroup> i_groupList, Guid i_groupId)
        {
            // A stored group with the same name and version is a conflict when this base set is
            // new or belongs to a different group; re-registering a base set of the same group
            // passes.
            CdsService.Model.FirmGroup oSameGroup = this.GetFirmGroup(i_groupList,
                FirmData.FirmGroupInfo.FirmGroupName,
                FirmData.FirmGroupInfo.FirmGroupVersion);

            if (oSameGroup != null)
            {
                // For example, a new base set (group ID Guid.Empty) whose name and version match
                // one stored group throws RESULT_FAIL_SAME_FIRMGROUP with the set ID as argument.
                if ((i_groupId == Guid.Empty) || (oSameGroup.FirmGroupId != i_groupId))
                {
                    s_logger.Error("same Group registed.");
                    throw new CdsException(RESULT_WARN,
                        RESULT_FAIL_SAME_FIRMGROUP,
                        new string[] { FirmData.BasesetInfo.BaseSetId.ToString() });
                }
            }
        }

        /// <summary>
        /// GetFirmGroup By FirmName And Version
        /// </summary>
        private CdsService.Model.FirmGroup GetFirmGroup(IEnumerable<CdsService.Model.FirmGroup> i_firmGroupList, string i_groupName, string i_groupVer)
        {
            // The name is compared with ordinal Equals and the version with CompareGroupVer; the
            // null-conditional gives null for a null list.
            IEnumerable<CdsService.Model.FirmGroup> oGroupList =
                i_firmGroupList?.Where(p => ((p.FirmGroupName.Equals(i_groupName))
                && (FirmUtil.CompareGroupVer(p.FirmGroupVersion, i_groupVer) == 0)));

            // Zero matches and more than one match both give null, so CheckFirmGroupInfo reports a
            // conflict only for a single matching group.
            if ((oGroupList == null) || (oGroupList.Count() != 1))
            {
                return null;
            }

            return oGroupList.First();
        }

        /// <summary>
        /// Check Regist Control Data For Addset
        /// </summary>
        private void CheckRegistAddset(CdsServiceProvider i_provider)
        {
            try
            {
                if (this.RegistInfoChangeType == ChangeType.Skip)
                {
                    s_logger.Info("Skip ID : {0}", this.FirmData.BasesetInfo.BaseSetId);
                    return;
                }

                // No stored base sets means no addset ID can collide.
                List<long> baseSetIdList = i_provider.GetBaseSetIds().ToList();
                if (!baseSetIdList.Any())
                {
                    return;
                }

                // The current base set is excluded, so addset IDs already stored under it may be
                // reused.
                foreach (long baseSetId in baseSetIdList.Where(b => b != this.FirmData.BasesetInfo.BaseSetId))
                {
                    List<long> addSetIdList = i_provider.GetAdditionalSets(baseSetId)
                        .Select(addSet => addSet.AdditionalSetId).ToList();

                    // Picks the first addset of this data whose ID is stored under another base
                    // set; when none matches, the result is 0.
                    long sameSetId = this.FirmData.BasesetInfo.AdditionaSetList.FirstOrDefault(
                        a => addSetIdList.Contains(a.AdditionalSetId))?.AdditionalSetId ?? 0;

                    // A collision is reported as a RESULT_WARN CdsException carrying the colliding
                    // set ID.
                    if (sameSetId != 0)
                    {
                        s_logger.Error("SetID is Registed : {0}", sameSetId);
                        throw new CdsException(RESULT_WARN,
                            RESULT_FAIL_SAME_SETID, new string[] { sameSetId.ToString() });
                    }
                }
            }
            catch (CdsException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                // Non-CdsException failures are logged and rethrown unchanged, not wrapped.
                s_logger.Error(e, "Error occurred.");
                throw;
            }
        }

        /// <summary>
        /// Registration decision chosen by CheckRegistData; CheckDataBand, CheckDelivery and
        /// RegistData branch on it.
        /// </summary>
        public enum ChangeType : int
        {
            /// <summary>
            /// No stored base set has this ID, so the group and the base set are registered fresh.
            /// </summary>
            New,
            /// <summary>
            /// Stored firmware records of the base set are deleted and registered again, bands
            /// included.
            /// </summary>
            Update,
            /// <summary>
            /// The stored data is kept as is and nothing is written.
            /// </summary>
            Skip,
            /// <summary>
            /// Only the device to base set relations are replaced, because only the band update
            /// count has advanced.
            /// </summary>
            CahngeDataBandOnly,
            /// <summary>
            /// Firmware is replaced, while the stored bands and their higher band update count are
            /// kept.
            /// </summary>
            NotChangeDataBandOnly
        }
    }
}
