namespace Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF
{
    using System.ServiceModel.Channels;

    /// <summary>
    /// Soap Encoder Constants
    /// </summary>
    public static class SwaEncoderConstants
    {
        /// <summary>
        /// attachment property
        /// </summary>
        public const string ATTACHMENT_PROPERTY = "swa_encoder_soap_attachment";
        /// <summary>
        /// attachment Content-ID (Key Name)
        /// </summary>
        public const string ATTACHMENT_CONTENTID_KEY_NAME = "swa_mime_part_content_id_key_name";
        /// <summary>
        /// attachment Content-ID (Value Prefix)
        /// </summary>
        public const string ATTACHMENT_CONTENTID_VALUE_PREFIX = "swa_mime_part_content_id_value_prefix";

        /// <summary>
        /// Source IP Address (local)
        /// </summary>
        public const string DEFAULT_SOURCE_IPADDRESS = "127.0.0.1";
        /// <summary>
        /// attachment Content-ID (Key Name)
        /// </summary>
        public const string DEFAULT_ATTACHMENT_MIMEPARTCONTENTID_KEY = "dcmattachment";

        /// <summary>
        /// Multipart/Related
        /// </summary>
        public const string MULTIPART_RELATED_TAG_CAPITAL = "Multipart/Related";

        /// <summary>
        /// Contet First Format ([ ...]="..." is representing data)
        /// </summary>
        public const string MIME_CONTENT_TYPE_FORMAT = "Multipart/Related; boundary=\"{0}\"; start=\"{1}\"; type=\"{2}\"";

        /// <summary>
        /// Multipart/Related
        /// </summary>
        public const string MULTIPART_RELATED_TAG = "multipart/related";

        /// <summary>
        /// Text/XML
        /// </summary>
        public const string TEXT_XML_TAG = "text/xml";

        /// <summary>
        /// Application/octet-stream
        /// </summary>
        public const string APPLICATION_OCTET_STREAM_TAG = "application/octet-stream";

        /// <summary>
        /// binary
        /// </summary>
        public const string BINARY_TAG = "binary";

        /// <summary>
        /// UTF8
        /// </summary>
        public const string UTF8_TAG = "UTF-8";

        /// <summary>
        /// SOAP Content Type
        /// </summary>
        public const string SOAP_CONTENT_TYPE = "text/xml; charset=UTF-8";

        /// <summary>
        /// Boundary Prefix
        /// </summary>
        public const string BOUNDARY_PREFIX = "___SELNEVEL_MIME_";
        
        /// <summary>
        /// Boundary Suffix
        /// </summary>
        public const string BOUNDARY_SUFFIX = "___";

        /// <summary>
        /// SoapVersion
        /// </summary>
        public static readonly MessageVersion SoapMessageVersion = MessageVersion.Soap11WSAddressingAugust2004;
    }
}
