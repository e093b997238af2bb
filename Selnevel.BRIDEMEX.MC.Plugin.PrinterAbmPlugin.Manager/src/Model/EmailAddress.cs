namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
    using Newtonsoft.Json;

    /// <summary>
    /// Class of email address
    /// </summary>
    public class EmailAddress : AddressBase
    {
        /// <summary>
        /// Initializes a new instance of the EmailAddress class.
        /// </summary>
        public EmailAddress()
        {
            // The SMTP protocol is set only for new addresses. Loaded addresses take Protocol from
            // the base constructor.
            this.AddressType = AddrType.Email;
            this.Protocol = "smtp";
        }

        /// <summary>
        /// Initializes a new instance of the EmailAddress class.
        /// </summary>
        /// <param name="i_entity">Email address instance</param>
        public EmailAddress(AddressEntity i_entity)
            : base(i_entity)
        {
            // Only the two email-specific fields are copied here. Everything else comes from the
            // base.
            this.EnablePartial = i_entity.EnablePartial;
            this.MailAddress = i_entity.MailAddress;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use partial add function
        /// </summary>
        [JsonProperty(PropertyName = "enablePartial")]
        public bool EnablePartial { get; set; }

        /// <summary>
        /// Gets or sets EMail Address
        /// </summary>
        [JsonProperty(PropertyName = "mailAddr")]
        public string MailAddress { get; set; }
    }

    /// <summary>
    /// EMail Address Extension
    /// </summary>
    internal static class EmailAddressExtension
    {
        /// <summary>
        /// Email address to DB entity
        /// </summary>
        /// <param name="i_Addr">EMail address</param>
        /// <param name="i_db">DB Accessor object</param>
        /// <returns>DB entity object</returns>
        public static AddressEntity EmailAddressToEntity(this EmailAddress i_Addr, PrinterAbmDbAccessor i_db)
        {
            // The base mapping creates the entity. This method only adds EnablePartial and
            // MailAddress.
            var entity = AddressBaseExtension.ModelToEntity(i_Addr, i_db);
            entity.EnablePartial = i_Addr.EnablePartial;
            entity.MailAddress = i_Addr.MailAddress;
            return entity;
        }
    }
}
