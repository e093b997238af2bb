/*
 * Maps one stored certificate row in PRN_DCM_Certificates. The row is keyed by a string CertId and
 * holds the parsed certificate fields, the raw certificate bytes, the outcome of its last
 * verification, and optional export and naming data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
    [Table("PRN_DCM_Certificates")]
    public class CertificateEntity
    {
        /// <summary>
        /// The 200-character cap bounds the string key; the cert and key link tables store this
        /// same string in their own CertId column.
        /// </summary>
        [Key, MaxLength(200)]
        public string CertId { get; set; }
        [Required]
        public string Issuer { get; set; }
        [Required]
        public string Subject { get; set; }
        [Required]
        public string Algorithm { get; set; }
        [Required]
        public DateTime NotBefore { get; set; }
        [Required]
        public DateTime NotAfter { get; set; }
        [Required]
        public string SerialNumber { get; set; }
        [Required]
        public string Thumbprint { get; set; }
        [Required]
        public byte[] RawData { get; set; }
        [Required]
        public int Valid { get; set; }
        [Required]
        public DateTime VerifiedAt { get; set; }
        /// <summary>
        /// Not required, unlike the other verification fields, so a row can be saved with no reason
        /// text.
        /// </summary>
        public string InvalidReason { get; set; }
        /// <summary>
        /// Nullable and not required, so rows without an export password can be stored.
        /// </summary>
        public byte[] ExportPass { get; set; }
        [Required]
        public bool IsP12 { get; set; }
        public string Name { get; set; }
        [Required]
        public long Usage { get; set; }
    }
}
