/*
 * Encrypts and decrypts byte arrays with AES, deriving the key and IV from a pass string through
 * Rfc2898DeriveBytes. Salt and secret parts are read once from the configuration store on first
 * use. En and De share C and differ only in the transform factory they pass.
 */
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.LocalConfig
{
	/// <summary>
	/// AES暗号化処理
	/// </summary>
	internal static class Crypt
	{
		const string Owner = "System";

		static string p_;
		static byte[] s_;
		static string i_;

		/// <summary>
		/// These keys lack the "$" prefix, so GetConfig returns them undecrypted without
		/// re-entering Crypt.
		/// </summary>
		static Crypt()
		{
			using (var db = new LocalConfigProvider())
			{
				p_ = db.GetConfig(Owner, "Identifier");
				s_ = Guid.Parse(db.GetConfig(Owner, "NaCl")).ToByteArray();
				i_ = db.GetConfig(Owner, "Repetition");
			}
		}

		/// <summary>
		/// 復号
		/// </summary>
		/// <param name="p">パス</param>
		/// <param name="d">データ</param>
		public static byte[] De(string p, byte[] d) =>
			C(p, d, (c) => c.CreateDecryptor);
		/// <summary>
		/// 暗号化
		/// </summary>
		/// <param name="p">パス</param>
		/// <param name="d">データ</param>
		public static byte[] En(string p, byte[] d) =>
			C(p, d, (c) => c.CreateEncryptor);

		/// <summary>
		/// 暗号
		/// </summary>
		/// <param name="p">パス</param>
		/// <param name="d">データ</param>
		/// <param name="f">暗号化/復号化処理</param>
		static byte[] C(string p, byte[] d, Func<Aes, Func<byte[], byte[], ICryptoTransform>> f)
		{
			// Null or empty input yields an empty array without creating any cipher.
			if (d == default || d.Length == 0) { return new byte[] { }; }
			// Key bytes are read before IV bytes from one derivation stream, so swapping the two
			// reads changes both values. The iteration count ranges from 97 to 1105.
			using (var hash = Aes.Create())
			using (var bytes = Get2898Bytes(p))
			using (var stream = new MemoryStream())
			using (var crypt = new CryptoStream(
				stream, f(hash)(bytes.GetBytes(hash.KeySize / 8), bytes.GetBytes(hash.BlockSize / 8)), CryptoStreamMode.Write))
			{
				crypt.Write(d, 0, d.Length);
				crypt.FlushFinalBlock();
				crypt.Close();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// 鍵導出
		/// </summary>
		/// <param name="p">パス</param>
		static Rfc2898DeriveBytes Get2898Bytes(string p) => new Rfc2898DeriveBytes(
			p + p_, s_, CryptHelper.ComputeCrc16(i_ + p) % 1009 + 97);
	}
}
