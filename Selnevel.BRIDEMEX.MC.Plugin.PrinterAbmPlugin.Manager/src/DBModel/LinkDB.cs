using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel
{
    /// <summary>
    /// An address in an address group (PRN_ABM_AddressGroupsAddresses).
    /// </summary>
    [Table("PRN_ABM_AddressGroupsAddresses")]
    public class AddressGroupAddressEntity
    {
        [Key, Column(Order = 0)]
        public Guid GroupId { get; set; }

        [Key, Column(Order = 1)]
        public Guid AddressId { get; set; }
    }

    /// <summary>
    /// An address in an address book, with its button name and destination number.
    /// </summary>
    [Table("PRN_ABM_AddressBooksAddresses")]
    public class AddressBookAddressEntity
    {
        [Key, Column(Order = 0)]
        public Guid BookId { get; set; }

        [Key, Column(Order = 1), ForeignKey("Address")]
        public Guid AddressId { get; set; }

        [StringLength(255)]
        public string ButtonName { get; set; }

        public int DstNumber { get; set; }

        public AddressEntity Address { get; set; }
    }

    /// <summary>
    /// An address book in an address book set, in the slot Type (AddressBookSetBook.SetType).
    /// </summary>
    [Table("PRN_ABM_AddressBookSetsBooks")]
    public class AddressBookSetBookEntity
    {
        [Key, Column(Order = 0)]
        public Guid AddressBookSetId { get; set; }

        [Key, Column(Order = 1)]
        public int Type { get; set; }

        public Guid BookId { get; set; }
    }

    /// <summary>
    /// A device the address book set is delivered to, and when it was last delivered.
    /// </summary>
    [Table("PRN_ABM_DevicesAddressBookSets")]
    public class DeviceAddressBookSetEntity
    {
        [Key, ForeignKey("Device")]
        public Guid DeviceId { get; set; }

        public Guid AddressBookSetId { get; set; }

        public DateTime Delivered { get; set; }

        public DeviceBaseEntity Device { get; set; }
    }

    /// <summary>
    /// A device group whose devices take the address book set.
    /// </summary>
    [Table("PRN_ABM_DeviceGroupsAddressBookSets")]
    public class DeviceGroupAddressBookSetEntity
    {
        [Key]
        public Guid DeviceGroupId { get; set; }

        public Guid AddressBookSetId { get; set; }
    }
}
