/*
 * Shared shape for DCM data rows: a Guid key, a name, a command category, and a password. The
 * password is stored only in the encrypted _Password column and is exposed as plain text through
 * an unmapped property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
    public class DcmDataEntityCommon
    {
        [Key]
        public Guid DcmId { get; set; }
        [MinLength(1), StringLength(250)]
        public string Name { get; set; }
        /// <summary>
        /// Required, so assigning null to Password leaves a value that fails validation on save.
        /// </summary>
        [Required, Column("Password")]
        public byte[] _Password { get; set; }

        /// <summary>
        /// Both directions pass DcmId's text as the first argument, so the stored bytes depend on
        /// DcmId. Set DcmId before assigning Password; reading after DcmId changes uses a different
        /// argument than the one used to encrypt.
        /// </summary>
        [NotMapped]
        public string Password
        {
            get
            {
                return _Password == null ? null : Selnevel.BRIDEMEX.MC.LocalConfig.LocalConfigProvider.DecStr(DcmId.ToString(), _Password);
            }
            set
            {
                _Password = (value == null) ? null : Selnevel.BRIDEMEX.MC.LocalConfig.LocalConfigProvider.EncStr(DcmId.ToString(), value);
            }
        }

        [Required]
        public long CommandCategory { get; set; }
    }
}
