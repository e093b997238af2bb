using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>アップデート・ルール情報の存在有無、フォーマット</para>
    /// </summary>
    public class UpdateRule
    {   
        /// <summary>
        /// ルールID
        /// </summary>
        public Guid RuleId
        {
            // One rule for each base set and group version pair.
            get;
            set;
        }

        /// <summary>
        /// セットID
        /// </summary>
        public long BaseSetId
        {
            get;
            set;
        }

        /// <summary>
        /// ファーム配布グループバージョン
        /// </summary>
        public string FirmGroupVersion
        {
            get;
            set;
        }
    }
}
