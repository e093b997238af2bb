/*
 * Provides static helpers for comparing byte arrays and for computing MD5 and SHA1 hashes of
 * bytes, or of strings encoded as UTF-16 little-endian. The private constructor prevents creating
 * instances.
 */
using System.Text;
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// ハッシュ生成と配列の比較を行う。
    /// </summary>
    public sealed class SecUtils
    {
        private SecUtils()
        {
        }

        /// <summary>
        /// 二つの配列の比較。
        /// </summary>
        /// <param name="i_byteA">比較対象のバイト配列</param>
        /// <param name="i_byteB">比較対象のバイト配列</param>
        /// <returns>比較結果</returns>
        public static bool CompareArray(byte[] i_byteA, byte[] i_byteB)
        {
            bool bSame = false;
            // The contents are compared only when both arrays exist and their lengths match,
            // walking from the last index down.
            if (i_byteA != null && i_byteB != null && i_byteA.Length == i_byteB.Length)
            {
                int i = i_byteA.Length;
                while (--i > -1)
                {
                    if (i_byteA[i] != i_byteB[i])
                    {
                        break;
                    }
                }
                // For {1,2,3} and {1,9,3}, index 2 matches and index 1 differs, so the loop breaks
                // with i = 1 and the result is false. For two empty arrays the loop never runs, i
                // reaches -1 and the result is true.
                bSame = (i == -1);
            }
            else
            {
                // Two nulls count as equal, while one null or differing lengths give false.
                if (i_byteA == null && i_byteB == null)
                {
                    bSame = true;
                }
            }
            return bSame;
        }

        /// <summary>
        /// MD5ハッシュを生成し。
        /// </summary>
        /// <param name="i_data">入力値</param>
        /// <returns>MD5ハッシュ値</returns>
        public static byte[] GenerateMD5(byte[] i_data)
        {
            byte[] hashVal = null;

            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                md5.Initialize();

                // MD5 always yields 16 bytes.
                hashVal = md5.ComputeHash(i_data);
            }

            return hashVal;
        }

        /// <summary>
        /// MD5ハッシュを生成し。
        /// </summary>
        /// <param name="i_str">入力値</param>
        /// <returns>MD5ハッシュ値</returns>
        public static byte[] GenerateMD5(string i_str)
        {
            // UnicodeEncoding produces two bytes per character, so "ab" becomes 61 00 62 00. These
            // hashes therefore differ from SecurityProvider's, which hash ISO-8859-1 bytes.
            UnicodeEncoding ue = new UnicodeEncoding();
            return GenerateMD5(ue.GetBytes(i_str));
        }

        /// <summary>
        /// SHA1ハッシュを生成し。
        /// </summary>
        /// <param name="i_data">入力値</param>
        /// <returns>SHA1ハッシュ値</returns>
        public static byte[] GenerateSHA1(byte[] i_data)
        {
            byte[] hashVal = null;

            using (SHA1 sha1 = new SHA1CryptoServiceProvider())
            {
                sha1.Initialize();

                // SHA1 always yields 20 bytes.
                hashVal = sha1.ComputeHash(i_data);
            }

            return hashVal;
        }

        /// <summary>
        /// SHA1ハッシュを生成する。
        /// </summary>
        /// <param name="i_str">入力値</param>
        /// <returns>SHA1ハッシュ値</returns>
        public static byte[] GenerateSHA1(string i_str)
        {
            UnicodeEncoding ue = new UnicodeEncoding();
            return GenerateSHA1(ue.GetBytes(i_str));
        }
    }
}
