using Selnevel.BRIDEMEX.MC.CdsService.Common;

namespace Selnevel.BRIDEMEX.MC.CdsService.Logic
{
    /// <summary>
    /// The result codes of the rule file checks (the DFU manager's RuleFileManager), the rule-file messages of ConstMsg.
    /// </summary>
    public static class CdsMessageFileManager
    {
        public const long FD_INVALID_RULE_FILE_FORMAT = ConstMsg.UI_MSG_RUL_INVALID_RULEFILE_VER;
        public const long FD_INVALID_RULE_FILE_FORMAT2 = ConstMsg.UI_MSG_RUL_NOT_SUPPORTED_RULEFILE_VER;
        public const long FD_INVALID_RULE_FILE_INFO = ConstMsg.UI_MSG_RUL_INVALID_DATA_LINES;
        public const long FD_INVALID_RULE_FILE_INFO2 = ConstMsg.UI_MSG_RUL_SYSTEM_ERROR;
        public const long FD_INVALID_RULE_FILE_INFO3 = ConstMsg.UI_MSG_RUL_INVALID_TARGET_VER;
        public const long FD_INVALID_RULE_FILE_INFO4 = ConstMsg.UI_MSG_RUL_INVALID_PAST_VER_OUT_FIRM;
        public const long FD_INVALID_RULE_FILE_ROW = ConstMsg.UI_MSG_RUL_INVALID_DATA_LINES;
        public const long FD_INVALID_OUT_FIRMTYPE = ConstMsg.UI_MSG_RUL_INVALID_OUT_TYPE;
        public const long FD_INVALID_OUT_FIRMTYPE2 = ConstMsg.UI_MSG_RUL_INVALID_OUT_TYPE_DATABAND;
        public const long FD_INVALID_ALL_UPDATE_FLAG = ConstMsg.UI_MSG_RUL_INVALID_ALL_UPDATE_FLG;
        public const long FD_INVALID_EXCLUDE_COMPARE = ConstMsg.UI_MSG_RUL_INVALID_EXCLUDE_COMPARE;
    }

    public static class CdsConstant
    {
        /// <summary>The rule file's "any device product" mark.</summary>
        public const string ASTARISK = "*";
        public const char COMMA = ',';
        public const char QUATATION_MASK = '"';

        /// <summary>Major versions of the rule file format.</summary>
        public enum RuleFileFormat
        {
            Ver1_0 = 1,
            Ver2_0 = 2
        }
    }

    /// <summary>Item counts of the rule file's header lines (name and value).</summary>
    public enum DataHeaderLineItemCountVC
    {
        RULEFILE_FORMAT = 2,
        VERSION = 2,
        PAST_VERSION = 2,
        REMOTE_UPDATE_FLAG = 2
    }

    public enum DataHeaderLineItemCountCommon
    {
        BASE_SET = 2,
        ADD_SET = 2
    }

    /// <summary>Item counts of the feature lines; OUT_TYPE and EXCLUDE_COMPARE carry a data band and a firm type list.</summary>
    public enum DataHeaderLineItemCountFeature
    {
        OUT_TYPE_DATE = 2,
        OUT_TYPE = 3,
        ALL_UPD_FLG = 2,
        EXCLUDE_COMPARE = 3
    }

    /// <summary>Results of a data band duplication check (DeviceProductUtil.RESULT_*).</summary>
    public enum DataBandDu
    {
        NOT_DU = 0,
        DU = 1,
        RANGE_ERROR = 2
    }
}
