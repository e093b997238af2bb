using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// A value that can be encoded as a TLV tree, and whose encoded byte length can be found
    /// without building the array.
    /// </summary>
    public interface ITlvConvertable
    {
        /// <summary>
        /// Convert to TLV
        /// </summary>
        /// <returns>Converted TLV</returns>
        ITlvComponent ToTlv();

        /// <summary>
        /// Get bytes length of the object
        /// </summary>
        int GetLentghInByteArray();
    }
}
