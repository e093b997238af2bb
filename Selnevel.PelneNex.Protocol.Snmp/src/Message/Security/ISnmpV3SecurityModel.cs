namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// An SNMP v3 security model. It converts between the plain form of a message and the form sent
    /// on the wire, and each ConvertFormat overload reverses the other.
    /// </summary>
    public interface ISnmpV3SecurityModel
    {
        /// <summary>
        /// Get security parameters
        /// </summary>
        byte[] SecurityParameters { get; }

        /// <summary>
        /// Convert Plain format to Communication format.
        /// </summary>
        /// <param name="i_v3PlainFormatMessage">SNMP V3 plain message (PDU)</param>
        /// <returns>SNMP V3 communication format message</returns>
        SnmpV3CommunicationFormatMessage ConvertFormat(SnmpV3PlainFormatMessage i_v3PlainFormatMessage);

        /// <summary>
        /// Convert Communication format to Plain format.
        /// </summary>
        /// <param name="i_v3CommunicationFormatMessage">SNMP V3 communication format message (PDU)</param>
        /// <returns>SNMP V3 plain format message</returns>
        SnmpV3PlainFormatMessage ConvertFormat(SnmpV3CommunicationFormatMessage i_v3CommunicationFormatMessage);
    }
}
