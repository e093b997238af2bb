/*
 * Describes one firm component currently on a device identified by serial number, giving its type,
 * name and version. The constants are firm type strings: two whole values and two prefixes.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>ファーム部品情報(モデル層:現状ファーム情報)</para>
    /// </summary>
    public class CurrentFirmComponent
    {
        public const string FirmTypeFirmGroup = "FIRM-GROUP";
        public const string FirmTypeContentsList = "CONTENTS_LIST_VER";
        /// <summary>
        /// These two are prefixes rather than whole values, and their letter case differs. This
        /// class does no matching with them.
        /// </summary>
        public const string FirmTypeLangPrefix = "LANG";
        public const string FirmTypeOptLangPrefix = "optlang";
        /// <summary> 製造番号 </summary>
        public string SerialNumber
        {
            get;
            set;
        }
        /// <summary> ファームタイプ </summary>
        public string FirmType
        {
            get;
            set;
        }
        /// <summary> ファーム名 </summary>
        public string FirmName
        {
            get;
            set;
        }
        /// <summary> バージョン情報 </summary>
        public string FirmVersion
        {
            get;
            set;
        }
    }
}
