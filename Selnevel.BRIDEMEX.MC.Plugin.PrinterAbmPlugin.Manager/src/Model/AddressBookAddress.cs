/*
 * Links an address to a book by their ids, with a button label and a destination number. It copies
 * these four fields to and from AddressBookAddressEntity.
 */
using System;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public class AddressBookAddress
    {
        public AddressBookAddress() { }

        public AddressBookAddress(AddressBookAddressEntity i_entity)
        {
            AddressId = i_entity.AddressId;
            BookId = i_entity.BookId;
            ButtonName = i_entity.ButtonName;
            DstNumber = i_entity.DstNumber;
        }

        #region Public Properties

        [JsonProperty("addressId")]
        public Guid AddressId { get; set; }

        [JsonProperty("bookId")]
        public Guid BookId { get; set; }

        [JsonProperty("btnName")]
        public String ButtonName { get; set; }

        /// <summary>
        /// The destination slot in the book. AddressBookExtension checks it against the book's
        /// capacity.
        /// </summary>
        [JsonProperty("dstNumber")]
        public int DstNumber { get; set; }

        #endregion
    }

    internal static class AddressBookAddressExtension
    {
        /// <summary>
        /// Always creates a new entity without a database lookup, unlike AddressBase.ModelToEntity.
        /// Null input returns null.
        /// </summary>
        public static AddressBookAddressEntity ModelToEntity(this AddressBookAddress addrBookAddress)
        {
            if (addrBookAddress == null) { return null; }
            var entity = new AddressBookAddressEntity
            {
                ButtonName = addrBookAddress.ButtonName,
                DstNumber = addrBookAddress.DstNumber,
                BookId = addrBookAddress.BookId,
                AddressId = addrBookAddress.AddressId
            };
            return entity;
        }
    }
}
