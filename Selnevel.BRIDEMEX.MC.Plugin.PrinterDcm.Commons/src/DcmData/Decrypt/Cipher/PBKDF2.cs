using System.Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher
{
    public static class PBKDF2
    {
        /// <summary>PBKDF2 with HMAC-SHA1 over the UTF-8 password.</summary>
        public static byte[] GetBytes(string password, byte[] salt, int iterations, int length)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return kdf.GetBytes(length);
            }
        }
    }
}
