/*
 * Picks the server's X509 certificate. When app settings hold a thumbprint, the certificate is
 * looked up by that hash. Otherwise a fixed fallback lookup is used.
 */
using System.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Certificate
{
    public static class Cert
    {
        private const string KeyCertThumbPrint = "CertThumbPrint";

        public static string GetCertThumbPrint()
        {
            // Spaces are stripped so a thumbprint pasted with spaces still matches. A missing key
            // yields null.
            return ConfigurationManager.AppSettings[KeyCertThumbPrint]?.Replace(" ", "");
        }

        public static X509Certificate2 GetServerCert()
        {
            var certThumbPrint = GetCertThumbPrint();
            if (!string.IsNullOrWhiteSpace(certThumbPrint))
            {
                return Commons.Cert.X509.GetCertWithHash(certThumbPrint); 
            }
            else
            {
                return Commons.Cert.X509.GetRENRILIOCert();
            }
        }
    }
}
