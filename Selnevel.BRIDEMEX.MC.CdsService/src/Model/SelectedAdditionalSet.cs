/*
 * Records an additional set selected for a delivery, keyed by delivery id and additional set id,
 * together with its firm info and label text.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>更新選択追加セット</para>
    /// </summary>
    public class SelectedAdditionalSet
    {
        /// <summary>引き渡しID</summary>
        public long DeliveryId
        {
            get;
            set;
        }

        /// <summary>追加セットID</summary>
        public long AdditionalSetId
        {
            get;
            set;
        }

        /// <summary>基本ソフト識別表示</summary>
        public string FirmInfo
        {
            get;
            set;
        }

        /// <summary>本体画面ファームラベル表示情報</summary>
        public string FirmLabel
        {
            get;
            set;
        }
    }
}
