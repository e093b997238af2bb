/*
 * Named constants for firmware folders, firmware warning kinds, firmware-type prefixes, XML tag
 * and attribute names, and additional-message codes, plus the XPT set enum. Many of them repeat
 * values defined in ConstCommon, so a change to one copy must be made to both.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    public static class CdsConst
    {
        #region File/Folder definintion

        public const String PATH_BACKUP = "Backup";
        public const String PATH_FIRM = "Firm";
        /// <summary>
        /// Resolves to "Firm\Temp", a relative path built with a backslash separator.
        /// </summary>
        public const String PATH_FIRM_TEMP = PATH_FIRM + "\\" + "Temp";
        public const String PATH_STORAGE_API_PUBLIC = "public";
        #endregion

        #region Firm Status defintion

        /// <summary>
        /// Warning kinds run from -1 to 2; only -1 is negative.
        /// </summary>
        public const Int32 CODE_FIRM_KIND_NOT_DISPLAY = -1;
        public const Int32 CODE_FIRM_KIND_NOT_WARN = 0;
        public const Int32 CODE_FIRM_KIND_WARN_SAME = 1;
        public const Int32 CODE_FIRM_KIND_WARN_DIFF = 2;
        public const String FIRMWARE_VERSION_UNKNOWN = "-";
        public const String TAG_CONTENTS = "ContentsList";
        public const String ATR_VERSION = "version";
        public const String ATR_FAMILY = "family";
        public const String CODE_FRM_TYPE_CONTENTS_LIST = "CONTENTS_LIST_VER";
        public const String FRM_TYPE_LANG_PREFIX = "LANG";
        public const String FRM_TYPE_OPTLANG_PREFIX = "optlang";
        public const String TEMP_FILE_EXTENSION_XML = ".xml";

        public const Int32 FIRMWARE_KIND_REGISTER_FIRM_KIND_INFO = 0;
        public const Int32 FIRMWARE_KIND_TARGET_FIRM_KIND_INFO = 1;

        public const Int32 CODE_ADD_MSG_NONE = 0;
        public const Int32 CODE_ADD_MSG_SET_ID = 1;
        public const Int32 CODE_ADD_MSG_DATA_BAND = 2;
        public const Int32 CODE_ADD_MSG_FILE_NAME = 3;

        /// <summary>
        /// The numeric values equal ConstCommon.SET_TYPE_XPT1 and SET_TYPE_XPT2 (0 and 1), so an
        /// int from those constants can be cast directly to this enum.
        /// </summary>
        public enum FirmSetType : Int32
        {
            XPT1 = 0,
            XPT2 = 1,
        }
        #endregion
    }
}
