using System.Security.Cryptography;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent
{
    /// <summary>
    /// Encrypts the values the address-book delivery writes into a NEXUS dcm.xml the way DcmXmlData's encrypted
    /// elements hold them: AES-CBC under the SHA-256 key of the password, zero IV, zero padding, the
    /// cipher as X'hex' text.
    /// </summary>
    internal static class Crypt
    {
        public static byte[] GetKey(string password)
        {
            return PrinterDcm.Commons.DcmData.Crypt.GetKey(password);
        }

        public static string Encrypt(byte[] key, byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.Zeros;
                aes.Key = key;
                aes.IV = new byte[16];
                using (var encryptor = aes.CreateEncryptor())
                {
                    return DcmElement.ToHexString(encryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }
    }
}
