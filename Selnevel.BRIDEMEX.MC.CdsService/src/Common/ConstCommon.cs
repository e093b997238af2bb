/*
 * Central table of numeric and string codes shared across the service. It covers protocol and
 * category codes, database status flags, delivery and update states, method and operator codes,
 * error codes, folder and config names, firmware series identifiers, and import and distribution
 * states. The method codes mirror the method byte of ResultCode, and the op-type codes mirror its
 * operator nibble. Several members repeat values defined in CdsConst, so both must be changed
 * together.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    public static class ConstCommon
    {
        #region Protocol Code

        // constant
        public const byte CODE_PROTOCOL_HTTP = 1;
        /// <summary>
        /// Protocol codes are bytes starting at 1; no value is defined for 0.
        /// </summary>
        public const byte CODE_PROTOCOL_HTTPS = 2;

        #endregion

        #region FirmType

        /// <summary>
        /// The two prefixes here are matched with StartsWith in FirmUtil to pick out language
        /// components.
        /// </summary>
        public const string CODE_FRM_TYPE_FRMGROUP = "FIRM-GROUP";
        public const string CODE_FRM_TYPE_CONTENTS_LIST = "CONTENTS_LIST_VER";
        public const string FRM_TYPE_LANG_PREFIX = "LANG";
        public const string FRM_TYPE_OPTLANG_PREFIX = "optlang";
        #endregion

        #region Set kind

        /// <summary>
        /// Same values as CdsConst.FirmSetType (XPT1 = 0, XPT2 = 1).
        /// </summary>
        public const int SET_TYPE_XPT1 = 0;
        public const int SET_TYPE_XPT2 = 1;
        #endregion

        #region Firm/Frmgroup Status Code

        // valid_firm_table.frm_status
        public const byte CODE_FRM_STATUS_PUBLIC = 1;
        /// <summary>
        /// Status values start at 1; 0 has no named value.
        /// </summary>
        public const byte CODE_FRM_STATUS_STOP = 2;
        public const byte CODE_FRM_STATUS_DELETE = 3;

        // valid_firm_table.changesoft_id
        public const int CODE_COMP_ID_AUTOUP = 1;
        /// <summary>
        /// These component IDs share their values 1 and 2 with CODE_UPDATE_ID_AUTO and
        /// CODE_UPDATE_ID_DIFF.
        /// </summary>
        public const int CODE_COMP_ID_DIFF = 2;
        // valid_firm_table.auto_up_on
        public const int CODE_COMP_AUTOUP_ON = 0;
        /// <summary>
        /// Here "on" is 0 and "off" is 1, the reverse of a boolean reading, and diff_up_on below
        /// follows the same pattern. Code reading these columns must compare against the constants
        /// rather than treat the value as true or false.
        /// </summary>
        public const int CODE_COMP_AUTOUP_OFF = 1;
        // valid_firm_table.diff_up_on
        public const int CODE_COMP_DIFF_ON = 0;
        public const int CODE_COMP_DIFF_OFF = 1;
        #endregion

        #region Document Type

        /// <summary>
        /// Document type codes are bytes from 1 to 4.
        /// </summary>
        public const byte CODE_DOC_TYPE_RELEASE = 1;
        public const byte CODE_DOC_TYPE_EULA_FIRM = 2;
        public const byte CODE_DOC_TYPE_EULA_APP = 3;
        public const byte CODE_DOC_TYPE_MAINTE = 4;
        #endregion

        #region Time Type

        public const int CODE_TIME_TYPE_IMMEDIATE = 0;
        public const int CODE_TIME_TYPE_SPECIFY = 1;
        #endregion

        #region Op Type

        /// <summary>
        /// Values 1 to 6 equal ResultCode's operator field shifted right by 24 bits. For example,
        /// CODE_OP_TYPE_UPDATER = 2 corresponds to CER_OPERATOR_UPDATER = 0x02000000, and
        /// PERIODICUP = 6 pairs with CER_OPERATOR_REGULAR_UPDATE.
        /// </summary>
        public const int CODE_OP_TYPE_UNDEFINED = 0;
        public const int CODE_OP_TYPE_CDS = 1;
        public const int CODE_OP_TYPE_UPDATER = 2;
        public const int CODE_OP_TYPE_UGW = 3;
        public const int CODE_OP_TYPE_SERVICEMAN = 4;
        public const int CODE_OP_TYPE_USER = 5;
        public const int CODE_OP_TYPE_PERIODICUP = 6;
        #endregion

        #region Delivery Status Code

        /// <summary>
        /// Stored delivery states are bytes from 0 to 8.
        /// </summary>
        public const byte CODE_DELI_STATUS_WAIT_COM = 0;
        public const byte CODE_DELI_STATUS_NEW = 1;
        public const byte CODE_DELI_STATUS_DELIVERY_WAIT = 2;
        public const byte CODE_DELI_STATUS_RECEIVING = 3;
        public const byte CODE_DELI_STATUS_RECEIVED = 4;
        public const byte CODE_DELI_STATUS_UPDATING = 5;
        public const byte CODE_DELI_STATUS_COMPLETE = 6;
        public const byte CODE_DELI_STATUS_ERROR = 7;
        public const byte CODE_DELI_STATUS_CANCEL = 8;
        // tentative
        public const int CODE_DELI_STATUS_NOT_EXIST = -1;
        public const int CODE_DELI_STATUS_UPDATE_UNNECESSARY = -2;
        public const int CODE_DELI_STATUS_PRE_DELIVERY_ERROR = -3;
        #endregion

        #region Update ID Code

        public const int CODE_UPDATE_ID_AUTO = 1;
        public const int CODE_UPDATE_ID_DIFF = 2;
        //update_config.auto_up_on
        public const int CODE_UP_AUTO_ON = 0;
        /// <summary>
        /// As with valid_firm_table, update_config.auto_up_on stores 0 for on and 1 for off.
        /// </summary>
        public const int CODE_UP_AUTO_OFF = 1;
        //update_config.diff_up_on
        public const int CODE_UP_DIFF_DIFF = 0;
        public const int CODE_UP_DIFF_ALL = 1;
        #endregion

        #region Category Code

        /// <summary>
        /// Category codes are bytes from 1 to 3.
        /// </summary>
        public const byte CODE_CATEGORY_FIRM = 1;
        public const byte CODE_CATEGORY_APP = 2;
        public const byte CODE_CATEGORY_OTHER = 3;
        #endregion

        #region Method Code

        /// <summary>
        /// Method codes run from 1 to 18, then 20 and 21; no code 19 is defined. Each equals the
        /// method byte of the matching ResultCode constant, e.g. CODE_METHOD_POST_DOWNLOD_END = 10
        /// matches CER_METHOD_SOAP_PDOWNLOADEND = 0x000A0000.
        /// </summary>
        public const byte CODE_METHOD_TEST_COMMUNICATION = 1;
        public const byte CODE_METHOD_POST_VERSION_INFO = 2;
        public const byte CODE_METHOD_GET_DELIVERY_INFO = 3;
        public const byte CODE_METHOD_GET_APPICABLE_FIRM_INFO = 4;
        public const byte CODE_METHOD_POST_AGREEMENT_INFO = 5;
        public const byte CODE_METHOD_POST_DELIVER_ORDER = 6;
        public const byte CODE_METHOD_POST_DELIVER_CANCEL = 7;
        public const byte CODE_METHOD_CONFIRM_RESERVATION = 8;
        public const byte CODE_METHOD_GET_FIRM_DOWNLOAD_INFO = 9;
        public const byte CODE_METHOD_POST_DOWNLOD_END = 10;
        public const byte CODE_METHOD_POST_UPDATE_START = 11;
        public const byte CODE_METHOD_POST_UPDATE_END = 12;
        public const byte CODE_METHOD_GET_LICENSE_INFO = 13;
        public const byte CODE_METHOD_GET_APPLICATION_INFO = 14;
        public const byte CODE_METHOD_GET_APP_DOWNLOAD_INFO = 15;
        public const byte CODE_METHOD_GET_LICENSE_FILE = 16;
        public const byte CODE_METHOD_POST_INSTALL_END = 17;
        public const byte CODE_METHOD_POST_ERROR_INFO = 18;
        /// <summary>
        /// 20 and 21 are 0x14 and 0x15, matching CER_METHOD_SOAP_GDEVICE_VER_INFO and
        /// CER_METHOD_SOAP_GDELIVERY_STS_INFO.
        /// </summary>
        public const byte CODE_METHOD_GET_DEVICE_VER_INFO = 20;
        public const byte CODE_METHOD_GET_DELIVER_STS_INFO = 21;
        #endregion

        #region Update Status Code

        /// <summary>
        /// AC type and AC mode codes are plain ints starting at 0.
        /// </summary>
        public const int CODE_AC_TYPE_ALL = 0;
        public const int CODE_AC_TYPE_SPECIFIED = 1;
        public const int CODE_AC_TYPE_NEW = 2;

        public const int CODE_AC_MODE_ALL = 0;
        public const int CODE_AC_MODE_REQUIRED = 1;

        #endregion

        #region Delivery Kind Code

        public const int CODE_DELI_KIND_FIRM = 0;
        public const int CODE_DELI_KIND_APP = 1;
        #endregion

        /// <summary>
        /// Text values used where a value does not apply or could not be found.
        /// </summary>
        public const string CODE_VALUE_NA = "N/A";
        public const string CODE_VALUE_NOT_FOUND = "Not Found";

        #region Error Code

        /// <summary>
        /// Codes 0 to 4 carry the bracketed labels shown in the trailing comments.
        /// </summary>
        public const int ECODE_NORMAL = 0;
        public const int ECODE_LOGMTERROR = 1;//"ERROR(logMTError)]";
        public const int ECODE_DLVMTERROR = 2;//"[ERROR(dlvMTError)]";
        public const int ECODE_DEVPRDMTERROR = 3;//"[ERROR(devPrdMTError)]";
        public const int ECODE_STOP = 4;//"[ERROR(dlvMTStop)]";
        public const int ECODE_OTHER = -1;//"[ERROR(OTHER)]

        /// <summary>
        /// The negative codes continue below ECODE_OTHER (-1) down to -4.
        /// </summary>
        public const int ECODE_SERVICE_STOPPING = -2;//"[ERROR(dlvMTStop)]";
        public const int ECODE_TIMER_TIME_CHANGE_ERROR = -3;
        public const int ECODE_FAILED_REM_OBJ = -4;
        #endregion

        #region PATH define

        /// <summary>
        /// These are bare folder and file names without directory separators.
        /// </summary>
        public const string PATH_CDS_UI = "CdsUI";
        public const string PATH_CDS_WS = "CdsWS";
        public const string PATH_CDS_MAINTE = "CdsMainte";
        public const string PATH_CDS_WEBCONFIG = "web.config";
        public const string PATH_CDS_MAINTEEXE = "CdsMainte.exe";
        public const string PATH_CDS_BIN = "bin";

        /// <summary>
        /// Name of the standard connectionStrings section of a .NET configuration file.
        /// </summary>
        public const string CNFG_SECTION_NAME_CNCTSTR = "connectionStrings";
        #endregion
        /// <summary>
        /// The ALL_UPDATE attribute uses 0 for off and 1 for on, unlike the inverted database flags
        /// above.
        /// </summary>
        public const int CODE_ATTRIBUTE_ALL_UPDATE_OFF = 0;
        public const int CODE_ATTRIBUTE_ALL_UPDATE_ON = 1;
        /// <summary>
        /// Version string used as the default rule file version.
        /// </summary>
        public const string RULEFILE_VERSION_DEFAULT = "1.0";
        #region OUT Definition
        /// <summary>
        /// OUT type codes run from 1 to 4; none is defined for 0.
        /// </summary>
        public const int CODE_OUT_FTK_OUT_TYPE_DATA_BAND = 1;
        public const int CODE_OUT_FTK_OUT_TYPE_ALL = 2;
        public const int CODE_OUT_FTK_EXCLUDE_COMPARE_DATA_BAND = 3;
        public const int CODE_OUT_FTK_EXCLUDE_COMPARE_ALL = 4;
        #endregion

        #region firmware_series_id
        /// <summary>
        /// The firm-kind codes and the firmware constants from FIRMWARE_VERSION_UNKNOWN onward
        /// repeat CdsConst's values exactly; keep both copies in step.
        /// </summary>
        public const int CODE_FIRM_KIND_NOT_DISPLAY = -1;
        public const int CODE_FIRM_KIND_NOT_WARN = 0;
        public const int CODE_FIRM_KIND_WARN_SAME = 1;
        public const int CODE_FIRM_KIND_WARN_DIFF = 2;
        /// <summary>
        /// Numeric series IDs run from 0 to 5. The string codes below cover every numeric ID except
        /// OTHER, and OFFICIAL has two string codes.
        /// </summary>
        public const int CODE_FW_SERIES_ID_UNKNOWN = 0;
        public const int CODE_FW_SERIES_ID_OFFICIAL = 1;
        public const int CODE_FW_SERIES_ID_INDIVIDUAL = 2;
        public const int CODE_FW_SERIES_ID_CUSTOM = 3;
        public const int CODE_FW_SERIES_ID_CC_AUTHENTICATION = 4;
        public const int CODE_FW_SERIES_ID_OTHER = 5;
        public const string FW_SERIES_ID_UNKNOWN = "";
        public const string FW_SERIES_ID_OFFICIAL_1 = "NL";
        public const string FW_SERIES_ID_OFFICIAL_2 = "JE";
        public const string FW_SERIES_ID_INDIVIDUAL = "SP";
        public const string FW_SERIES_ID_CUSTOM = "MA";
        public const string FW_SERIES_ID_CC_AUTHENTICATION = "CC";

        public const String FIRMWARE_VERSION_UNKNOWN = "-";
        public const String TAG_CONTENTS = "ContentsList";
        public const String ATR_VERSION = "version";
        public const String ATR_FAMILY = "family";
        public const String PATH_FIRM = "Firm";
        /// <summary>
        /// Resolves to "Firm\Temp", the same value as CdsConst.PATH_FIRM_TEMP.
        /// </summary>
        public const String PATH_FIRM_TEMP = PATH_FIRM + "\\" + "Temp";
        public const String TEMP_FILE_EXTENSION_XML = ".xml";
        #endregion

        #region UpdateLib.cs

        #region for STATUS
        /// <summary>
        /// Import result codes run from 0 to 5, with 0 for success and each higher value a distinct
        /// error.
        /// </summary>
        public const Int32 CODE_FIRM_IMPORT_SUCCESS = 0;
        public const Int32 CODE_FIRM_IMPORT_DB_ERROR = 1;
        public const Int32 CODE_FIRM_IMPORT_SYSTEM_ERROR = 2;
        public const Int32 CODE_FIRM_IMPORT_STATUS_ERROR = 3;
        public const Int32 CODE_FIRM_IMPORT_MISMATCH_ERROR = 4;
        public const Int32 CODE_FIRM_IMPORT_TIMEOUT_ERROR = 5;
        #endregion

        #region for DIST_STATUS
        /// <summary>
        /// Distribution states run from 0 to 7.
        /// </summary>
        public const Int32 CODE_STATUS_INITIAL = 0;
        public const Int32 CODE_STATUS_UPLOADING = 1;
        public const Int32 CODE_STATUS_UPLOADED = 2;
        public const Int32 CODE_STATUS_REGISTERING = 3;
        public const Int32 CODE_STATUS_FINISHED = 4;
        public const Int32 CODE_STATUS_CANCEL = 5;
        public const Int32 CODE_STATUS_FAILED = 6;
        public const Int32 CODE_STATUS_WAITING_TO_DISTRIBUTION = 7;
        #endregion

        #region for ADD_MSG
        /// <summary>
        /// Same values as CdsConst's CODE_ADD_MSG_* constants.
        /// </summary>
        public const Int32 CODE_ADD_MSG_NONE = 0;
        public const Int32 CODE_ADD_MSG_SET_ID = 1;
        public const Int32 CODE_ADD_MSG_DATA_BAND = 2;
        public const Int32 CODE_ADD_MSG_FILE_NAME = 3;
        #endregion

        #endregion
    }
}
