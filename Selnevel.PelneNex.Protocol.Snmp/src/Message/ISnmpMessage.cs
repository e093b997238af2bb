using System;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// A complete SNMP message of a given version that carries one PDU. It can be encoded as TLV or
    /// as raw bytes.
    /// </summary>
    public interface ISnmpMessage : ITlvConvertable
    {
        /// <summary>
        /// SNMP version that is embedded in the SNMP message
        /// </summary>
        int SnmpVersion { get; }

        /// <summary>
        /// PDU message that is embedded in the SNMP message
        /// </summary>
        AbstractPdus Pdu { get; }

        /// <summary>
        /// Set PDU
        /// </summary>
        /// <param name="i_pdu">PDU message corresponding to the SNMP version</param>
        void RegisterPdu(AbstractPdus i_pdu);

        /// <summary>
        /// Add the VarBind
        /// </summary>
        /// <param name="i_varBind">VarBind</param>
        /// <param name="o_resultByteLength">Byte length after addition</param>
        /// <returns>If successfully created, return true; otherwise, return false</returns>
        bool AddVarBind(AbstractVarBind i_varBind, out int o_resultByteLength);

        /// <summary>
        /// Convert to byte array
        /// </summary>
        /// <returns>Converted byte array</returns>
        byte[] ToByteArray();
    }
}
