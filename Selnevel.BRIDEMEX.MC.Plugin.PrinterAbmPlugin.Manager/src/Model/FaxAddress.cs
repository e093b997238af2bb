namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.commons;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
    using Newtonsoft.Json;

    /// <summary>
    /// Class of Fax address
    /// </summary>
    public class FaxAddress : AddressBase
    {
        /// <summary>
        /// Initializes a new instance of the FaxAddress class.
        /// </summary>
        public FaxAddress()
        {
            // These defaults apply only to new addresses. The entity constructors leave
            // AddressType and Protocol to the base constructor.
            this.AddressType = AddrType.Fax;
            this.Protocol = "t30";
        }

        /// <summary>
        /// Check password required
        /// </summary>
        /// <returns>Is password empty</returns>
        public bool ShouldSerializePassword()
        {
            // Json.NET calls ShouldSerializePassword to decide whether to write Password. It
            // returns true only when Password is null or empty, so a non-empty password is left
            // out of the JSON.
            return string.IsNullOrEmpty(this.Password);
        }

        /// <summary>
        /// Initializes a new instance of the FaxAddress class.
        /// </summary>
        /// <param name="i_entity">Fax address instance</param>
        public FaxAddress(AddressEntity i_entity)
            : base(i_entity)
        {
            // The stored password is copied unchanged, in whatever form the entity holds it.
            this.Password = i_entity.Password;
            this.DialData = i_entity.DialData;
            this.SubAddress = i_entity.SubAddress;
            this.FaxProtocol = i_entity.FaxProtocol;
            this.ComMode = i_entity.ComMode;
            this.EnableECM = i_entity.EnableECM;
            this.TxStartSpeed = i_entity.TxStartSpeed;
            this.LineSelect = i_entity.LineSelect;
            this.Uri = i_entity.Uri;
            this.UriComMode = i_entity.UriComMode;
            this.UriFlag = i_entity.UriFlag;
        }

        /// <summary>
        /// Initializes a new instance of the FaxAddress class.
        /// </summary>
        /// <param name="i_entity">Fax address instance</param>
        /// <param name="password">Password</param>
        public FaxAddress(AddressEntity i_entity, string password)
            : base(i_entity)
        {
            // An empty password argument always yields an empty Password, whatever the entity
            // stores.
            if (string.IsNullOrEmpty(password))
            {
                this.Password = string.Empty;
            }
            else
            {
                // The argument is passed as the key source and the stored entity password as the
                // data. The order matches EncryptPwd(strKey, source).
                this.Password = this.EncryptPwd(password, i_entity.Password);
            }

            this.DialData = i_entity.DialData;
            this.SubAddress = i_entity.SubAddress;
            this.FaxProtocol = i_entity.FaxProtocol;
            this.ComMode = i_entity.ComMode;
            this.EnableECM = i_entity.EnableECM;
            this.TxStartSpeed = i_entity.TxStartSpeed;
            this.LineSelect = i_entity.LineSelect;
            this.Uri = i_entity.Uri;
            this.UriComMode = i_entity.UriComMode;
            this.UriFlag = i_entity.UriFlag;
        }

        /// <summary>
        /// Gets or sets address password
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets Fax dial data
        /// </summary>
        [JsonProperty(PropertyName = "dialData")]
        public string DialData { get; set; }

        /// <summary>
        /// Gets or sets sub address
        /// </summary>
        [JsonProperty(PropertyName = "sub")]
        public string SubAddress { get; set; }

        /// <summary>
        /// Gets or sets Fax protocol
        /// </summary>
        [JsonProperty(PropertyName = "faxProtocol")]
        public string FaxProtocol { get; set; }

        /// <summary>
        /// Gets or sets communication mode
        /// </summary>
        [JsonProperty(PropertyName = "comMode")]
        public string ComMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ECM is enable
        /// </summary>
        [JsonProperty(PropertyName = "enableEcm")]
        public bool EnableECM { get; set; }

        /// <summary>
        /// Gets or sets Tx Start Speed
        /// </summary>
        [JsonProperty(PropertyName = "txStartSpeed")]
        public string TxStartSpeed { get; set; }

        /// <summary>
        /// Gets or sets line select
        /// </summary>
        [JsonProperty(PropertyName = "lineSelect")]
        public string LineSelect { get; set; }

        /// <summary>
        /// Gets or sets uri
        /// </summary>
        [JsonProperty(PropertyName = "uri")]
        public string Uri { get; set; }

        /// <summary>
        /// Gets or sets communication for URI
        /// </summary>
        [JsonProperty(PropertyName = "uriComMode")]
        public string UriComMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether URI flag
        /// </summary>
        [JsonProperty(PropertyName = "uriFlag")]
        public bool UriFlag { get; set; }

        /// <summary>
        /// Get encrypted password
        /// </summary>
        /// <param name="strKey">Key value</param>
        /// <param name="source">Password</param>
        /// <returns>The encrypted password</returns>
        private string EncryptPwd(string strKey, string source)
        {
            // An empty source gives an empty result without touching the crypto.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            // Any exception from key derivation or encryption is swallowed and returns an empty
            // string. A failure therefore looks the same as having no password.
            try
            {
                return AddressCrypt.EncryptLevel2(AddressCrypt.GetKeyLevel2(strKey), source);
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// AddressBook FaxAddress Extension
    /// </summary>
    internal static class FaxAddressExtension
    {
        /// <summary>
        /// Fax address to DB entity
        /// </summary>
        /// <param name="i_Addr">Fax address</param>
        /// <param name="i_db">DB Accessor object</param>
        /// <returns>The DB entity object</returns>
        public static AddressEntity FaxAddressToEntity(this FaxAddress i_Addr, PrinterAbmDbAccessor i_db)
        {
            // The base mapping must run first because it creates the entity. The fax-specific
            // fields are then laid on top of it.
            var entity = AddressBaseExtension.ModelToEntity(i_Addr, i_db);
            // The password goes through the entity's GetSecurityPassword, not straight into the
            // record.
            entity.Password = entity.GetSecurityPassword(i_Addr.Password);
            entity.DialData = i_Addr.DialData;
            entity.SubAddress = i_Addr.SubAddress;
            entity.FaxProtocol = i_Addr.FaxProtocol;
            entity.ComMode = i_Addr.ComMode;
            entity.EnableECM = i_Addr.EnableECM;
            entity.TxStartSpeed = i_Addr.TxStartSpeed;
            entity.LineSelect = i_Addr.LineSelect;
            entity.Uri = i_Addr.Uri;
            entity.UriComMode = i_Addr.UriComMode;
            entity.UriFlag = i_Addr.UriFlag;
            return entity;
        }
    }
}
