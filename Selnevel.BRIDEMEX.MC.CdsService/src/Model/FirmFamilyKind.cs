/*
 * Classifies a firm by the first two characters of its attribute string. Assigning FamilyAttribute
 * stores the string and then recomputes FamilyKind through ConvertFamilyKindFrom. That method
 * takes GetSeriesId's prefix and looks it up in a static table. FamilyKind has a private setter,
 * so it changes only along this path. Prefixes missing from the table give FamilyKind.Other.
 */
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>派生元のファーム情報情報</para>
    /// </summary>
    public class FirmFamilyKind
    {

        /// <summary>シリーズID付きの情報（未対応）</summary>
        public const string FW_SERIES_ID_UNKNOWN = "";
        /// <summary>シリーズIDがNLの場合</summary>
        public const string FW_SERIES_ID_OFFICIAL_1 = "NL";
        /// <summary>シリーズIDがJEの場合</summary>
        public const string FW_SERIES_ID_OFFICIAL_2 = "JE";
        /// <summary>シリーズIDがSPの場合</summary>
        public const string FW_SERIES_ID_INDIVIDUAL = "SP";
        /// <summary>シリーズIDがMAの場合</summary>
        public const string FW_SERIES_ID_CUSTOM = "MA";
        /// <summary>シリーズIDがCCの場合</summary>
        public const string FW_SERIES_ID_CC_AUTHENTICATION = "CC";
        /// <summary>シリーズID</summary>
        private const int SERIES_ID_START_INDEX = 0;
        /// <summary>
        /// GetSeriesId takes this many leading characters, and a shorter string maps to the empty
        /// series id.
        /// </summary>
        private const int SERIES_ID_SIZE = 2;



        /// <value>基本セットID</value>
        public long BaseSetId { get; set; }

        /// <value>ファーム配布グループバージョン</value>
        public string FirmVersion { get; set; }

        /// <value>ファーム属性情報</value>
        private string m_familyAttribute = "";
        /// <summary>
        /// FamilyKind is recomputed only in this setter. Before the first assignment it holds the
        /// enum value 0, not the Unknown that the initial empty string would map to.
        /// </summary>
        public string FamilyAttribute {
            get
            {
                return m_familyAttribute;
            }
            set
            {
                // The field is assigned before conversion. A null value is therefore stored first,
                // and then GetSeriesId's Length read throws a NullReferenceException.
                m_familyAttribute = value;

                // 属性からのファミリー種別にコンバート
                this.FamilyKind = ConvertFamilyKindFrom(m_familyAttribute);
            }
        }

        /// <value>ファームファミリー種別</value>
        public FamilyKind FamilyKind { get; private set; }


        /// <summary>
        /// シリーズIDとFamilyKind列挙型の対応表
        /// </summary>
        private static IDictionary<string, FamilyKind> m_oSeriesIdTable = new Dictionary<string, FamilyKind>() {
            {FirmFamilyKind.FW_SERIES_ID_UNKNOWN, FamilyKind.Unknown},
            {FirmFamilyKind.FW_SERIES_ID_OFFICIAL_1, FamilyKind.Official},
            {FirmFamilyKind.FW_SERIES_ID_OFFICIAL_2, FamilyKind.Official},
            {FirmFamilyKind.FW_SERIES_ID_INDIVIDUAL, FamilyKind.Individual},
            {FirmFamilyKind.FW_SERIES_ID_CUSTOM, FamilyKind.Custom},
            {FirmFamilyKind.FW_SERIES_ID_CC_AUTHENTICATION, FamilyKind.CcAuthentication},
        };

        /// <summary>
        /// シリーズID情報(先頭２桁)をFamilyKind列挙型に変換する
        /// </summary>
        /// <param name="i_strFamily">ファーム属性情報</param>
        /// <returns>FamilyKind列挙型</returns>
        public static FamilyKind ConvertFamilyKindFrom(string i_strFamily)
        {
            FamilyKind famData;

            // For example, "NL123" gives "NL", which maps to Official. "X" gives "", which maps to
            // Unknown. "AB9" gives "AB", which is not in the table, so it maps to Other. The
            // default dictionary comparer is case-sensitive, so "nl12" also gives Other.
            return m_oSeriesIdTable.TryGetValue(GetSeriesId(i_strFamily), out famData) ? famData : FamilyKind.Other;
        }

        /// <summary>
        /// 渡された文字列が２桁以上なら先頭２桁を返す
        /// </summary>
        /// <param name="i_strFamily">引数文字列</param>
        /// <returns>引数２桁以上なら先頭２桁、２桁未満はからの文字列</returns>
        public static string GetSeriesId(string i_strFamily)
        {
            // A string of exactly two characters is returned whole, while zero or one character
            // returns the empty series id.
            if (i_strFamily.Length >= FirmFamilyKind.SERIES_ID_SIZE)
            {
                return i_strFamily.Substring(FirmFamilyKind.SERIES_ID_START_INDEX, FirmFamilyKind.SERIES_ID_SIZE);
            }
            return FirmFamilyKind.FW_SERIES_ID_UNKNOWN;
        }
    }
}
