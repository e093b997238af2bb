using Selnevel.PelneNex.Protocol.Snmp.Message;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    /// <summary>
    /// Parses received bytes into a message object. The byte layout decides which message type is
    /// built.
    /// </summary>
    public interface ISnmpMessageFactory
    {
        /// <summary>
        /// Create from the specified snmp message byte array
        /// </summary>
        /// <param name="i_snmpMessageByteArray">SNMP Message byte array</param>
        /// <returns>An SNMP message</returns>
        ISnmpMessage Create(byte[] i_snmpMessageByteArray);
    }
}
