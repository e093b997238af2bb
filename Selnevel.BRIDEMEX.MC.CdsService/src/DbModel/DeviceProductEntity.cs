using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// 機器製品マスタテーブルテーブル
    /// </summary>
    [Table("CDS_DeviceProducts")]
    public class DeviceProductEntity
    {
        /// <summary>
        /// 機器製品コード
        /// </summary>
        /// <remarks>
        /// 4桁以上を想定しているが他テーブルの定義にあわせる
        /// </remarks>
        [Key]
        [StringLength(16)]
        public string DeviceProductCode { get; set; }

        /// <summary>
        /// データBANDFrom
        /// </summary>
        [Required]
        [StringLength(16)]
        public string DataBandFrom { get; set; }

        /// <summary>
        /// データBANDTo
        /// </summary>
        [Required]
        [StringLength(16)]
        public string DataBandTo { get; set; }

        /// <summary>
        /// ルールファイル生成日時
        /// </summary>
        public DateTime? RuleFileExportDate { get; set; }

        /// <summary>
        /// フォーマットバージョン
        /// </summary>
        [Required]
        [StringLength(64)]
        public string RuleFileFormatVersion { get; set; }
    }
}
