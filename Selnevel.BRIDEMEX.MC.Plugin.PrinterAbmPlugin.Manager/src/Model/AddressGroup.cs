/*
 * Converts an address group between its JSON form and its database entity. The entity constructor
 * copies the fields and collects member ids from the entity's loaded Addresses. ModelToEntity goes
 * the other way, building a new entity with one link row per member id. Members are held only as
 * Guids, never as address objects.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public class AddressGroup
    {
        /// <summary>
        /// A new group gets a random id and an empty, non-null member list, so AddressCounts starts
        /// at 0.
        /// </summary>
        public AddressGroup()
        {
            GroupId = Guid.NewGuid();
            AddressIds = new List<Guid>();
        }

        public AddressGroup(AddressGroupEntity i_entity)
        {
            GroupId = i_entity.GroupId;
            BookId = i_entity.BookId;
            Name = i_entity.Name;
            Furigana = i_entity.Furigana;
            ButtonName = i_entity.ButtonName;
            AccessCode = i_entity.AccessCode;
            DstNumber = i_entity.DstNumber;
            // Stays null when the entity's Addresses are not loaded, and AddressCounts then
            // reports 0.
            AddressIds = i_entity.Addresses?.Select(x => x.AddressId).ToList();
        }

        #region Public Properties

        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("furigana")]
        public String Furigana { get; set; }

        [JsonProperty("btnName")]
        public String ButtonName { get; set; }

        [JsonProperty("accessCode")]
        public String AccessCode { get; set; }

        [JsonProperty("dstNumber")]
        public Int32 DstNumber { get; set; }

        [JsonProperty("bookId")]
        public Guid BookId { get; set; }

        /// <summary>
        /// Ids are kept as given, and duplicates are not removed, so ids A, A and B make
        /// AddressCounts 3 and produce three link rows.
        /// </summary>
        [JsonProperty("addressIds")]
        public ICollection<Guid> AddressIds { get; set; }

        [JsonProperty("addressCounts")]
        public int AddressCounts
        {
            get
            {
                // A null list counts as 0, the same as an empty one.
                return AddressIds == null ? 0 : AddressIds.Count;
            }
        }

        #endregion
    }

    internal static class AddressGroupExtension
    {
        /// <summary>
        /// Builds a fresh entity instead of loading a stored one. A null Name becomes an empty
        /// string. Each member id is paired with this group's id, so ids A and B under group G give
        /// links (A,G) and (B,G). A null AddressIds leaves Addresses null.
        /// </summary>
        public static AddressGroupEntity ModelToEntity(this AddressGroup addrGroup)
        {
            if (addrGroup == null) { return null; }

            //create the AddressGroupEntity and its child objects
            var addrGroupEntity = new AddressGroupEntity()
            {
                GroupId = addrGroup.GroupId,
                Name = (addrGroup.Name != null ? addrGroup.Name : string.Empty),
                Furigana = addrGroup.Furigana,
                ButtonName = addrGroup.ButtonName,
                AccessCode = addrGroup.AccessCode,
                BookId = addrGroup.BookId,
                DstNumber = addrGroup.DstNumber,
                Addresses = addrGroup.AddressIds?.Select(addrId => new AddressGroupAddressEntity() { AddressId = addrId, GroupId = addrGroup.GroupId }).ToList()
            };

            return addrGroupEntity;
        }
    }
}
