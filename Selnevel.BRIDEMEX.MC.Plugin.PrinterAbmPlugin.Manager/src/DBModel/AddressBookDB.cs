using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel
{
    /// <summary>
    /// Represents an entry in the "AddressBooks" table.
    /// Each record defines an address book that defines your device's addresses and groups.
    /// </summary>
    [Table("PRN_ABM_AddressBooks")]
    public class AddressBookEntity
    {
        /// <summary>
        /// Gets and sets the address book's ID.
        /// </summary>
        [Key]
        public Guid BookId { get; set; }

        /// <summary>
        /// Gets and sets the address book's name.
        /// </summary>
        [StringLength(64)]
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets the address book's type.
        /// </summary>
        public int Type { get; set; }

        public bool UseDstNumber { get; set; }

        /// <summary>
        /// These collections are filled only when a query includes them, because the context
        /// disables lazy loading.
        /// </summary>
        public ICollection<AddressGroupEntity> Groups { get; set; }
        public ICollection<AddressBookAddressEntity> Addresses { get; set; }

        /// <summary>
        /// Join rows that link this book to the address book sets that contain it.
        /// </summary>
        public ICollection<AddressBookSetBookEntity> AddressBookSetBooks { get; set; }
    }

    /// <summary>
    /// Represents an entry in the "AddressBookSets" table.
    /// Each record defines an address book set that can be associated with specific devices or device groups.
    /// </summary>
    [Table("PRN_ABM_AddressBookSets")]
    public class AddressBookSetEntity
    {
        /// <summary>
        /// Gets and sets the address book set's ID.
        /// </summary>
        [Key]
        public Guid AddressBookSetId { get; set; }

        /// <summary>
        /// Gets and sets the address book set's name.
        /// </summary>
        [StringLength(255)]
        public string Name { get; set; }

        /// <summary>
        /// Join rows to books, devices and device groups. Like the other navigation collections,
        /// they stay unloaded unless the query includes them.
        /// </summary>
        public ICollection<AddressBookSetBookEntity> AddressBookSetBooks { get; set; }
        public ICollection<DeviceAddressBookSetEntity> DeviceAddressBookSets { get; set; }
        public ICollection<DeviceGroupAddressBookSetEntity> DeviceGroupAddressBookSets { get; set; }

        /// <summary>
        /// Gets and sets the last time that this address book set was modified.
        /// </summary>
        public DateTime LastModified { get; set; } = DateTime.UtcNow;
    }
}
