using System;
using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Constructed TLV tagged SETREQUESTPDU. The decoding constructor turns its value span into
    /// children, with no check on their count or types.
    /// </summary>
    public class SetRequestPdu : AbstractConstructorTlv
    {

        /// <summary>
        /// Constructor for decoding byte[] message to Tlv class message.
        /// </summary>
        /// <param name="i_message">All of message byte array</param>
        /// <param name="i_messageOffset">offset of message value</param>
        /// <param name="i_messageLength">length of array of aimed class</param>
        public SetRequestPdu(Byte[] i_message, UInt32 i_messageOffset, UInt32 i_messageLength)
        {
            this.m_DataType = Constants.TagId.SETREQUESTPDU;
            // Errors from nested elements propagate out of this constructor.
            this.m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        /// <summary>
        /// Constructor for making a new message.
        /// </summary>
        public SetRequestPdu()
        {
            this.m_DataType = Constants.TagId.SETREQUESTPDU;
            this.m_childrenList = new List<ITlvComponent>();
        }





    }
}
