/*
 * Provides the hashing helpers for SDL v1.0 and v2.0. A password is turned into ISO-8859-1 bytes
 * and hashed with MD5, and the result is returned as bytes or as lowercase hex. GetHashedKey
 * computes an HMAC-MD5 of a challenge under a given key, and the hex conversion uses a 16-entry
 * digit table. All members are static, and the private constructor on this abstract class prevents
 * instances.
 */
using System.Text;
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// SDL認証・SDL2.0認証用のCrypto処理を行うユーティリティクラス。
    /// </summary>
    public abstract class SecurityProvider
    {
        /// <summary>
        /// iso-8859-1
        /// </summary>
        private const string ENCODE_ISO = "iso-8859-1";

        /// <summary>
        /// 文字列
        /// </summary>
        private static readonly string[] HEX_DIGITS = { "0", "1", "2", "3",
                                                          "4", "5", "6", "7",
                                                          "8", "9", "a", "b",
                                                          "c", "d", "e", "f" };

        private SecurityProvider() { }

        /// <summary>
        /// 暗号化処理。
        /// </summary>
        /// <param name="i_passwd">暗号化対象の文字列</param>
        /// <returns>暗号化済みの文字列</returns>
        public static string EncryptPassword(string i_passwd)
        {
            // The 16 MD5 bytes become 32 lowercase hex characters.
            return ByteArrayToHexString(EncryptPasswordForByteArray(i_passwd));
        }

        /// <summary>
        /// 暗号化処理（Binaryを返却）。
        /// </summary>
        /// <param name="i_passwd">暗号化対象の文字列</param>
        /// <returns>暗号化済みのバイナリ</returns>
        public static byte[] EncryptPasswordForByteArray(string i_passwd)
        {
            byte[] hashVal=null;
            // ISO-8859-1 maps each character to one byte, so the key length equals the password
            // length.
            byte[] key = System.Text.Encoding.GetEncoding(ENCODE_ISO).GetBytes(i_passwd);

            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                md5.Initialize();
                hashVal = md5.ComputeHash(key);
            }

            return hashVal;
        }

        /// <summary>
        /// ハッシュ値を生成する処理
        /// </summary>
        /// <param name="i_password">パスワード</param>
        /// <param name="i_challenge">Challenge値</param>
        /// <returns>ハッシュ値</returns>
        public static byte[] GetHashedKey(byte[] i_password, byte[] i_challenge)
        {
            byte[] hashedKey = null;

            // The key is the caller's bytes; in SDL v2.0 these are the password's MD5, or an empty
            // array when there is no password.
            using (HMACMD5 hmac = new HMACMD5(i_password))
            {
                hmac.Initialize();

                // ハッシュ値を算出
                hashedKey = hmac.ComputeHash(i_challenge);
            }

            return hashedKey;
        }

        /// <summary>
        /// 文字列変換処理
        /// </summary>
        /// <param name="i_data">Byte値</param>
        /// <returns>Byte値に対応した文字列</returns>
        private static string byteToHexString(byte i_data)
        {
            int iData = (int)i_data;
            if (iData < 0)
            {
                iData = 256 + iData;
            }

            // For 0xAB (171), ilower = 171 / 16 = 10 and iupper = 171 % 16 = 11, which are
            // appended in that order to give "ab".
            int ilower = iData / 0x10;
            int iupper = iData % 0x10;

            StringBuilder sbRet = new StringBuilder();
            sbRet.Append(HEX_DIGITS[ilower]);
            sbRet.Append(HEX_DIGITS[iupper]);

            return sbRet.ToString();
        }

        /// <summary>
        /// Byte配列からの変換処理
        /// </summary>
        /// <param name="i_data">Byte配列</param>
        /// <returns>Byte列に対応した文字列</returns>
        public static string ByteArrayToHexString(byte[] i_data)
        {
            StringBuilder sb = new StringBuilder();
            int iCnt = 0;
            // Each byte adds two characters, so {0x0F, 0xA0} gives "0fa0" and an empty array gives
            // an empty string.
            while (iCnt < i_data.Length)
            {
                sb.Append(byteToHexString(i_data[iCnt]));
                iCnt++;
            }
            return sb.ToString();
        }
    }
}
