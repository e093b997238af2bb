/*
 * Models one address book in JSON: its id, its name, its addresses and its groups, whose member
 * lists hold address ids. Addresses form a class tree under AddressBase, with email, file and IFax
 * kinds and a FaxAddress branch split into G3 and IP fax. AbmTag attributes give each class and
 * property a tag for each of three targets, Abk, Nca and Nexus, and some of those tags are empty.
 * AddressBaseConverter reads addrType, and for fax entries also uriFlag, to choose the subclass
 * before the rest of the JSON is copied in.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    /// <summary>
    /// Addresses is typed as the base class. Unless AddressBaseConverter is applied when reading,
    /// each entry becomes a plain AddressBase and the subclass fields in the JSON are dropped.
    /// </summary>
    public class AddressBookIntermediateFileDto
    {
        /// <summary>
        /// 通讯簿Id
        /// </summary>
        [JsonProperty("addressBookId")]
        public Guid AddressBookId { get; set; }

        /// <summary>
        /// 通讯簿名称
        /// </summary>
        [JsonProperty("addressBookName")]
        public string AddressBookName { get; set; }

        [JsonProperty("useDstNumber")]
        public bool UseDstNumber { get; set; }

        /// <summary>
        /// 通讯簿地址列表
        /// </summary>
        [JsonProperty("addresses")]
        public IEnumerable<AddressBase> Addresses { get; set; }

        /// <summary>
        /// 通讯簿分组列表
        /// </summary>
        [JsonProperty("addressGroups")]
        public IEnumerable<AddressGroup> Groups { get; set; }
    }

    /// <summary>
    /// Holds the fields every address kind shares. AddressId, AddressType and DstNumber carry no
    /// AbmTag, while each string field names a tag per target.
    /// </summary>
    public class AddressBase
    {
        [JsonProperty("addrId")]
        public Guid AddressId { get; set; }

        /// <summary>
        /// Written as its member name; AddressBaseConverter parses this same key, ignoring case, to
        /// pick the subclass.
        /// </summary>
        [JsonProperty("addrType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AddrType AddressType { get; set; }

        [AbmTag(Abk = "cn", Nca = "cn", Nexus = "cn")]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Furigana, AccessCode and ButtonName leave the Nca tag empty while Abk and Nexus name
        /// one; Name and Protocol use one tag for all three targets.
        /// </summary>
        [AbmTag(Abk = "cnread", Nca = "", Nexus = "cnread")]
        [JsonProperty("furigana")]
        public string Furigana { get; set; }

        [AbmTag(Abk = "accesscode", Nca = "", Nexus = "accesscode")]
        [JsonProperty("accessCode")]
        public string AccessCode { get; set; }

        [AbmTag(Abk = "protocol", Nca = "protocol", Nexus = "protocol")]
        [JsonProperty("protocol")]
        public string Protocol { get; set; }

        [AbmTag(Abk = "cnshort", Nca = "", Nexus = "cnshort")]
        [JsonProperty("btnName")]
        public string ButtonName { get; set; }

        [JsonProperty("dstNumber")]
        public int DstNumber { get; set; }
    }

    /// <summary>
    /// Under Nca and Nexus this class shares the top:person tag with G3FaxAddress and IPFaxAddress;
    /// only Abk gives each of them its own class tag.
    /// </summary>
    [AbmTag(Abk = "top:email", Nca = "top:person", Nexus = "top:person")]
    public class EmailAddress : AddressBase
    {
        [AbmTag(Abk = "enablepartial", Nca = "", Nexus = "")]
        [JsonProperty("enablePartial")]
        public bool EnablePartial { get; set; }

        [AbmTag(Abk = "mailaddress", Nca = "mailaddress", Nexus = "mailaddress")]
        [JsonProperty("mailAddr")]
        public string MailAddress { get; set; }
    }

    /// <summary>
    /// AddressBaseConverter creates this for a fax entry whose uriFlag is false or missing.
    /// </summary>
    [AbmTag(Abk = "top:g3fax", Nca = "top:person", Nexus = "top:person")]
    public class G3FaxAddress : FaxAddress
    {
        [AbmTag(Abk = "dialdata", Nca = "dialdata", Nexus = "dialdata")]
        [JsonProperty("dialData")]
        public string DialData { get; set; }
    }

    /// <summary>
    /// AddressBaseConverter creates this for a fax entry whose uriFlag is true; Uri names only an
    /// Abk tag.
    /// </summary>
    [AbmTag(Abk = "top:ipfax", Nca = "top:person", Nexus = "top:person")]
    public class IPFaxAddress : FaxAddress
    {
        [AbmTag(Abk = "uri", Nca = "", Nexus = "")]
        [JsonProperty("uri")]
        public string Uri { get; set; }
    }

    /// <summary>
    /// FAX地址
    /// </summary>
    public class FaxAddress : AddressBase
    {
        /// <summary>
        /// FaxAddress has no class-level AbmTag, and AddressBaseConverter never returns it
        /// directly: a fax entry always becomes one of its two subclasses.
        /// </summary>
        [AbmTag(Abk = "pwd", Nca = "", Nexus = "")]
        [JsonProperty("password")]
        public string Password { get; set; }

        [AbmTag(Abk = "sub", Nca = "", Nexus = "")]
        [JsonProperty("sub")]
        public string SubAddress { get; set; }

        /// <summary>
        /// For Nca the tag is protocol, the same tag the inherited Protocol property uses; Abk and
        /// Nexus use faxprotocol instead.
        /// </summary>
        [AbmTag(Abk = "faxprotocol", Nca = "protocol", Nexus = "faxprotocol")]
        [JsonProperty("faxProtocol")]
        public string FaxProtocol { get; set; }

        [AbmTag(Abk = "commode", Nca = "commode", Nexus = "commode")]
        [JsonProperty("comMode")]
        public string ComMode { get; set; }

        [AbmTag(Abk = "ecm", Nca = "ecm", Nexus = "ecm")]
        [JsonProperty("enableEcm")]
        public bool EnableECM { get; set; }

        [AbmTag(Abk = "txstartspeed", Nca = "txstartspeed", Nexus = "txstartspeed")]
        [JsonProperty("txStartSpeed")]
        public string TxStartSpeed { get; set; }

        [AbmTag(Abk = "lineselect", Nca = "", Nexus = "")]
        [JsonProperty("lineSelect")]
        public string LineSelect { get; set; }

        [AbmTag(Abk = "uricommode", Nca = "", Nexus = "")]
        [JsonProperty("uriComMode")]
        public string UriComMode { get; set; }

        /// <summary>
        /// AddressBaseConverter reads this key first to choose between IPFaxAddress and
        /// G3FaxAddress, and Populate then sets the property from the same value.
        /// </summary>
        [AbmTag(Abk = "uriflag", Nca = "uriflag", Nexus = "uriflag")]
        [JsonProperty("uriFlag")]
        public bool UriFlag { get; set; }
    }

    [AbmTag(Abk = "top:remotefilesystem", Nca = "top:remotefilesystem", Nexus = "top:remotefilesystem")]
    public class FileAddress : AddressBase
    {
        [AbmTag(Abk = "pwd", Nca = "pwd", Nexus = "pwd")]
        [JsonProperty("password")]
        public string Password { get; set; }

        [AbmTag(Abk = "url", Nca = "url", Nexus = "url")]
        [JsonProperty("hostname")]
        public string HostName { get; set; }

        [AbmTag(Abk = "username", Nca = "username", Nexus = "username")]
        [JsonProperty("userName")]
        public string UserName { get; set; }

        [AbmTag(Abk = "path", Nca = "path", Nexus = "path")]
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Of the fields in this class, only RememberMe lacks Nca and Nexus tags; the rest use one
        /// tag for all targets.
        /// </summary>
        [AbmTag(Abk = "pwdinputflag", Nca = "", Nexus = "")]
        [JsonProperty("rememberMe")]
        public bool RememberMe { get; set; }
    }

    /// <summary>
    /// Among this class's own fields, only MailAddress names Nca and Nexus tags; every other field
    /// below names an Abk tag alone.
    /// </summary>
    [AbmTag(Abk = "top:ifax", Nca = "top:ifax", Nexus = "top:ifax")]
    public class IFaxAddress : AddressBase
    {

        /// <summary>
        /// The JSON key is enablePertial, unlike the enablePartial key on EmailAddress, so incoming
        /// JSON must use this spelling to fill the property.
        /// </summary>
        [AbmTag(Abk = "enablepartial", Nca = "", Nexus = "")]
        [JsonProperty("enablePertial")]
        public bool EnablePartial { get; set; }

        [AbmTag(Abk = "mailaddress", Nca = "mailaddress", Nexus = "mailaddress")]
        [JsonProperty("mailAddr")]
        public string MailAddress { get; set; }

        [AbmTag(Abk = "documenttype", Nca = "", Nexus = "")]
        [JsonProperty("bw_cl")]
        public string BW_CL { get; set; }

        [AbmTag(Abk = "ifaxmode", Nca = "", Nexus = "")]
        [JsonProperty("ifaxMode")]
        public string IFaxMode { get; set; }

        [AbmTag(Abk = "transsvcstr1", Nca = "", Nexus = "")]
        [JsonProperty(PropertyName = "transSvcStr1")]
        public string TransSvcStr1 { get; set; }

        [AbmTag(Abk = "transsvcstr2", Nca = "", Nexus = "")]
        [JsonProperty("transSvcStr2")]
        public string TransSvcStr2 { get; set; }

        [AbmTag(Abk = "ifaxdirectmode", Nca = "", Nexus = "")]
        [JsonProperty("isDirectMode")]
        public bool IsDirectMode { get; set; }

        /// <summary>
        /// The paper size, compression and resolution fields are string arrays, except
        /// ClCompressionType, which is a single string like the pixel fields.
        /// </summary>
        [AbmTag(Abk = "bwpapersize", Nca = "", Nexus = "")]
        [JsonProperty(PropertyName = "bwPaperSize")]
        public string[] BwPaperSize { get; set; }

        [AbmTag(Abk = "bwcompressiontype", Nca = "", Nexus = "")]
        [JsonProperty("bwCompressionType")]
        public string[] BwCompressionType { get; set; }

        [AbmTag(Abk = "bwresolution", Nca = "", Nexus = "")]
        [JsonProperty("bwResolution")]
        public string[] BwResolution { get; set; }

        [AbmTag(Abk = "bwpixeltype", Nca = "", Nexus = "")]
        [JsonProperty("bwPixelType")]
        public string BwPixelType { get; set; }

        [AbmTag(Abk = "bwbitsperpixel", Nca = "", Nexus = "")]
        [JsonProperty("bwBitsPerPixel")]
        public string BwBitsPerPixel { get; set; }

        [AbmTag(Abk = "clpapersize", Nca = "", Nexus = "")]
        [JsonProperty("clPaperSize")]
        public string[] ClPaperSize { get; set; }

        [AbmTag(Abk = "clcompressiontype", Nca = "", Nexus = "")]
        [JsonProperty("clCompressionType")]
        public string ClCompressionType { get; set; }

        [AbmTag(Abk = "clresolution", Nca = "", Nexus = "")]
        [JsonProperty("clResolution")]
        public string[] ClResolution { get; set; }

        [AbmTag(Abk = "clpixeltype", Nca = "", Nexus = "")]
        [JsonProperty("clPixelType")]
        public string ClPixelType { get; set; }

        [AbmTag(Abk = "clbitsperpixel", Nca = "", Nexus = "")]
        [JsonProperty("clBitsPerPixel")]
        public string ClBitsPerPixel { get; set; }
    }

    /// <summary>
    /// 通讯簿分组信息类
    /// </summary>
    [AbmTag(Abk = "top:groupofids", Nca = "top:groupofids", Nexus = "")]
    public class AddressGroup
    {
        /// <summary>
        /// 通讯簿Id
        /// </summary>
        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }

        /// <summary>
        /// The class tag is empty for Nexus, while Abk and Nca use top:groupofids. Unlike on
        /// AddressBase, Furigana, ButtonName and AccessCode here name Nca tags.
        /// </summary>
        [AbmTag(Abk = "cn", Nca = "cn", Nexus = "cn")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [AbmTag(Abk = "cnread", Nca = "cnread", Nexus = "cnread")]
        [JsonProperty("furigana")]
        public string Furigana { get; set; }

        [AbmTag(Abk = "cnshort", Nca = "cnshort", Nexus = "cnshort")]
        [JsonProperty("btnName")]
        public string ButtonName { get; set; }

        [AbmTag(Abk = "accesscode", Nca = "accesscode", Nexus = "accesscode")]
        [JsonProperty("accessCode")]
        public string AccessCode { get; set; }

        /// <summary>
        /// 分组地址Id列表
        /// </summary>
        [AbmTag(Abk = "member", Nca = "member", Nexus = "member")]
        [JsonProperty("addressIds")]
        public IEnumerable<Guid> AddressIds { get; set; }

        [JsonProperty("dstNumber")]
        public int DstNumber { get; set; }
    }

    public class AddressBaseConverter : JsonCreationConverter<AddressBase>
    {
        /// <summary>
        /// The base class sets CanWrite to false, so Newtonsoft does not route serialization
        /// through this method.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        protected override AddressBase Create(Type objectType, JObject jObject)
        {
            // Enum.Parse ignores case, so fax and FAX both give AddrType.Fax. A missing addrType
            // yields null, and Enum.Parse throws ArgumentNullException. An unknown name throws
            // ArgumentException. A numeric string parses even when no member has that value.
            AddrType type = (AddrType)Enum.Parse(typeof(AddrType), jObject.Value<string>("addrType"), true);
            switch (type)
            {
                case AddrType.Email:
                    return new EmailAddress();
                case AddrType.Fax:
                    // Value<bool> gives false when the key is absent. So {addrType: fax} becomes
                    // G3FaxAddress, and {addrType: Fax, uriFlag: true} becomes IPFaxAddress.
                    bool uriFlag = jObject.Value<bool>("uriFlag");
                    if (uriFlag)
                    {
                        return new IPFaxAddress();
                    }
                    else
                    {
                        return new G3FaxAddress();
                    }
                case AddrType.File:
                    return new FileAddress();
                case AddrType.IFax:
                    return new IFaxAddress();
                // Any other value, such as an undefined number, yields a plain AddressBase, so
                // only the base fields are filled by Populate.
                default:
                    return new AddressBase();
            }
        }
    }
}
