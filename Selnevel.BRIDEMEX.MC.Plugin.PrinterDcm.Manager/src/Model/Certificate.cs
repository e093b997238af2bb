/*
 * Wraps an X.509 certificate as a JSON-serializable record. The X509Certificate2 constructor
 * copies the certificate's fields and DER bytes, GetCert rebuilds a certificate from those bytes,
 * and Verify checks it and writes the result into Valid, VerifiedAt and InvalidReason.
 * InvalidReason is kept out of JSON and is published instead as InvalidReasons, split on the same
 * newline that Verify joins with. RawData is also kept out of JSON, so a deserialized instance has
 * no bytes for GetCert until RawData is set.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class Certificate
    {
        public const char SPLIT_CHAR = ':';

        public Certificate()
        {
        }

        public Certificate(X509Certificate2 cert)
        {
            // CertId joins the serial number and the thumbprint with a colon, so serial 01AB and
            // thumbprint 3F9C give "01AB:3F9C".
            CertId = cert.SerialNumber + ":" + cert.Thumbprint;
            Issuer = cert.Issuer;
            Subject = cert.Subject;
            NotBefore = cert.NotBefore;
            NotAfter = cert.NotAfter;
            Algorithm = cert.SignatureAlgorithm.FriendlyName;
            SerialNumber = cert.SerialNumber;
            Thumbprint = cert.Thumbprint;
            RawData = cert.Export(X509ContentType.Cert);
        }

        [JsonProperty(PropertyName = "certId")]
        public string CertId { get; set; }

        [JsonProperty(PropertyName = "issuer")]
        public string Issuer { get; set; }

        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }

        [JsonProperty(PropertyName = "notBefore")]
        public DateTime NotBefore { get; set; }

        [JsonProperty(PropertyName = "notAfter")]
        public DateTime NotAfter { get; set; }

        [JsonProperty(PropertyName = "algorithm")]
        public string Algorithm { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "thumbprint")]
        public string Thumbprint { get; set; }

        [JsonIgnore]
        public byte[] RawData { get; set; }

        [JsonProperty(PropertyName = "verifiedAt")]
        public DateTime VerifiedAt { get; set; } = new DateTime(9999, 11, 11);

        [JsonProperty(PropertyName = "valid")]
        public VerifyStatus Valid { get; set; }

        [JsonIgnore]
        public string InvalidReason { get; set; }

        [JsonProperty(PropertyName = "invalidReasons")]
        public string[] InvalidReasons => InvalidReason?.Split('\n');

        public virtual X509Certificate2 GetCert()
        {
            // Mono: X509Certificate2 is immutable (no Import); the constructor reads the same bytes.
            var cert = new X509Certificate2(RawData);
            return cert;
        }

        public bool Verify()
        {
            var cert = GetCert();
            var isVerified = cert.Verify();
            Valid = isVerified ? VerifyStatus.Valid : VerifyStatus.Invalid;
            VerifiedAt = DateTime.UtcNow;
            if (!isVerified)
            {
                var reasons = new System.Collections.Generic.List<string>();
                // A separate X509Chain is built only on failure, to turn each chain status into a
                // readable reason.
                var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
                try
                {
                    // If Build succeeds or reports no statuses, reasons stays empty and
                    // InvalidReason becomes an empty string, which InvalidReasons splits into one
                    // empty entry.
                    if (!chain.Build(cert))
                    {
                        foreach (var status in chain.ChainStatus)
                        {
                            reasons.Add($"{status.Status}: {status.StatusInformation}".Trim());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception during building is kept as a reason instead of propagating, so
                    // Verify still returns false.
                    reasons.Add(ex.Message);
                }
                InvalidReason = string.Join("\n", reasons.ToArray());
            }
            else
            {
                // Clearing on success removes reasons left by an earlier failed Verify.
                InvalidReason = null;
            }
            return isVerified;
        }

        public enum VerifyStatus
        {
            NotVerified,
            Valid,
            Invalid,
        }
    }
}
