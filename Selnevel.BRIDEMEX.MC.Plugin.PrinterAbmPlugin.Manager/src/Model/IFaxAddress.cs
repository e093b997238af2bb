namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
    using Newtonsoft.Json;

    /// <summary>
    /// Internet fax address model
    /// </summary>
    public class IFaxAddress : AddressBase
    {
        /// <summary>
        /// Initializes a new instance of the IFaxAddress class.
        /// </summary>
        public IFaxAddress()
        {
            // These are defaults for a new internet-fax address: one-bit black and white, and
            // eight-bit RGB colour with JPEG. Loaded addresses take the stored values instead.
            this.AddressType = AddrType.IFax;
            this.Protocol = "t34";
            this.BwBitsPerPixel = "1";
            this.BwPixelType = "bw";
            this.ClBitsPerPixel = "8";
            this.ClPixelType = "rgb";
            this.ClCompressionType = "jpeg";
        }

        /// <summary>
        /// Initializes a new instance of the IFaxAddress class.
        /// </summary>
        /// <param name="i_entity">Ifax Address entity</param>
        public IFaxAddress(AddressEntity i_entity)
            : base(i_entity)
        {
            // Most fields are copied unchanged. The list-valued ones below are stored as
            // comma-joined strings.
            this.EnablePartial = i_entity.EnablePartial;
            this.MailAddress = i_entity.MailAddress;
            this.IFaxMode = i_entity.IFaxMode;
            this.TransSvcStr1 = i_entity.TransSvcStr1;
            this.TransSvcStr2 = i_entity.TransSvcStr2;
            this.IsDirectMode = i_entity.IsDirectMode;
            // A null or empty stored string becomes a null array, never an empty one. For example,
            // "A4,A3" becomes ["A4", "A3"].
            this.BwPaperSize = string.IsNullOrEmpty(i_entity.BwPaperSize) ? null : i_entity.BwPaperSize.Split(',');
            this.BwCompressionType = string.IsNullOrEmpty(i_entity.BwCompressionType) ? null : i_entity.BwCompressionType.Split(',');
            this.BwResolution = string.IsNullOrEmpty(i_entity.BwResolution) ? null : i_entity.BwResolution.Split(',');
            this.BwPixelType = i_entity.BwPixelType;
            this.BwBitsPerPixel = i_entity.BwBitsPerPixel;
            this.ClPaperSize = string.IsNullOrEmpty(i_entity.ClPaperSize) ? null : i_entity.ClPaperSize.Split(',');
            // ClCompressionType is a single string, while BwCompressionType is a list. The two are
            // converted differently.
            this.ClCompressionType = i_entity.ClCompressionType;
            this.ClResolution = string.IsNullOrEmpty(i_entity.ClResolution) ? null : i_entity.ClResolution.Split(',');
            this.ClPixelType = i_entity.ClPixelType;
            this.ClBitsPerPixel = i_entity.ClBitsPerPixel;
            this.BW_CL = i_entity.BW_CL;
        }

        /// <summary>
        /// Gets or sets a value indicating whether it permits partial add
        /// </summary>
        [JsonProperty(PropertyName = "enablePertial")]
        public bool EnablePartial { get; set; }

        /// <summary>
        /// Gets or sets email address
        /// </summary>
        [JsonProperty(PropertyName = "mailAddr")]
        public string MailAddress { get; set; }

        /// <summary>
        /// Gets or sets IFax mode
        /// </summary>
        [JsonProperty(PropertyName = "ifaxMode")]
        public string IFaxMode { get; set; }

        /// <summary>
        /// Gets or sets trans server string 1
        /// </summary>
        [JsonProperty(PropertyName = "transSvcStr1")]
        public string TransSvcStr1 { get; set; }

        /// <summary>
        /// Gets or sets trans server string 2
        /// </summary>
        [JsonProperty(PropertyName = "transSvcStr2")]
        public string TransSvcStr2 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether direct mode
        /// </summary>
        [JsonProperty(PropertyName = "isDirectMode")]
        public bool IsDirectMode { get; set; }

        /// <summary>
        /// Gets or sets black & white paper size
        /// </summary>
        [JsonProperty(PropertyName = "bwPaperSize")]
        public string[] BwPaperSize { get; set; }

        /// <summary>
        /// Gets or sets black & white compression type
        /// </summary>
        [JsonProperty(PropertyName = "bwCompressionType")]
        public string[] BwCompressionType { get; set; }

        /// <summary>
        /// Gets or sets black & white resolution
        /// </summary>
        [JsonProperty(PropertyName = "bwResolution")]
        public string[] BwResolution { get; set; }

        /// <summary>
        /// Gets or sets black & white pixel type
        /// </summary>
        [JsonProperty(PropertyName = "bwPixelType")]
        public string BwPixelType { get; set; }

        /// <summary>
        /// Gets or sets black & white bits per pixel
        /// </summary>
        [JsonProperty(PropertyName = "bwBitsPerPixel")]
        public string BwBitsPerPixel { get; set; }

        /// <summary>
        /// Gets or sets color paper size
        /// </summary>
        [JsonProperty(PropertyName = "clPaperSize")]
        public string[] ClPaperSize { get; set; }

        /// <summary>
        /// Gets or sets color compression type
        /// </summary>
        [JsonProperty(PropertyName = "clCompressionType")]
        public string ClCompressionType { get; set; }

        /// <summary>
        /// Gets or sets color resolution
        /// </summary>
        [JsonProperty(PropertyName = "clResolution")]
        public string[] ClResolution { get; set; }

        /// <summary>
        /// Gets or sets color pixel type
        /// </summary>
        [JsonProperty(PropertyName = "clPixelType")]
        public string ClPixelType { get; set; }

        /// <summary>
        /// Gets or sets color bits per pixel
        /// </summary>
        [JsonProperty(PropertyName = "clBitsPerPixel")]
        public string ClBitsPerPixel { get; set; }

        /// <summary>
        /// Gets or sets color or BW
        /// </summary>
        [JsonProperty(PropertyName = "bw_cl")]
        public string BW_CL { get; set; }
    }

    /// <summary>
    /// iFax Address Extension
    /// </summary>
    internal static class IFaxAddressExtension
    {
        /// <summary>
        /// iFax Address instance to entity object
        /// </summary>
        /// <param name="i_Addr">iFax address instance</param>
        /// <param name="i_db">PrinterAbmDbAccessor instance</param>
        /// <returns>iFax DB entity</returns>
        public static AddressEntity IFaxAddressToEntity(this IFaxAddress i_Addr, PrinterAbmDbAccessor i_db)
        {
            // The base mapping creates the entity first. The internet-fax fields follow.
            var entity = AddressBaseExtension.ModelToEntity(i_Addr, i_db);
            entity.EnablePartial = i_Addr.EnablePartial;
            entity.MailAddress = i_Addr.MailAddress;
            entity.IFaxMode = i_Addr.IFaxMode;
            entity.TransSvcStr1 = i_Addr.TransSvcStr1;
            entity.TransSvcStr2 = i_Addr.TransSvcStr2;
            entity.IsDirectMode = i_Addr.IsDirectMode;
            // Arrays are stored joined with ",". For example, ["A4", "A3"] is stored as "A4,A3".
            // An element that itself contains a comma comes back as two elements when read. An
            // empty array is stored as "", which reads back as null.
            entity.BwPaperSize = i_Addr.BwPaperSize == null ? null : string.Join(",", i_Addr.BwPaperSize);
            entity.BwCompressionType = i_Addr.BwCompressionType == null ? null : string.Join(",", i_Addr.BwCompressionType);
            entity.BwResolution = i_Addr.BwResolution == null ? null : string.Join(",", i_Addr.BwResolution);
            entity.BwPixelType = i_Addr.BwPixelType;
            entity.BwBitsPerPixel = i_Addr.BwBitsPerPixel;
            entity.ClPaperSize = i_Addr.ClPaperSize == null ? null : string.Join(",", i_Addr.ClPaperSize);
            // This is stored as is, with no joining, to match the single-string property.
            entity.ClCompressionType = i_Addr.ClCompressionType;
            entity.ClResolution = i_Addr.ClResolution == null ? null : string.Join(",", i_Addr.ClResolution);
            entity.ClPixelType = i_Addr.ClPixelType;
            entity.ClBitsPerPixel = i_Addr.ClBitsPerPixel;
            entity.BW_CL = i_Addr.BW_CL;
            return entity;
        }
    }
}
