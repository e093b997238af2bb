/*
 * Holds the tag numbers that identify TLV elements, along with two size constants.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    public class Constants
    {
        /// <summary>
        /// Both IpAddress constructors reject any value whose length differs from this.
        /// </summary>
        public const uint IpAddressBytes = 4;
        public const uint OneByteLengthThreshold = 0x7f;

        /// <summary>
        /// TLVの識別子を表す定数
        /// </summary>
        public enum TagId
        {
            /// <summary>
            /// The values are BER tag bytes: 2 to 6 and 48 (0x30) are universal tags, 64 to 70 are
            /// application tags, 128 to 130 are context-specific primitive tags, and 160 to 168
            /// (0xA0 to 0xA8) are constructed PDU tags.
            /// </summary>
            INTEGER = 2,
            OCTETSTRING = 4,
            NULL = 5,   // Null
            OBJECTIDENTIFIRE = 6,
            IPADDRESS = 64, // SNMP拡張
            COUNTER32 = 65,    // SNMP拡張
            GAUGE32 = 66,    // SNMP拡張
            TIMETICKS = 67,    // SNMP拡張
            OPAQUE = 68,   // SNMP拡張
            COUNTER64 = 70,    // SNMP拡張
            SEQUENCE = 48,

            GETREQUESTPDU = 160,
            GETNEXTREQUESTPDU = 161,
            GETRESPONSEPDU = 162,
            SETREQUESTPDU = 163,
            TRAPPDU = 164,
            GETBULKREQUESTPDU = 165,    // SNMP拡張
            INFORMREQUESTPDU = 166, // SNMP拡張
            SNMPV2TRAPPDU = 167, // SNMP拡張
            REPORTPDU = 168, // SNMP拡張

            NOSUCHOBJECT = 128,    // SNMP拡張
            NOSUCHINSTANCE = 129,    // SNMP拡張
            ENDOFMIBVIEW = 130, // SNMP拡張
        }
    }
}
