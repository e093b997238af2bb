namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.commons;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
    using Newtonsoft.Json;

    /// <summary>
    /// File Address Class
    /// </summary>
    public class FileAddress : AddressBase
    {
        /// <summary>
        /// The FTP protocol
        /// </summary>
        public const string FTP = "ftp";

        /// <summary>
        /// The SMB protocol
        /// </summary>
        public const string SMB = "smb";

        /// <summary>
        /// The IPX protocol
        /// </summary>
        public const string IPX = "ipx";

        /// <summary>
        /// The WebDav protocol
        /// </summary>
        public const string WebDav = "addonprotocol0225";

        /// <summary>
        /// Initializes a new instance of the FileAddress class.
        /// </summary>
        public FileAddress()
        {
            // No default Protocol is set. The caller must choose one, for example FTP, SMB, IPX or
            // WebDav, from the constants above.
            this.AddressType = AddrType.File;
        }

        /// <summary>
        /// Check password required
        /// </summary>
        /// <returns>Whether the password is empty</returns>
        public bool ShouldSerializePassword()
        {
            // Json.NET writes Password only when this returns true, which happens when Password is
            // null or empty. A non-empty password is left out of the JSON.
            return string.IsNullOrEmpty(this.Password);
        }

        /// <summary>
        /// Initializes a new instance of the FileAddress class.
        /// </summary>
        /// <param name="i_entity">FileAddress instance</param>
        public FileAddress(AddressEntity i_entity)
            : base(i_entity)
        {
            // The stored password is copied as is, without decryption.
            this.Password = i_entity.Password;
            this.HostName = i_entity.HostName;
            this.UserName = i_entity.UserName;
            this.Path = i_entity.Path;
            this.RememberMe = i_entity.RememberMe;
        }

        /// <summary>
        /// Initializes a new instance of the FileAddress class.
        /// </summary>
        /// <param name="i_entity">File Address instance</param>
        /// <param name="password">Password</param>
        public FileAddress(AddressEntity i_entity, string password)
            : base(i_entity)
        {
            // An empty argument forces Password to empty, whatever is stored.
            if (string.IsNullOrEmpty(password))
            {
                this.Password = string.Empty;
            }
            else
            {
                this.Password = this.EncryptPwd(password, i_entity.Password);
            }

            this.HostName = i_entity.HostName;
            this.UserName = i_entity.UserName;
            this.Path = i_entity.Path;
            this.RememberMe = i_entity.RememberMe;
        }

        /// <summary>
        /// Gets or sets Password property
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets Hostname property
        /// </summary>
        [JsonProperty(PropertyName = "hostname")]
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets UserName property
        /// </summary>
        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets Path property
        /// </summary>
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether RememberMe property
        /// </summary>
        [JsonProperty(PropertyName = "rememberMe")]
        public bool RememberMe { get; set; }

        /// <summary>
        /// Get encrypted password
        /// </summary>
        /// <param name="strKey">Key value</param>
        /// <param name="source">Password in plain text</param>
        /// <returns>Password encrypted</returns>
        private string EncryptPwd(string strKey, string source)
        {
            // An empty stored password gives an empty result.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            // Exceptions are swallowed and turned into an empty string, so a crypto failure cannot
            // be told apart from a missing password.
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
    /// Class of FileAddress extension
    /// </summary>
    internal static class FileAddressExtension
    {
        /// <summary>
        /// Convert to DB entity
        /// </summary>
        /// <param name="i_Addr">File address object</param>
        /// <param name="i_db">PrinterAbmDbAccessor instance</param>
        /// <returns>DB entity object</returns>
        public static AddressEntity FileAddressToEntity(this FileAddress i_Addr, PrinterAbmDbAccessor i_db)
        {
            // This must come first because it creates the entity.
            var entity = AddressBaseExtension.ModelToEntity(i_Addr, i_db);
            // The stored password always goes through GetSecurityPassword.
            entity.Password = entity.GetSecurityPassword(i_Addr.Password);
            entity.HostName = i_Addr.HostName;
            entity.UserName = i_Addr.UserName;
            entity.Path = i_Addr.Path;
            entity.RememberMe = i_Addr.RememberMe;
            return entity;
        }
    }
}
