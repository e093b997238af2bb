/*
 * Holds a PKCS#12 key derived from Certificate: its certificate metadata, a name, usage bits
 * limited to DCMUsageMask, the PFX bytes, and the PFX password encrypted through
 * LocalConfigProvider together with CertId. CertId has to be set before SetExport, and it must
 * stay unchanged for GetExport, GetCert and ToDcmPkcs12Key to recover the same password.
 * Pkcs12KeyWithLinks adds link counts to a copied key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class Pkcs12Key : Certificate
    {
        /// <summary>
        /// Allows 0 to 24 characters from letters, digits, space and . , " ' - / ( ) = + ?; so
        /// "Key-1 (A)" matches, "key_1" fails on the underscore, and the empty string matches.
        /// </summary>
        public const string RegExKeyName = @"^[a-zA-Z0-9 .,""'\-\/()=+?]{0,24}$";

        /// <summary>
        /// Values are single bits, so usages combine with | and are tested with &amp;.
        /// </summary>
        [Flags]
        public enum KeyUsage : uint
        {
            CRK_KEY_ATTR_VALUE_NONE = 0x00000000,
            CRK_KEY_ATTR_VALUE_DEFAULT = 0x00000001,
            CRK_KEY_ATTR_VALUE_DEVICE_SIGNATURE = 0x00000002,
            CRK_KEY_ATTR_VALUE_DEVICE_ACQ = 0x00000004,
            CRK_KEY_ATTR_VALUE_1X_CLIENTCERT = 0x00000008,
            CRK_KEY_ATTR_VALUE_IPSEC = 0x00000010,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY1 = 0x00000020,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY2 = 0x00000040,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY3 = 0x00000080,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY4 = 0x00000100,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY5 = 0x00000200,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY6 = 0x00000400,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY7 = 0x00000800,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY8 = 0x00001000,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY9 = 0x00002000,
            CRK_KEY_ATTR_VALUE_IPSEC_POLICY10 = 0x00004000,
            CRK_KEY_ATTR_VALUE_PREINSTALL = 0x00008000,
            CRK_KEY_ATTR_VALUE_SIP = 0x00010000,
            CRK_KEY_ATTR_VALUE_CSR = 0x00020000,
            CRK_KEY_ATTR_VALUE_BLUETOOTH = 0x00040000,
            CRK_KEY_ATTR_VALUE_MCP = 0x00080000,
            CRK_KEY_ATTR_VALUE_UI_VERIFICATION = 0x40000000,
            CRK_KEY_ATTR_VALUE_USR = 0x80000000
        };

        /// <summary>
        /// Leaves out DEVICE_ACQ, PREINSTALL, BLUETOOTH, MCP and UI_VERIFICATION; for example,
        /// DEFAULT|BLUETOOTH (0x40001) becomes 0x1 once the Usage setter applies the mask.
        /// </summary>
        public static KeyUsage DCMUsageMask = KeyUsage.CRK_KEY_ATTR_VALUE_DEFAULT | KeyUsage.CRK_KEY_ATTR_VALUE_DEVICE_SIGNATURE |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_1X_CLIENTCERT | KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY1 | KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY2 |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY3 | KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY4 |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY5 | KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY6 |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY7 | KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY8 |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY9 | KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY10 |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_SIP | KeyUsage.CRK_KEY_ATTR_VALUE_CSR |
                                              KeyUsage.CRK_KEY_ATTR_VALUE_USR;

        /// <summary>
        /// Lists NONE and single usage values; DEVICE_SIGNATURE, IPSEC, CSR and USR are kept by the
        /// mask but are not in this list.
        /// </summary>
        public static readonly KeyUsage[] AvailableUsages = {
            KeyUsage.CRK_KEY_ATTR_VALUE_NONE,
            KeyUsage.CRK_KEY_ATTR_VALUE_DEFAULT,
            KeyUsage.CRK_KEY_ATTR_VALUE_1X_CLIENTCERT,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY1,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY2,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY3,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY4,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY5,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY6,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY7,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY8,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY9,
            KeyUsage.CRK_KEY_ATTR_VALUE_IPSEC_POLICY10,
            KeyUsage.CRK_KEY_ATTR_VALUE_SIP
        };

        public static bool IsValidName(string name)
        {
            // Regex.IsMatch throws ArgumentNullException when name is null.
            return s_regexKeyName.IsMatch(name);
        }

        /// <summary>
        /// Backing field for Usage, serialized under the name "usage".
        /// </summary>
        [JsonProperty(PropertyName = "usage")]
        private KeyUsage m_usage;

        public Pkcs12Key() { }

        public Pkcs12Key(X509Certificate2 cert, string name, KeyUsage usage, string password)
            : base(cert)
        {
            // The id is derived from the raw usage argument, before the Usage setter masks it.
            CertId = DTO.MA.DcmPkcs12Key.GetKeyId(cert, name, (uint)usage);
            Name = name;
            Usage = usage;
            // Must follow the CertId assignment, because the encryption takes CertId as input.
            SetExport(password);
            // The PFX bytes are exported with the same password, which GetCert later decrypts to
            // reopen them.
            RawData = cert.Export(X509ContentType.Pfx, password);
        }

        /// <summary>
        /// Copies the metadata, name and usage; RawData and ExportPass are not copied.
        /// </summary>
        public Pkcs12Key(Pkcs12Key p12)
        {
            CertId = p12.CertId;
            Issuer = p12.Issuer;
            Subject = p12.Subject;
            NotBefore = p12.NotBefore;
            NotAfter = p12.NotAfter;
            Algorithm = p12.Algorithm;
            SerialNumber = p12.SerialNumber;
            Thumbprint = p12.Thumbprint;
            VerifiedAt = p12.VerifiedAt;
            Valid = p12.Valid;
            InvalidReason = p12.InvalidReason;
            Name = p12.Name;
            Usage = p12.Usage;
        }

        [JsonIgnore]
        public string KeyId
        {
            get { return CertId; }
        }

        /// <summary>
        /// The encrypted password bytes are kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public byte[] ExportPass { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        public KeyUsage Usage
        {
            get { return m_usage; }
            set
            {
                // Clears every bit outside DCMUsageMask, so Usage can only hold DCM-relevant
                // flags.
                value = value & DCMUsageMask;
                m_usage = value;
            }
        }

        public string GetExport()
        {
            // CertId has to equal the value that was in place when SetExport ran.
            return LocalConfigProvider.DecStr(CertId, ExportPass);
        }

        public void SetExport(string pass)
        {
            ExportPass = LocalConfigProvider.EncStr(CertId, pass);
        }

        public override X509Certificate2 GetCert()
        {
            // Exportable keeps the private key exportable from the returned certificate (the constructor: Mono has no Import).
            X509Certificate2 ret = new X509Certificate2(RawData, GetExport(), X509KeyStorageFlags.Exportable);
            return ret;
        }

        public DcmPkcs12Key ToDcmPkcs12Key()
        {
            // The result carries the decrypted password in Export and the masked usage as a uint.
            return new DcmPkcs12Key
            {
                X509 = this.RawData,
                Name = Name,
                Export = GetExport(),
                Usage = (uint)Usage
            };
        }

        /// <summary>
        /// Static initialization runs before any static member is used, so IsValidName sees this
        /// field set even though it is declared below.
        /// </summary>
        private static Regex s_regexKeyName = new Regex(RegExKeyName, RegexOptions.Compiled);

        /// <summary>
        /// Check whether the PKIX object can be deleted or not
        /// </summary>
        public static bool CanDelete(PrinterDcmProvider provider, string keyId, IEnumerable<Guid> regions)
        {
            // True when every link of the key lies within the given regions, as reported by the
            // provider.
            return provider.GetKeyLinks(keyId).IsAllLinksInRegions(regions);
        }
    }

    public class Pkcs12KeyWithLinks : Pkcs12Key
    {
        [JsonProperty(PropertyName = "links")]
        public string Links { get; set; }
        [JsonProperty(PropertyName = "countLinks")]
        public int CountLinks { get; set; }

        public Pkcs12KeyWithLinks(Pkcs12Key p12, Tuple<int, int> counts) : base(p12)
        {
            // For counts (3, 2), Links is "3/2" and CountLinks is 5.
            Links = string.Format("{0}/{1}", counts.Item1, counts.Item2);
            CountLinks = counts.Item1 + counts.Item2;
        }
    }
}
