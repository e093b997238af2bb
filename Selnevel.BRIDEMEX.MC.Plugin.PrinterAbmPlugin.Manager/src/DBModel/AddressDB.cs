using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.LocalConfig;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel
{
    /// <summary>
    /// Represents an entry in the "Addresses" table.
    /// Each record has a unique AddressId.
    /// </summary>
    [Table("PRN_ABM_Addresses")]
    public class AddressEntity
    {
        /// <summary>
        /// AddressId is also the key input for Password. Set it before assigning Password and never
        /// change it afterwards, or the stored password can no longer be decrypted.
        /// </summary>
        [Key]
        public Guid AddressId { get; set; }

        /// <summary>
        /// Entity Framework checks Required and StringLength when changes are saved, so a missing
        /// or over-long value makes SaveChanges fail.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string AddressType { get; set; }

        [StringLength(24)]
        public string Name { get; set; }

        [StringLength(24)]
        public string Furigana { get; set; }

        [StringLength(7)]
        public string AccessCode { get; set; }

        [StringLength(24)]
        public string Protocol { get; set; }

        /// <summary>
        /// Required cannot fail on a non-nullable bool, because the property always has a value.
        /// </summary>
        [Required]
        public bool EnablePartial { get; set; }

        /// <summary>
        /// Holds the encrypted bytes as stored in the Password column. Assign through Password so
        /// the value is encrypted with this record's AddressId.
        /// </summary>
        [Column("Password")]
        public byte[] _Password { get; set; }

        /// <summary>
        /// This property is not persisted. It encrypts and decrypts _Password on every access.
        /// </summary>
        [NotMapped]
        public string Password
        {
            get
            {
                // A null column reads back as a null password.
                if (_Password != null)
                    return LocalConfigProvider.DecStr(AddressId.ToString(), _Password);
                else
                    return null;
            }
            set
            {
                // Only null clears the column. Any other value, including an empty string, is
                // encrypted.
                if (value == null)
                    _Password = null;
                else
                    _Password = LocalConfigProvider.EncStr(AddressId.ToString(), value);
            }
        }

        [StringLength(128)]
        public string MailAddress { get; set; }

        [StringLength(128)]
        public string HostName { get; set; }

        [StringLength(128)]
        public string UserName { get; set; }

        [StringLength(255)]
        public string Path { get; set; }

        [Required]
        public bool RememberMe { get; set; }

        [StringLength(120)]
        public string DialData { get; set; }

        [StringLength(20)]
        public string SubAddress { get; set; }

        [StringLength(10)]
        public string FaxProtocol { get; set; }

        [StringLength(20)]
        public string ComMode { get; set; }

        public bool EnableECM { get; set; }

        [StringLength(10)]
        public string TxStartSpeed { get; set; }

        [StringLength(10)]
        public string LineSelect { get; set; }

        [StringLength(120)]
        public string Uri { get; set; }

        [StringLength(20)]
        public string UriComMode { get; set; }

        [Required]
        public bool UriFlag { get; set; }

        [StringLength(10)]
        public string IFaxMode { get; set; }

        [StringLength(40)]
        public string TransSvcStr1 { get; set; }

        [StringLength(16)]
        public string TransSvcStr2 { get; set; }

        [Required]
        public bool IsDirectMode { get; set; }

        [StringLength(64)]
        public string BwPaperSize { get; set; }

        [StringLength(10)]
        public string BwCompressionType { get; set; }

        [StringLength(128)]
        public string BwResolution { get; set; }

        [StringLength(10)]
        public string BwPixelType { get; set; }

        [StringLength(5)]
        public string BwBitsPerPixel { get; set; }

        [StringLength(64)]
        public string ClPaperSize { get; set; }

        [StringLength(10)]
        public string ClCompressionType { get; set; }

        [StringLength(128)]
        public string ClResolution { get; set; }

        [StringLength(10)]
        public string ClPixelType { get; set; }

        [StringLength(5)]
        public string ClBitsPerPixel { get; set; }

        [StringLength(64)]
        public string BW_CL { get; set; }

        /// <summary>
        /// Nothing here sets this value automatically, so an unset entity holds DateTime.MinValue.
        /// </summary>
        public DateTime Update { get; set; }
    }

    /// <summary>
    /// Represents an entry in the "AddressGroups" table.
    /// Each record defines a group of addresses within an address book. A record's group includes the addresses from the "AddressGroupsAddresses" table
    /// that have a matching GroupId.
    /// </summary>
    [Table("PRN_ABM_AddressGroups")]
    public class AddressGroupEntity
    {
        // Unique GUID for the group,
        // Primary key of a table
        [Key]
        public Guid GroupId { get; set; }

        /// <summary>
        /// Gets and sets the ID of the address book that contains this group.
        /// </summary>
        [ForeignKey("AddressBook")]
        public Guid BookId { get; set; }

        /// <summary>
        /// Gets or sets the group name.
        /// </summary>
        [StringLength(64)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the furigana text for the group name. Furigana is a reading aid for kanji characters.
        /// </summary>
        [StringLength(64)]
        public string Furigana { get; set; }

        /// <summary>
        /// Gets or sets the button name.
        /// </summary>
        [StringLength(255)]
        public string ButtonName { get; set; }

        /// <summary>
        /// Gets or sets the access code that the device uses to protect the address group.
        /// </summary>
        [StringLength(7)]
        public string AccessCode { get; set; }

        /// <summary>
        /// Defines the destination numbering type for the group.
        /// </summary>
        public int DstNumber { get; set; }

        /// <summary>
        /// The address book to which the address group belongs
        /// </summary>
        public AddressBookEntity AddressBook { get; set; }

        /// <summary>
        /// Join rows that link this group to its member addresses. They are loaded only when
        /// included.
        /// </summary>
        public ICollection<AddressGroupAddressEntity> Addresses { get; set; }
    }
}
