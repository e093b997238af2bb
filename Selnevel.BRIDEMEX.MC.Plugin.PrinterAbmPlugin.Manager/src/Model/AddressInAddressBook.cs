/*
 * Pairs a fully mapped address with its button name and destination number in a book. The
 * constructor turns the entity's Address into the matching AddressBase subclass.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public class AddressInAddressBook
    {
        public AddressInAddressBook() { }

        public AddressInAddressBook(AddressBookAddressEntity i_entity)
        {
            // The related Address must be loaded, since MapToAddressBase reads its AddressType.
            Address = i_entity.Address.MapToAddressBase();
            ButtonName = i_entity.ButtonName;
            DstNumber = i_entity.DstNumber;
        }

        #region Public Properties

        [JsonProperty("address")]
        public AddressBase Address { get; set; }

        [JsonProperty("btnName")]
        public String ButtonName { get; set; }

        [JsonProperty("dstNumber")]
        public Int32 DstNumber { get; set; }

        /// <summary>
        /// Reads through Address, so a null Address throws when this property is read or
        /// serialized.
        /// </summary>
        [JsonProperty(PropertyName = "uniqueId")]
        public Guid UniqueId
        {
            get
            {
                return Address.AddressId;
            }
        }

        #endregion
    }
}
