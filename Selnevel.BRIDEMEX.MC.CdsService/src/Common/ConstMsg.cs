/*
 * Defines the numeric codes that identify log and message entries, each built by adding three
 * parts. The top byte (bits 24–31) holds a kind, the next byte (bits 16–23) holds a sub-category,
 * and the low 16 bits hold a serial number. The kind and sub-category constants are building
 * blocks. Each MessageAttribute-tagged constant sums one kind, one sub-category of that kind and a
 * small serial, and pairs the result with its text. Two mask constants let a code be split back
 * into kind and sub-category, and every sum is a long constant evaluated at compile time.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    /// <summary>
    /// Define of Message/Log body
    /// </summary>
    public static class ConstMsg
    {

        /// <summary>
        /// Kind CM is 0x01000000. Kinds step by 16777216 (2^24), so a kind occupies only the top
        /// byte and stays clear of the sub-category and serial bits below it.
        /// </summary>
        public const long MSG_KIND_CM = 16777216L;
        /// <summary>
        /// Kind DB is 0x02000000, the base of the database codes below.
        /// </summary>
        public const long MSG_KIND_DB = 33554432L;
        /// <summary>
        /// Kind UI is 0x03000000.
        /// </summary>
        public const long MSG_KIND_UI = 50331648L;
        /// <summary>
        /// Kind WS is 0x04000000, and MT follows as 0x05000000.
        /// </summary>
        public const long MSG_KIND_WS = 67108864L;

        /// <summary>
        /// メッセージ(内部呼出し)
        /// </summary>
        public const long MSG_KIND_MT = 83886080L;
        /// <summary>
        /// This is 0xFF000000, and ANDing a code with it keeps only the kind byte: for example,
        /// 16842753 &amp; 4278190080 = 16777216 (MSG_KIND_CM). The value exceeds int.MaxValue
        /// (2147483647), so it needs the long type.
        /// </summary>
        public const long MSK_KIND_MASK = 4278190080L;
        /// <summary>
        /// This is 0x00FF0000, and ANDing a code with it keeps only the sub-category byte: for
        /// example, 16842753 &amp; 16711680 = 65536 (MSG_CM_SET). The serial is what remains after
        /// subtracting both masked parts.
        /// </summary>
        public const long MSK_SUB_MASK = 16711680L;

        //Common message
        public const long MSG_CM_SYS = 0L;
        /// <summary>
        /// Sub-categories are multiples of 65536 (2^16), here 0x00010000, so they fill bits 16–23
        /// and leave the low 16 bits free for the serial. SYS is 0.
        /// </summary>
        public const long MSG_CM_SET = 65536L;
        /// <summary>
        /// 0x00020000, the range for the maintenance schedule task codes.
        /// </summary>
        public const long MSG_CM_SCH = 131072L;
        /// <summary>
        /// 0x00030000, the range for the unique key codes.
        /// </summary>
        public const long MSG_CM_KEY = 196608L;
        /// <summary>
        /// 0x00040000, the range for the firm codes.
        /// </summary>
        public const long MSG_CM_FRM = 262144L;

        /// <summary>
        /// Kind CM plus sub-category SYS plus serial 0 gives 16777216 (0x01000000), so this code
        /// equals the bare kind value.
        /// </summary>
        [MessageAttribute("system error")]
        public const long MSG_SYS_ERROR = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_SYS + 0;
        /// <summary>
        /// Worked example: 16777216 + 65536 + 1 = 16842753 (0x01010001). Serial 0 appears only in
        /// the SYS codes; the other sub-categories start at 1.
        /// </summary>
        [MessageAttribute("config string invalid")]
        public const long MSG_CONF_KEY = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_SET + 1;
        [MessageAttribute("config information get failed")]
        public const long MSG_CONF_GET = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_SET + 2;
        [MessageAttribute("config information set failed")]
        public const long MSG_CONF_SET = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_SET + 3;

        /// <summary>
        /// 16777216 + 131072 + 1 = 16908289 (0x01020001).
        /// </summary>
        [MessageAttribute("maintenance schedule task regist failed")]
        public const long MSG_TSC_CREATE = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_SCH + 1;
        [MessageAttribute("maintenance schedule task update failed")]
        public const long MSG_TSC_CHANGE = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_SCH + 2;
        [MessageAttribute("maintenance schedule task delete failed")]
        public const long MSG_TSC_DELETE = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_SCH + 3;

        /// <summary>
        /// 16777216 + 196608 + 1 = 16973825 (0x01030001).
        /// </summary>
        [MessageAttribute("unique key create failed")]
        public const long MSG_CREATEKEY_ERR = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_KEY + 1;
        [MessageAttribute("unique key get failed")]
        public const long MSG_GETKEY_ERR = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_KEY + 2;
        [MessageAttribute("unique key get time out")]
        public const long MSG_GETKEY_TIMEOUTERR = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_KEY + 3;

        /// <summary>
        /// 16777216 + 262144 + 1 = 17039361 (0x01040001).
        /// </summary>
        [MessageAttribute("firm group version compare failed")]
        public const long MSG_FIRM_VERSION_COMPARE_ERR = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_FRM + 1;
        [MessageAttribute("firm information invalid")]
        public const long MSG_FIRM_INF_ERR = ConstMsg.MSG_KIND_CM + ConstMsg.MSG_CM_FRM + 2;

        //Database message
        public const long MSG_DB_SYS = 0L;
        /// <summary>
        /// Database sub-categories reuse the same numeric steps as the common ones. Their codes
        /// stay distinct because the kind byte is 0x02 instead of 0x01.
        /// </summary>
        public const long MSG_DB_CON = 65536L;
        public const long MSG_DB_TRS = 131072L;
        public const long MSG_DB_ARG = 196608L;
        public const long MSG_DB_EXE = 262144L;

        /// <summary>
        /// 33554432 + 0 + 0 = 33554432 (0x02000000), the database counterpart of MSG_SYS_ERROR.
        /// </summary>
        [MessageAttribute("system error")]
        public const long DB_MSG_SYS_ERROR = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_SYS + 0;
        /// <summary>
        /// 33554432 + 65536 + 1 = 33619969 (0x02010001).
        /// </summary>
        [MessageAttribute("Database information is not enough in config file")]
        public const long DB_MSG_CONF_DBINF = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_CON + 1;
        [MessageAttribute("Database open failed")]
        public const long DB_MSG_DB_OPEN = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_CON + 2;
        [MessageAttribute("Database close failed")]
        public const long DB_MSG_DB_CLOSE = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_CON + 3;

        /// <summary>
        /// Transaction codes are 33554432 + 131072 + serial, so serials 1 through 5 give 33685505
        /// to 33685509.
        /// </summary>
        [MessageAttribute("Transaction begin failed")]
        public const long DB_MSG_TRANS_BEGIN = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_TRS + 1;
        /// <summary>
        /// Serials 2 and 3 separate a commit with no open transaction from a commit that itself
        /// fails; serials 4 and 5 do the same for rollback.
        /// </summary>
        [MessageAttribute("Commit failed for no transaction")]
        public const long DB_MSG_TRANS_COMIT_INVALID = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_TRS + 2;
        [MessageAttribute("Commit transaction failed")]
        public const long DB_MSG_TRANS_COMIT_ERR = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_TRS + 3;
        [MessageAttribute("Rollback failed for no transaction")]
        public const long DB_MSG_TRANS_RBACK_INVALID = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_TRS + 4;
        [MessageAttribute("Rollback transaction failed")]
        public const long DB_MSG_TRANS_RBACK_ERR = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_TRS + 5;

        /// <summary>
        /// 33554432 + 196608 + 1 = 33751041 (0x02030001), the only code in the argument
        /// sub-category.
        /// </summary>
        [MessageAttribute("Argument invalid")]
        public const long DB_MSG_INVALID_ARG = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_ARG + 1;

        /// <summary>
        /// Execution codes run serials 1 through 7 under 0x00040000, giving 33816577 to 33816583.
        /// </summary>
        [MessageAttribute("Database access error")]
        public const long DB_MSG_QUERY_SYSERR = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_EXE + 1;
        [MessageAttribute("Record select failed")]
        public const long DB_MSG_QUERY_SELECT = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_EXE + 2;
        [MessageAttribute("Record insert failed")]
        public const long DB_MSG_QUERY_INSERT = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_EXE + 3;
        [MessageAttribute("Record update failed")]
        public const long DB_MSG_QUERY_UPDATE = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_EXE + 4;
        [MessageAttribute("Record delete failed")]
        public const long DB_MSG_QUERY_DELETE = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_EXE + 5;
        [MessageAttribute("Procedure execute failed")]
        public const long DB_MSG_QUERY_PROCEDURE = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_EXE + 6;
        /// <summary>
        /// Serial 7's text names no specific operation, unlike serials 2 through 6.
        /// </summary>
        [MessageAttribute("Database operation failed")]
        public const long DB_MSG_QUERY_DEFAULT = ConstMsg.MSG_KIND_DB + ConstMsg.MSG_DB_EXE + 7; 

        //GUI-Log,Message
        public const long MSG_UI_SYS = 0L; //UI用
        /// <summary>
        /// The UI sub-categories take steps 1, 2, 3, 5, 6 and 7 of 65536; step 4 (262144) is not
        /// assigned among them.
        /// </summary>
        public const long MSG_UI_FIL = 65536L; //ファイル関連エラーログ
        public const long MSG_UI_FLD = 131072L; //フォルダ・ファイル操作ログ
        public const long MSG_UI_VER = 196608L; //バージョンファイルチェックログ
        /// <summary>
        /// 327680 is 5 × 65536 (0x00050000), so ZIP codes have sub-category byte 0x05.
        /// </summary>
        public const long MSG_UI_ZIP = 327680L; //Zipファイル作成
        public const long MSG_UI_RUL = 393216L;//ルールファイルチェック
        /// <summary>
        /// 458752 is 7 × 65536 (0x00070000), the highest UI sub-category here.
        /// </summary>
        public const long MSG_UI_REG = 458752L;//ファームウェア登録

        /// <summary>
        /// 50331648 + 0 + 0 = 50331648 (0x03000000).
        /// </summary>
        [MessageAttribute("system error")]
        public const long UI_MSG_SYS_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_SYS + 0;
        /// <summary>
        /// UI SYS codes continue with serials 1–3 after the serial-0 system error; for example,
        /// 50331648 + 0 + 1 = 50331649.
        /// </summary>
        [MessageAttribute("system error:get processing data error")]
        public const long UI_MSG_SYS_GET_INFO_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_SYS + 1;
        /// <summary>
        /// Serials 2 and 3 tell a firm register run already in progress apart from a language pack
        /// register run already in progress.
        /// </summary>
        [MessageAttribute("system error:firm register process already executing error")]
        public const long UI_MSG_SYS_FIRM_REGIST_EXECUTING_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_SYS + 2;
        [MessageAttribute("system error:language pack register process already executing error")]
        public const long UI_MSG_SYS_LANG_REGIST_EXECUTING_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_SYS + 3;




        /// <summary>
        /// 50331648 + 65536 + 1 = 50397185 (0x03010001).
        /// </summary>
        [MessageAttribute("[File] read error")]
        public const long UI_MSG_FILE_READ_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_FIL + 1;
        [MessageAttribute("[File] get error")]
        public const long UI_MSG_FILE_GET_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_FIL + 2;


        /// <summary>
        /// 50331648 + 131072 + 1 = 50462721 (0x03020001). Serials 1–4 here all carry the
        /// [FileUpload] prefix in their text.
        /// </summary>
        [MessageAttribute("[FileUpload] Directory create error")]
        public const long UI_MSG_FLD_CREATE_DIRECTORY_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_FLD + 1;
        [MessageAttribute("[FileUpload] File save error")]
        public const long UI_MSG_FLD_SAVE_FILE_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_FLD + 2;
        [MessageAttribute("[FileUpload] File move error")]
        public const long UI_MSG_FLD_MOVE_FILE_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_FLD + 3;
        [MessageAttribute("[FileUpload] File copy error")]
        public const long UI_MSG_FLD_COPY_FILE_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_FLD + 4;


        /// <summary>
        /// Version file codes are 50331648 + 196608 + serial, so serial 1 gives 50528257
        /// (0x03030001).
        /// </summary>
        [MessageAttribute("[VersionFile] read error")]
        public const long UI_MSG_VER_FILE_READ_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 1;
        [MessageAttribute("[VersionFile] Invalid Data Lines")]
        public const long UI_MSG_VER_INVALID_DATA_LINE = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 2;
        [MessageAttribute("[VersionFile] Invalid Format")]
        public const long UI_MSG_VER_INVALID_FILE_FORMAT = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 3;
        [MessageAttribute("[VersionFile] Invalid Group Name")]
        public const long UI_MSG_VER_INVALID_GROUP_NAME = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 4;
        [MessageAttribute("[VersionFile] Invalid Group version")]
        public const long UI_MSG_VER_INVALID_GROUP_VERSION = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 5;
        [MessageAttribute("[VersionFile] Invalid Model DataBand")]
        public const long UI_MSG_VER_INVALID_MODE_DATABAND = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 6;
        [MessageAttribute("[VersionFile] Invalid SetID")]
        public const long UI_MSG_VER_INVALID_SET_ID = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 7;
        [MessageAttribute("[VersionFile] Invalid Firm Info")]
        public const long UI_MSG_VER_INVALID_FIRM_INFO = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 8;
        [MessageAttribute("[VersionFile] Invalid Firm Label")]
        public const long UI_MSG_VER_INVALID_FIRM_LABEL = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 9;
        [MessageAttribute("[VersionFile] Invalid Firmware Info")]
        public const long UI_MSG_VER_INVALID_FIRMWARE_INFO = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 10;
        [MessageAttribute("[VersionFile] Invalid separator")]
        public const long UI_MSG_VER_INVALID_SEPARATOR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 11;
        /// <summary>
        /// Serials 12 and 14 report duplicates (an add-set and a firm file) rather than invalid
        /// values.
        /// </summary>
        [MessageAttribute("[VersionFile] Duplicable Addset")]
        public const long UI_MSG_VER_DUPLICABLE_ADDSET = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 12;
        [MessageAttribute("[VersionFile] file found error")]
        public const long UI_MSG_VER_FILE_FOUND_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 13;
        [MessageAttribute("[VersionFile] Duplicable FirmFile")]
        public const long UI_MSG_VER_DUPLICABLE_FIRMFILE = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 14;

        /// <summary>
        /// This code uses the VER sub-category with serial 15 (50528256 + 15 = 50528271,
        /// 0x0303000F). Masking it therefore yields MSG_UI_VER even though its text lacks the
        /// [VersionFile] prefix.
        /// </summary>
        [MessageAttribute("Firm upload Canceled")]
        public const long UI_MSG_UPLOAD_CANCELED = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_VER + 15;

        /// <summary>
        /// 50331648 + 327680 + 1 = 50659329 (0x03050001).
        /// </summary>
        [MessageAttribute("[Zip] File not found")]
        public const long UI_MSG_ZIP_FILE_NOT_FOUND = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_ZIP + 1;
        [MessageAttribute("[Zip] Read error")]
        public const long UI_MSG_ZIP_READ_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_ZIP + 2;
        [MessageAttribute("[Zip] Write error")]
        public const long UI_MSG_ZIP_WRITE_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_ZIP + 3;

        /// <summary>
        /// Rule file codes are 50331648 + 393216 + serial, so serial 1 gives 50724865 (0x03060001).
        /// </summary>
        [MessageAttribute("[RuleFile] file found error")]
        public const long UI_MSG_RUL_FILE_FOUND_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 1;
        [MessageAttribute("[RuleFile] Invalid Data Lines")]
        public const long UI_MSG_RUL_INVALID_DATA_LINES = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 2;
        [MessageAttribute("[RuleFile] Invalid separator")]
        public const long UI_MSG_RUL_INVALID_SEPARATOR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 3;
        [MessageAttribute("[RuleFile] Invalid Group version")]
        public const long UI_MSG_RUL_INVALID_GROUP_VERSION = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 4;
        [MessageAttribute("[RuleFile] Invalid Basic Set Directory Info")]
        public const long UI_MSG_RUL_INVALID_BASIC_SET_FLD = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 5;
        [MessageAttribute("[RuleFile] Invalid Add Set Directory Info")]
        public const long UI_MSG_RUL_INVALID_ADD_SET_FLD = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 6;
        [MessageAttribute("[RuleFile] Invalid Remote Update Flag")]
        public const long UI_MSG_RUL_INVALID_REMOTE_UPD_FLAG = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 5;
        [MessageAttribute("[RuleFile] Invalid SetID")]
        public const long UI_MSG_RUL_INVALID_SET_ID = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 6;
        [MessageAttribute("[RuleFile] Duplicable SetID")]
        public const long UI_MSG_RUL_DUPLICABLE_SET_ID = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 7;
        [MessageAttribute("[RuleFile] Invalid Target Version Info")]
        public const long UI_MSG_RUL_INVALID_TARGET_VER = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 8;
        [MessageAttribute("[RuleFile] Invalid Past Version/Out Firm Type Info")]
        public const long UI_MSG_RUL_INVALID_PAST_VER_OUT_FIRM = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 9;
        [MessageAttribute("[RuleFile] Invalid Out Firm Type Confirm Date Info")]
        public const long UI_MSG_RUL_INVALID_OUT_FIRM_TYPE_CNF_DATE = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 10;
        [MessageAttribute("[RuleFile] Invalid Out Firm Type Info")]
        public const long UI_MSG_RUL_INVALID_OUT_TYPE = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 11;
        [MessageAttribute("[RuleFile] Invalid Out Firm Type Model Data Band Info")]
        public const long UI_MSG_RUL_INVALID_OUT_TYPE_DATABAND = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 12;
        /// <summary>
        /// Serial 13 gives 50724864 + 13 = 50724877 (0x0306000D).
        /// </summary>
        [MessageAttribute("[RuleFile] Invalid Rulefile Version Info")]
        public const long UI_MSG_RUL_INVALID_RULEFILE_VER = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 13;


        [MessageAttribute("[RuleFile] Invalid All update flag Info")]
        public const long UI_MSG_RUL_INVALID_ALL_UPDATE_FLG = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 14;
        [MessageAttribute("[RuleFile] Invalid Exclude compare Info")]
        public const long UI_MSG_RUL_INVALID_EXCLUDE_COMPARE = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 15;
        [MessageAttribute("[RuleFile] System error")]
        public const long UI_MSG_RUL_SYSTEM_ERROR = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 16;
        /// <summary>
        /// Serial 17 gives 50724881 (0x03060011). Its text separates an unsupported rule file
        /// version from the invalid one at serial 13.
        /// </summary>
        [MessageAttribute("[RuleFile] Not supported rule file version")]
        public const long UI_MSG_RUL_NOT_SUPPORTED_RULEFILE_VER = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 17;
        [MessageAttribute("[RuleFile] Invalid Out Firm Type Model Data Band Info")]
        public const long UI_MSG_RUL_INVALID_EXCLUDE_COMPARE_DATABAND = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_RUL + 18;

        /// <summary>
        /// Firmware registration codes are 50331648 + 458752 + serial, so serial 1 gives 50790401
        /// (0x03070001).
        /// </summary>
        [MessageAttribute("Firm registed for new version")]
        public const long UI_MSG_REG_SAME_BASESET = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_REG + 1;
        [MessageAttribute("Model DataBand Range Invalid")]
        public const long UI_MSG_REG_DATABAND_RANGE_INVALID = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_REG + 2;
        [MessageAttribute("Group registed for name and version")]
        public const long UI_MSG_REG_SAME_GROUP = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_REG + 3;
        [MessageAttribute("Additionalset registed for other Firm")]
        public const long UI_MSG_REG_SAME_ADDSET = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_REG + 4;
        [MessageAttribute("Target Delivery firm")]
        public const long UI_MSG_REG_DELIVERY_FIRM = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_REG + 5;


        /// <summary>
        /// Serial 6 gives 50790406 (0x03070006). Its text marks the data-band range check for the
        /// EXCLUDE_COMPARE case, beside the general one at serial 2.
        /// </summary>
        [MessageAttribute("Model DataBand Range Invalid (EXCLUDE_COMPARE)")]
        public const long UI_MSG_REG_EXCLUDE_COMPARE_DATABAND_RANGE_INVALID = ConstMsg.MSG_KIND_UI + ConstMsg.MSG_UI_REG + 6;


        //■==============WS-Log,Message
        public const long MSG_WS_SYS = 0L; //WS(CDSサーバ-GWサーバ間)用

        /// <summary>
        /// 67108864 + 0 + 0 = 67108864 (0x04000000), the only WS code.
        /// </summary>
        [MessageAttribute("system error")]
        public const long WS_MSG_SYS_ERROR = ConstMsg.MSG_KIND_WS + ConstMsg.MSG_WS_SYS + 0;

        //■==============MT-Log,Message

        public const long MSG_MT_SYS = 0L; //MT用

        /// <summary>
        /// 83886080 + 0 + 0 = 83886080 (0x05000000). Unlike the other message codes, it has no
        /// MessageAttribute text.
        /// </summary>
        public const long MT_MSG_SYS_ERROR = ConstMsg.MSG_KIND_MT + ConstMsg.MSG_MT_SYS + 0;

    }
}
