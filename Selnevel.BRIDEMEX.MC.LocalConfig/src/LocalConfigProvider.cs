using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.LocalConfig
{
	/// <summary>
	/// ローカル設定プロバイダー
	/// </summary>
	public class LocalConfigProvider : ProviderDisposable
	{
		/// <summary>暗号化要求キー名接頭辞</summary>
		public const string PrefixSecureKey = "$";

		/// <summary>DB接続アクセススレイアー</summary>
		private readonly DbAccessor db;
		/// <summary>JSON設定</summary>
		private readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			MissingMemberHandling = MissingMemberHandling.Ignore
		};
		/// <summary>構成情報更新フック管理情報</summary>
		static InstanceFactory<ISetConfigHooker> s_hooks = new InstanceFactory<ISetConfigHooker>();

		/// <summary>
		/// 構造体初期化
		/// </summary>
		public LocalConfigProvider() :
			base(new DbAccessor()) =>
			db = DbAccessor as DbAccessor;

		#region 設定情報の操作

		/// <summary>
		/// 設定情報取得
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		public string GetConfig(string i_owner, string i_key)
		{
			var result = db.GetConfig(i_owner, i_key);
			// Secure values are Base64 ciphertext under the password owner + key, holding the text
			// reversed; renaming the owner or key leaves a value that no longer decrypts.
			return result != default && IsSecureKey(i_key) ?
				new string(Encoding.UTF8.GetString(Dec(i_owner + i_key, Convert.FromBase64String(result))).Reverse().ToArray()) :
				result;
		}

		/// <summary>
		/// 設定情報更新
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		/// <param name="i_value">構成情報値</param>
		public void SetConfig(string i_owner, string i_key, string i_value)
		{
			var value = i_value;
			// Only keys starting with "$" are encrypted; a null key throws here.
			if (IsSecureKey(i_key))
			{
				// This reversal must stay mirrored in GetConfig. A null value throws here for
				// secure keys but is stored as null otherwise.
				var temp = Encoding.UTF8.GetBytes(new string(i_value.Reverse().ToArray()));
				// Base64 of AES output grows the value: 100 UTF-8 bytes pad to 112 and encode to
				// 152 characters, which must fit the 4000-character column.
				value = Convert.ToBase64String(Enc(i_owner + i_key, temp));
			}
			db.SetConfig(i_owner, i_key, value);

			// 構成情報更新フック オブジェクトの生成
			foreach (var hookerName in s_hooks.Names)
			{
				var hooker = s_hooks.Create(hookerName);

				// 構成情報更新フック処理
				hooker.Hook(i_owner, i_key, i_value);
			}
		}

		/// <summary>
		/// 設定情報取得（JSON）
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		public T GetConfigJ<T>(string i_owner, string i_key) where T : class
		{
			var value = GetConfig(i_owner, i_key);
			if (value == default) { return default; }

			try
			{
				// Only JsonSerializationException becomes null; a JsonReaderException from
				// malformed text still propagates.
				return JsonConvert.DeserializeObject<T>(value, JsonSettings);
			}
			catch (JsonSerializationException)
			{
				return default;
			}
		}

		/// <summary>
		/// 設定情報更新（JSON）
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		/// <param name="i_value">構成情報値</param>
		public void SetConfigJ<T>(string i_owner, string i_key, T i_value) where T : class =>
			SetConfig(i_owner, i_key, JsonConvert.SerializeObject(i_value, JsonSettings));

		/// <summary>
		/// 設定情報取得（long）
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		/// <param name="i_default">デフォルト値</param>
		public long GetConfig(string i_owner, string i_key, long i_default)
		{
			var value = GetConfig(i_owner, i_key);
			// Missing and unparsable values both yield the default.
			return value != default ? (long.TryParse(value, out var buff) ? buff : i_default) : i_default;
		}

		/// <summary>
		/// 設定情報更新（long）
		/// </summary>
		/// <param name="i_onwer">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		/// <param name="i_value">構成情報値</param>
		public void SetConfig(string i_onwer, string i_key, long i_value) =>
			SetConfig(i_onwer, i_key, i_value.ToString());

		/// <summary>
		/// 設定情報削除
		/// </summary>
		/// <param name="i_owner">構成情報使用者ID</param>
		/// <param name="i_key">構成情報キー</param>
		public void DeleteConfig(string i_owner, string i_key) => db.DeleteConfig(i_owner, i_key);

		/// <summary>
		/// 暗号化要求キー判定
		/// </summary>
		/// <param name="i_key">キー値</param>
		bool IsSecureKey(string i_key) => i_key.StartsWith(PrefixSecureKey);

		/// <summary>
		/// AES暗号化
		/// </summary>
		/// <param name="pass">パス</param>
		/// <param name="data">データ</param>
		public static byte[] Enc(string pass, byte[] data) => Crypt.En(pass, data);
		/// <summary>
		/// AES暗号读取
		/// </summary>
		/// <param name="pass">パス</param>
		/// <param name="data">データ</param>
		public static byte[] Dec(string pass, byte[] data) => Crypt.De(pass, data);
		/// <summary>
		/// AES暗号化（文字列）
		/// </summary>
		/// <param name="pass">パス</param>
		/// <param name="data">データ</param>
		public static byte[] EncStr(string pass, string data) =>
			Enc(pass, data == default ? default : Encoding.UTF8.GetBytes(data));
		/// <summary>
		/// AES暗号読取（文字列）
		/// </summary>
		/// <param name="pass">パス</param>
		/// <param name="data">データ</param>
		public static string DecStr(string pass, byte[] data) => Encoding.UTF8.GetString(Dec(pass, data));

		#endregion

		#region テンポラリストレージ情報の操作

		/// <summary>
		/// テンポラリストレージ情報更新
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="expire">有効期限</param>
		public void SetTempStorage(string key, string value, TimeSpan expire) => db.SetTempStorage(key, value, expire);

		/// <summary>
		/// テンポラリストレージ情報更新（JSON変換）
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		/// <param name="expire">有効期限</param>
		public void SetTempStorage<T>(string key, T value, TimeSpan expire) =>
			db.SetTempStorage(key, JsonConvert.SerializeObject(value), expire);

		/// <summary>
		/// テンポラリストレージ情報取得
		/// </summary>
		/// <param name="key">キー</param>
		public string GetTempStorage(string key) => db.GetTempStorage(key);

		/// <summary>
		/// テンポラリストレージ情報取得（JSON変換）
		/// </summary>
		/// <param name="key">キー</param>
		public T GetTempStorage<T>(string key) where T : class
		{
			// Values written by SetTempStorage<T> use default serializer settings, not the
			// JsonSettings used by the config helpers.
			var value = db.GetTempStorage(key);
			if (value != default)
			{
				try
				{
					// Any failure here, including malformed JSON, yields null.
					return JsonConvert.DeserializeObject<T>(value);
				}
				catch { }
			}
			return default;
		}

		/// <summary>
		/// テンポラリストレージ情報削除
		/// </summary>
		/// <param name="key">キー</param>
		public void DeleteTempStorage(string key) => db.DeleteTempStorage(key);

		#endregion
	}
}
