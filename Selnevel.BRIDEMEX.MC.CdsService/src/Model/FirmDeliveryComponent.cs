/*
 * Tracks one firm type within a delivery, holding the current, planned and resulting versions plus
 * flags for download target and component validity. DlFlag stores nothing of its own and is always
 * the inverse of NoDlFlag.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>ファーム引き渡し部品結果情報</para>
    /// </summary>
    public class FirmDeliveryComponent
    {
        /// <summary>引き渡しID</summary>
        public long DeliveryId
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

        /// <summary>基本セットID</summary>
        public long SetId
        {
            get;
            set;
        }

        /// <summary>現状バージョン情報</summary>
        public string FirmVersionCur
        {
            // Current, planned and result versions are separate strings, and nothing here requires
            // them to differ.
            get;
            set;
        }

        /// <summary>支給予定バージョン情報</summary>
        public string FirmVersionRsv
        {
            get;
            set;
        }

        /// <summary>支給結果バージョン情報</summary>
        public string FirmVersionUpd
        {
            get;
            set;
        }

        /// <summary>ダウンロード対象フラグ</summary>
        public bool IsDownloadTarget
        {
            get;
            set;
        }

        /// <summary>有効部品フラグ</summary>
        public bool IsValidFirmComponent
        {
            get;
            set;
        }

        /// <summary>配布対象外フラグ</summary>
        public bool NoDlFlag
        {
            get;
            set;
        }

        /// <summary>配布対象フラグ</summary>
        public bool DlFlag
        {
            // Reading inverts NoDlFlag and writing stores the inverse. For example, setting DlFlag
            // = false makes NoDlFlag true, so both always read as opposites.
            get { return !NoDlFlag; }
            set { NoDlFlag = !value; }
        }
    }
}
