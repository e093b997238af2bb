/*
 * Models a destination address that is serialized as JSON and mapped to and from AddressEntity
 * rows. Equality and hashing depend only on AddressId. Reading JSON goes through
 * AddressBaseJsonConverter, which reads "addrType" to choose the Email, Fax, File, IFax or base
 * instance and then fills in its fields. Because CanWrite is false, writing uses Newtonsoft's
 * default serialization. The extension methods switch on AddressType the same way: entity-to-model
 * builds the matching subclass, and model-to-entity hands off to the subclass mapper, with base
 * mapping for any other type.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    [JsonConverter(typeof(AddressBaseJsonConverter))]
    public class AddressBase : IEquatable<AddressBase>
    {
        /// <summary>
        /// Hashes only AddressId, matching Equals. Changing AddressId while the object is inside a
        /// hash-based collection makes it impossible to find there.
        /// </summary>
        public override int GetHashCode()
        {
            return AddressId.GetHashCode();
        }

        /// <summary>
        /// Two addresses with the same AddressId are equal even if their names or codes differ. A
        /// null argument returns false.
        /// </summary>
        bool IEquatable<AddressBase>.Equals(AddressBase other)
        {
            if (other == null) { return false; }
            return AddressId == other.AddressId;
        }

        /// <summary>
        /// Stays true only while the id comes from the parameterless constructor. Any use of the
        /// AddressId setter, including the entity constructor and JSON "addrId", sets it to false.
        /// </summary>
        private bool isNewGuid = true;
        private Guid addressId;

        public AddressBase()
        {
            addressId = Guid.NewGuid();
        }

        public AddressBase(AddressEntity i_entity)
        {
            AddressId = i_entity.AddressId;
            // The match is case-insensitive. A null or unrecognized type string throws.
            AddressType = (AddrType)Enum.Parse(typeof(AddrType), i_entity.AddressType, true);
            Name = i_entity.Name;
            Furigana = i_entity.Furigana;
            AccessCode = i_entity.AccessCode;
            Protocol = i_entity.Protocol;
        }

        #region Public Properties

        [JsonProperty(PropertyName = "addrId")]
        public Guid AddressId
        {
            get { return addressId; }
            set
            {
                isNewGuid = false;
                addressId = value;
            }
        }

        [JsonProperty(PropertyName = "addrType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AddrType AddressType { get; set; }

        [JsonProperty(PropertyName = "name")]
        public String Name { get; set; }

        [JsonProperty(PropertyName = "furigana")]
        public String Furigana { get; set; }

        [JsonProperty(PropertyName = "accessCode")]
        public String AccessCode { get; set; }

        [JsonProperty(PropertyName = "protocol")]
        public String Protocol { get; set; }

        public bool IsNewGuid
        {
            get { return isNewGuid; }
        }

        /// <summary>
        /// A read-only alias of AddressId, so serialized output carries the id under both "addrId"
        /// and "uniqueId".
        /// </summary>
        [JsonProperty(PropertyName = "uniqueId")]
        public Guid UniqueId
        {
            get
            {
                return AddressId;
            }
        }

        #endregion

        /// <summary>
        /// A non-AddressBase argument becomes null through the cast, so the result is false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((IEquatable<AddressBase>)this).Equals(obj as AddressBase);
        }
    }

    public static class AddressBaseExtension
    {
        /// <summary>
        /// The placeholder value compared against incoming password text.
        /// </summary>
        private const string SecureInput = "龘龘龘龘龘龘龘";

        // Handle the case that the user only changes the address but does not change the secure password
        public static String GetSecurityPassword(this AddressEntity entity, string newPassword)
        {
            // Null or empty input clears the password to an empty string.
            if (string.IsNullOrEmpty(newPassword)) { return string.Empty; }
            // An exact placeholder match keeps the password already stored on the entity.
            if (newPassword == SecureInput) { return entity.Password; }

            // Any other input containing the placeholder's first character yields null. All other
            // input is returned unchanged, for example "abc" returns "abc".
            return newPassword.IndexOf(SecureInput[0]) >= 0 ? null : newPassword;
        }

        /// <summary>
        /// Loads the existing row by id so that columns not mapped here keep their stored values.
        /// If no row exists, a new entity is created with the same id. Update is always stamped
        /// with local time.
        /// </summary>
        public static AddressEntity ModelToEntity(this AddressBase i_Addr, PrinterAbmDbAccessor i_db)
        {
            if (i_Addr == null)
            {
                return null;
            }

            var entity = i_db.GetAddress(i_Addr.AddressId);
            if (entity == null)
            {
                entity = new AddressEntity { AddressId = i_Addr.AddressId };
            }

            entity.AddressType = i_Addr.AddressType.ToString();
            entity.Name = i_Addr.Name;
            entity.Furigana = i_Addr.Furigana;
            entity.AccessCode = i_Addr.AccessCode;
            entity.Protocol = i_Addr.Protocol;
            entity.Update = DateTime.Now;
            return entity;
        }

        public static AddressBase MapToAddressBase(this AddressEntity entity)
        {
            var addrType = (AddrType)Enum.Parse(typeof(AddrType), entity.AddressType, true);
            switch (addrType)
            {
                case AddrType.Email:
                    return new EmailAddress(entity);
                case AddrType.Fax:
                    return new FaxAddress(entity);
                case AddrType.File:
                    return new FileAddress(entity);
                case AddrType.IFax:
                    return new IFaxAddress(entity);
                default:
                    return new AddressBase(entity);
            }
        }

        /// <summary>
        /// Depends on AddressType matching the runtime subclass, which MapToAddressBase and the
        /// JSON converter both ensure.
        /// </summary>
        public static AddressEntity MapToAddressEntity(this AddressBase i_Addr, PrinterAbmDbAccessor i_db)
        {
            switch (i_Addr.AddressType)
            {
                case AddrType.Email: return EmailAddressExtension.EmailAddressToEntity(i_Addr as EmailAddress, i_db);
                case AddrType.Fax: return FaxAddressExtension.FaxAddressToEntity(i_Addr as FaxAddress, i_db);
                case AddrType.File: return FileAddressExtension.FileAddressToEntity(i_Addr as FileAddress, i_db);
                case AddrType.IFax: return IFaxAddressExtension.IFaxAddressToEntity(i_Addr as IFaxAddress, i_db);
                default:
                    return i_Addr.ModelToEntity(i_db);
            }
        }
    }

    public class AddressBaseJsonConverter : JsonConverter
    {
        protected AddressBase Create(Type objectType, Newtonsoft.Json.Linq.JObject jObject)
        {
            // A missing "addrType" gives null to Enum.Parse, which throws, so the JSON must carry
            // a known type name.
            var addrType = (AddrType)Enum.Parse(typeof(AddrType), jObject.Value<string>("addrType"), true);
            switch (addrType)
            {
                case AddrType.Email:
                    return new EmailAddress();
                case AddrType.Fax:
                    return new FaxAddress();
                case AddrType.File:
                    return new FileAddress();
                case AddrType.IFax:
                    return new IFaxAddress();
                default:
                    return new AddressBase();
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(AddressBase).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null token produces a null address.
            if (reader.TokenType == JsonToken.Null) { return null; }
            var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);
            var target = Create(objectType, jObject);
            // Populate fills the properties of the chosen instance, so fields specific to the
            // subclass are read as well.
            serializer.Populate(jObject.CreateReader(), target);
            return target;
        }

        /// <summary>
        /// Returning false makes Newtonsoft serialize with its default contract, so WriteJson is
        /// never reached.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
