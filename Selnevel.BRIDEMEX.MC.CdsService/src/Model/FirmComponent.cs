using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>ファーム部品情報クラス</para>
    /// </summary>
    public class FirmComponent
    {
        /// <summary>
        /// ファーム部品ID
        /// </summary>
        public Guid FirmComponentId
        {
            // FirmType and FirmVersion name one firmware part inside set SetId.
            get;
            set;
        }

        /// <summary>
        /// 基本セットID
        /// </summary>
        public long SetId
        {
            get;
            set;
        }

        /// <summary>
        /// ファームタイプ
        /// </summary>
        public string FirmType
        {
            get;
            set;
        }

        /// <summary>
        /// バージョン情報
        /// </summary>
        public string FirmVersion
        {
            get;
            set;
        }

        /// <summary>
        /// 配布対象外フラグ
        /// </summary>
        public bool NoDlFlag
        {
            // Only NoDlFlag is stored; DlFlag below is its negation, so the two can never
            // disagree.
            get;
            set;
        }

        /// <summary>
        /// 配布対象フラグ
        /// </summary>
        public bool DlFlag
        {
            // Setting DlFlag writes NoDlFlag, so set only one of them.
            get { return !NoDlFlag; }
            set { NoDlFlag = !value; }
        }
    }
}
