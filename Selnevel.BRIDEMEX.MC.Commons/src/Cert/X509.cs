/*
 * Finds X.509 certificates in the local machine stores, by friendly name in the personal store or
 * by thumbprint across every store name, or loads them from the files of a folder. A lookup with
 * no match gives null, and a folder with no readable certificates gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.Cert
{
    public class X509
    {
        #region RENRILIO
        /// <summary>
        /// Get the iWEMC Certificate.
        /// </summary>
        public static X509Certificate2 GetRENRILIOCert()
        {
            return GetCertWithFriendlyName("Selnevel iWEMC Certificate");
        }

        /// <summary>
        /// Returns the first personal-store certificate whose friendly name contains the text,
        /// compared case-sensitively, or null when none does.
        /// </summary>
        public static X509Certificate2 GetCertWithFriendlyName(string friendlyName)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.OpenExistingOnly);
            foreach (var cert in store.Certificates)
            {
                if (cert.FriendlyName.Contains(friendlyName))
                {
                    return cert;
                }
            }
            return null;
        }

        public static X509Certificate2 GetCertWithHash(string hash)
        {
            // A store that cannot be opened throws CryptographicException, which is caught so the
            // search moves on to the next store name.
            foreach (StoreName storeName in Enum.GetValues(typeof(StoreName)))
            {
                X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
                try
                {
                    store.Open(OpenFlags.OpenExistingOnly);
                    foreach (var cert in store.Certificates)
                    {
                        // Spaces are removed only from the certificate's hash and case is ignored,
                        // so "ab12" matches "AB12", but a caller's hash containing spaces never
                        // matches.
                        if (cert.GetCertHashString().Replace(" ", "").Equals(hash, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return cert;
                        }
                    }
                }
                catch (System.Security.Cryptography.CryptographicException)
                {                    
                }            
            }
            return null;
        }

        public static IEnumerable<X509Certificate2> GetCertsInFolder(string folder, string pattern = null)
        {
            var certs = new List<X509Certificate2>();
            // GetFiles looks only at the top level of the folder, and a null pattern tries every
            // file.
            var files = pattern == null ? Directory.GetFiles(folder) : Directory.GetFiles(folder, pattern);

            foreach (var file  in files)
            {
                var cert = new X509Certificate2();
                // Files that fail to load are skipped, so the result holds only those that parsed.
                try
                {
                    cert = new X509Certificate2(File.ReadAllBytes(file)); // the constructor: Mono refuses Import
                    certs.Add(cert);
                }
                catch
                {
                }
            }
            return certs;
        }
        #endregion
    }
}
