namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Addressbook Set Class
    /// </summary>
    public class AddressBookSet
    {
        /// <summary>
        /// Initializes a new instance of the AddressBookSet class.
        /// </summary>
        public AddressBookSet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AddressBookSet class.
        /// </summary>
        /// <param name="entity">Addressbook instance</param>
        public AddressBookSet(AddressBookSetEntity entity)
        {
            // The entity must not be null. Child collections that are null on the entity become
            // empty lists, so callers can enumerate them without null checks.
            this.AddressBookSetId = entity.AddressBookSetId;
            this.Name = entity.Name;
            this.LastModified = entity.LastModified;
            // Each child record goes through its own model constructor, so the rules of those
            // constructors apply here too.
            this.AddressBookSetBooks = entity.AddressBookSetBooks == null
                                            ? new List<AddressBookSetBook>()
                                            : (from addr in entity.AddressBookSetBooks select new AddressBookSetBook(addr)).ToList();
            this.DeviceAddressBookSets = entity.DeviceAddressBookSets == null
                                            ? new List<DeviceAddressBookSet>()
                                            : (from bookset in entity.DeviceAddressBookSets select new DeviceAddressBookSet(bookset)).ToList();
            this.DeviceGroupAddressBookSets = entity.DeviceGroupAddressBookSets == null
                                            ? new List<DeviceGroupAddressBookSet>()
                                            : (from devGroupBookset in entity.DeviceGroupAddressBookSets select new DeviceGroupAddressBookSet(devGroupBookset)).ToList();
        }

        /// <summary>
        /// Gets or sets Addressbook Set Id
        /// </summary>
        [JsonProperty("addressBookSetId")]
        public Guid AddressBookSetId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets Addressbook name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets DateTime of last modified
        /// </summary>
        [JsonProperty("lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Gets or sets instance of addressbookset books
        /// </summary>
        [JsonProperty("addressBookSetBooks")]
        public ICollection<AddressBookSetBook> AddressBookSetBooks { get; set; } = new List<AddressBookSetBook>();

        /// <summary>
        /// Gets or sets addressbook set
        /// </summary>
        [JsonProperty("deviceAddressBookSets")]
        public ICollection<DeviceAddressBookSet> DeviceAddressBookSets { get; set; } = new List<DeviceAddressBookSet>();

        /// <summary>
        /// Gets or sets addressbookset for devices group
        /// </summary>
        [JsonProperty("deviceGroupAddressBookSets")]
        public ICollection<DeviceGroupAddressBookSet> DeviceGroupAddressBookSets { get; set; } = new List<DeviceGroupAddressBookSet>();
    }

    /// <summary>
    /// Addressbook Set Extention
    /// </summary>
    internal static class AddressBookSetExtension
    {
        /// <summary>
        /// Addressbook set to DB entity
        /// </summary>
        /// <param name="model">Addressbook set instance</param>
        /// <returns>DB addressbookset entity</returns>
        public static AddressBookSetEntity ModelToEntity(this AddressBookSet model)
        {
            // A null model gives a null entity rather than an exception.
            if (model == null)
            {
                return null;
            }

            // Each child gets this set's AddressBookSetId, whatever the child model held. None of
            // the three child collections may be null, because the LINQ query throws
            // ArgumentNullException on a null source. A null child element still fails, because
            // calling its extension method returns null, and that null goes into the array.
            return new AddressBookSetEntity
            {
                AddressBookSetId = model.AddressBookSetId,
                Name = model.Name,
                LastModified = model.LastModified,
                AddressBookSetBooks = (from x in model.AddressBookSetBooks select x.ModelToEntity(model.AddressBookSetId)).ToArray(),
                DeviceAddressBookSets = (from x in model.DeviceAddressBookSets select x.ModelToEntity(model.AddressBookSetId)).ToArray(),
                DeviceGroupAddressBookSets = (from x in model.DeviceGroupAddressBookSets select x.ModelToEntity(model.AddressBookSetId)).ToArray()
            };
        }
    }

    /// <summary>
    /// Node object with set id
    /// </summary>
    public class NodeIdWithSet
    {
        /// <summary>
        /// Gets or sets node id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets addressbook Set id
        /// </summary>
        public Guid SetId { get; set; }

        /// <summary>
        /// Gets or sets addressbook set name
        /// </summary>
        public string SetName { get; set; }
    }

    /// <summary>
    /// Addressbook Set Dto
    /// </summary>
    public class AddressBookSetDto
    {
        /// <summary>
        /// Initializes a new instance of the AddressBookSetDto class.
        /// </summary>
        public AddressBookSetDto()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AddressBookSetDto class.
        /// </summary>
        /// <param name="abs">Addressbook set instance</param>
        public AddressBookSetDto(AddressBookSet abs)
        {
            // The DTO flattens device links to bare ids. The Delivered timestamps of
            // DeviceAddressBookSets are dropped here. AddressBookSetBooks is shared by reference,
            // not copied, so changes through either object show in both.
            this.AddressBookSetId = abs.AddressBookSetId;
            this.Name = abs.Name;
            this.LastModified = abs.LastModified;
            this.AddressBookSetBooks = abs.AddressBookSetBooks;
            // The DeviceAddressBookSets and DeviceGroupAddressBookSets collections of abs must be
            // non-null, or the query throws.
            this.DeviceIds = (from d in abs.DeviceAddressBookSets select d.DeviceId).ToArray();
            this.DeviceGroupIds = (from d in abs.DeviceGroupAddressBookSets select d.DeviceGroupId).ToArray();
        }

        /// <summary>
        /// Gets or sets Addressbook Set Id
        /// </summary>
        [JsonProperty("addressBookSetId")]
        public Guid AddressBookSetId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets Addressbook name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets DateTime of last modified
        /// </summary>
        [JsonProperty("lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Gets or sets instance of addressbookset books
        /// </summary>
        [JsonProperty("addressBookSetBooks")]
        public ICollection<AddressBookSetBook> AddressBookSetBooks { get; set; } = new List<AddressBookSetBook>();

        /// <summary>
        /// Gets or sets addressbook set
        /// </summary>
        [JsonProperty("deviceIds")]
        public ICollection<Guid> DeviceIds { get; set; } = new List<Guid>();

        /// <summary>
        /// Gets or sets addressbookset for devices group
        /// </summary>
        [JsonProperty("deviceGroupIds")]
        public ICollection<Guid> DeviceGroupIds { get; set; } = new List<Guid>();

        /// <summary>
        /// AddressBook set instance to dto
        /// </summary>
        /// <returns>AddressBookSet instance</returns>
        public AddressBookSet ToAddressBookSet()
        {
            // Device links are rebuilt from ids alone, so Delivered comes back as
            // DateTime.MinValue. A DTO-to-set-to-DTO round trip loses delivery times. The books
            // collection is again passed by reference.
            return new AddressBookSet
            {
                AddressBookSetId = this.AddressBookSetId,
                Name = this.Name,
                LastModified = this.LastModified,
                AddressBookSetBooks = this.AddressBookSetBooks,
                DeviceAddressBookSets = (from d in this.DeviceIds select new DeviceAddressBookSet { DeviceId = d }).ToArray(),
                DeviceGroupAddressBookSets = (from g in this.DeviceGroupIds select new DeviceGroupAddressBookSet { DeviceGroupId = g }).ToArray()
            };
        }
    }

    /// <summary>
    /// Addressbook set book
    /// </summary>
    public class AddressBookSetBook
    {
        /// <summary>
        /// Initializes a new instance of the AddressBookSetBook class.
        /// </summary>
        public AddressBookSetBook()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AddressBookSetBook class.
        /// </summary>
        /// <param name="i_entity">Addressbook set book instance</param>
        public AddressBookSetBook(AddressBookSetBookEntity i_entity)
        {
            // The stored int is cast with no range check. Values 0 to 10 map to AddressBook01
            // through OneTouch. Any other number gives an enum value with no name.
            this.AddressBookId = i_entity.BookId;
            this.Type = (AddressBookSetBook.SetType)i_entity.Type;
        }

        /// <summary>
        /// Gets or sets Addressbook Id
        /// </summary>
        [JsonProperty("addressBookId")]
        public Guid AddressBookId { get; set; }

        /// <summary>
        /// Gets or sets AddressBook Type
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SetType Type { get; set; }

        /// <summary>
        /// Addressbook Set Type enum
        /// </summary>
        public enum SetType
        {
            /// <summary>
            /// Addressbook 1
            /// </summary>
            AddressBook01,

            /// <summary>
            /// Addressbook 2
            /// </summary>
            AddressBook02,

            /// <summary>
            /// Addressbook 3
            /// </summary>
            AddressBook03,

            /// <summary>
            /// Addressbook 4
            /// </summary>
            AddressBook04,

            /// <summary>
            /// Addressbook 5
            /// </summary>
            AddressBook05,

            /// <summary>
            /// Addressbook 6
            /// </summary>
            AddressBook06,

            /// <summary>
            /// Addressbook 7
            /// </summary>
            AddressBook07,

            /// <summary>
            /// Addressbook 8
            /// </summary>
            AddressBook08,

            /// <summary>
            /// Addressbook 9
            /// </summary>
            AddressBook09,

            /// <summary>
            /// Addressbook 10
            /// </summary>
            AddressBook10,

            /// <summary>
            /// Addressbook one-touch
            /// </summary>
            OneTouch,

            /// <summary>
            /// The books of a whole set (the exporter's file-name suffix)
            /// </summary>
            Set
        }
    }

    /// <summary>
    /// Addressbook Set Book Extension
    /// </summary>
    internal static class AddressBookSetBookExtension
    {
        /// <summary>
        /// Addressbook set book to DB entity
        /// </summary>
        /// <param name="model">AddressBook Set book instance</param>
        /// <param name="addressBookSetId">Addressbook set Id</param>
        /// <returns>Addressbookset book DB entity</returns>
        public static AddressBookSetBookEntity ModelToEntity(this AddressBookSetBook model, Guid addressBookSetId)
        {
            if (model == null)
            {
                return null;
            }

            // The enum is stored as its ordinal. For example, OneTouch is stored as 10. Reordering
            // or inserting SetType members would change the meaning of rows already stored.
            return new AddressBookSetBookEntity
            {
                Type = (int)model.Type,
                BookId = model.AddressBookId,
                AddressBookSetId = addressBookSetId
            };
        }
    }

    /// <summary>
    /// DeviceAddressBookSet Object
    /// </summary>
    public class DeviceAddressBookSet
    {
        /// <summary>
        /// Initializes a new instance of the DeviceAddressBookSet class.
        /// </summary>
        public DeviceAddressBookSet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DeviceAddressBookSet class.
        /// </summary>
        /// <param name="entity">DeviceAddressBookSet instance</param>
        public DeviceAddressBookSet(DeviceAddressBookSetEntity entity)
        {
            // Delivered is carried over, unlike in the DTO path, which keeps only the id.
            this.DeviceId = entity.DeviceId;
            this.Delivered = entity.Delivered;
        }

        /// <summary>
        /// Gets or sets DeviceId
        /// </summary>
        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Gets or sets date of last delivered
        /// </summary>
        [JsonProperty("delivered")]
        public DateTime Delivered { get; set; }
    }

    /// <summary>
    /// DeviceAddressBookSet Extension
    /// </summary>
    internal static class DeviceAddressBookSetExtension
    {
        /// <summary>
        /// Device addressbook set to DB entity
        /// </summary>
        /// <param name="model">Device addressbook set instance</param>
        /// <param name="addressBookSetId">Address book set id</param>
        /// <returns>Device addressbook DB entity</returns>
        public static DeviceAddressBookSetEntity ModelToEntity(this DeviceAddressBookSet model, Guid addressBookSetId)
        {
            if (model == null)
            {
                return null;
            }

            // The set id comes from the caller, not from the model, which holds no set id.
            return new DeviceAddressBookSetEntity
            {
                DeviceId = model.DeviceId,
                AddressBookSetId = addressBookSetId,
                Delivered = model.Delivered,
            };
        }
    }

    /// <summary>
    /// DeviceGroupAddressBookSet object
    /// </summary>
    public class DeviceGroupAddressBookSet
    {
        /// <summary>
        /// Initializes a new instance of the DeviceGroupAddressBookSet class.
        /// </summary>
        public DeviceGroupAddressBookSet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DeviceGroupAddressBookSet class.
        /// </summary>
        /// <param name="entity">Device group books set entity</param>
        public DeviceGroupAddressBookSet(DeviceGroupAddressBookSetEntity entity)
        {
            // Only the group id exists on the model. The set id is supplied again when the entity
            // is built.
            this.DeviceGroupId = entity.DeviceGroupId;
        }

        /// <summary>
        /// Gets or sets DeviceGroupId
        /// </summary>
        [JsonProperty("deviceGroupId")]
        public Guid DeviceGroupId { get; set; }
    }

    /// <summary>
    /// DeviceGroup AddressBook Set Extension
    /// </summary>
    internal static class DeviceGroupAddressBookSetExtension
    {
        /// <summary>
        /// Device group bookset instance to DB entity
        /// </summary>
        /// <param name="model">Device group addressbook set instance</param>
        /// <param name="addressBookSetId">Address book set id</param>
        /// <returns>Device Group addressbook set DB entity</returns>
        public static DeviceGroupAddressBookSetEntity ModelToEntity(this DeviceGroupAddressBookSet model, Guid addressBookSetId)
        {
            if (model == null)
            {
                return null;
            }

            // The link is keyed by group id and the set id from the caller.
            return new DeviceGroupAddressBookSetEntity
            {
                DeviceGroupId = model.DeviceGroupId,
                AddressBookSetId = addressBookSetId,
            };
        }
    }
}
