/*
 * Works out how requested additions and deletions change the current certificate and key lists.
 * MakeDiffs runs one generic diff for certificates and another for keys (matched with IsSameKey),
 * returning a new CertsList with the resulting lists plus the additions and deletions that
 * actually apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
        internal class CertsList
    {
        public IEnumerable<X509Certificate2> Certs { get; set; }
        public IEnumerable<X509Certificate2> Adds { get; set; }
        public IEnumerable<X509Certificate2> Dels { get; set; }
        public IEnumerable<DcmPkcs12Key> Keys { get; set; }
        public IEnumerable<DcmPkcs12Key> AddKeys { get; set; }
        public IEnumerable<DcmPkcs12Key> DelKeys { get; set; }
        /// <summary>
        /// Make diff
        /// </summary>
        public CertsList MakeDiffs()
        {
            MakeDiff(Certs, Adds, Dels, IsSameX509, out var certs, out var adds, out var dels);
            MakeDiff(Keys, AddKeys, DelKeys, (x, y) => x.IsSameKey(y), out var keys, out var addKeys, out var delKeys);
            return new CertsList() {
                Certs = certs, Adds = adds, Dels = dels,
                Keys = keys, AddKeys = addKeys, DelKeys = delKeys
            };
        }
        /// <summary>
        /// Example: srcCerts {A,B}, srcAdds {B,C}, srcDels {A,D} gives adds {C}, dels {A}, certs
        /// {B,C}. A null srcCerts, srcAdds or srcDels throws.
        /// </summary>
        private void MakeDiff<T>(IEnumerable<T> srcCerts, IEnumerable<T> srcAdds, IEnumerable<T> srcDels,
                   Func<T, T, bool> isSame, out List<T> certs, out List<T> adds, out List<T> dels)
        {
            certs = srcCerts.ToList();
            adds = new List<T>();
            dels = new List<T>();
            foreach (var add in srcAdds)
            {
                // Matches against srcCerts rather than the growing certs list, so a value repeated
                // in srcAdds is added each time.
                if (srcCerts.All(x => !isSame(x, add)))
                {
                    certs.Add(add);
                    adds.Add(add);
                }
            }
            foreach (var del in srcDels)
            {
                if (srcCerts.Any(x => isSame(x, del)))
                {
                    dels.Add(del);
                }
            }
            // dels > remove to list
            var _dels = dels.ToList();
            // Removes every entry matching a deletion, including duplicates and any copy just
            // added.
            certs = certs.Where(x => _dels.All(del => !isSame(x, del))).ToList();
        }

        /// <summary>
        /// Two certificates count as the same only when thumbprint, serial number and subject all
        /// match.
        /// </summary>
        private static bool IsSameX509(X509Certificate2 x1, X509Certificate2 x2)
        {
            return x1.Thumbprint == x2.Thumbprint && x1.SerialNumber == x2.SerialNumber && x1.Subject == x2.Subject;
        }
    }
}
