/*
 * Pairs a device product code and firm type with a comparison kind. _FirmTypeKind is an int view
 * of FirmTypeKind: reading casts the enum to int, and writing casts back with no check that the
 * int names a defined member.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>比較対象バージョンオプション</para>
    /// </summary>
    public class ComparisonFirmTypeOption
    {
        /// <summary>量産コード</summary>
        public string DeviceProductCode
        {
            get;
            set;
        }

        /// <summary>ファームタイプ</summary>
        public string FirmType
        {
            get;
            set;
        }

        /// <summary>ファームタイプ分類(Enum値)</summary>
        /// <value>ファームタイプ分類</value>
        public ComparisionFirmTypeKind FirmTypeKind
        {
            // If never assigned, this holds the enum value 0.
            get;
            set;
        }

        /// <summary>ファームタイプ分類(確認用)</summary>
        /// <value>ファームタイプ分類</value>
        public int _FirmTypeKind 
        {
            get
            {
                return (int)FirmTypeKind;
            }
            set
            {
                FirmTypeKind = (ComparisionFirmTypeKind)value;
            }
        }
        
    }
}
