using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.LocalConfig.DBModel
{
	/// <summary>
	/// ローカル設定情報
	/// </summary>
	[Table("SYS_LocalConfigs")]
	class LocalConfigEntity
	{
		/// <summary>構成情報の使用者名</summary>
		[Key, Column(Order = 0), StringLength(50)]
		public string Owner { get; set; }

		/// <summary>構成情報の値名</summary>
		[Key, Column(Order = 1), StringLength(100)]
		public string Key { get; set; }

		/// <summary>構成情報の値</summary>
		[StringLength(4000), MinLength(0)]
		public string Value { get; set; }
	}

	/// <summary>
	/// テンポラリストレージ情報
	/// </summary>
	[Table("SYS_TempStorage")]
	public class TempStorageEntity
	{
		/// <summary>キー</summary>
		[Key, StringLength(200)]
		public string Key { get; set; }

		/// <summary>値</summary>
		[StringLength(4000), MinLength(0)]
		public string Value { get; set; }

		/// <summary>有効期限</summary>
		[Required]
		public DateTime Expire { get; set; }
	}
}
