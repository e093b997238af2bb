using System;
using Selnevel.PelneNex.Protocol.Slp.Message;

namespace Selnevel.PelneNex.Protocol.Slp.Utility
{
    public static class SLPDecodeFactory
    {

        /// <summary>
        /// Macro define of Function ID
        /// </summary>
        #region _FunctionID
        /// <summary>
        /// Service Request　Function ID
        /// </summary>
        private const int SLP_FUNCID_SRVRQST = 1;
        /// <summary>
        /// Attribute Request Function ID
        /// </summary>
        private const int SLP_FUNCID_ATTRRQST = 6;
        /// <summary>
        /// Attribute Reply Function ID
        /// </summary>
        private const int SLP_FUNCID_ATTRRPLY = 7;
        /// <summary>
        /// SA Advertisement Function ID
        /// </summary>
        private const int SLP_FUNCID_SAADVERT = 11;
        #endregion


        /// <summary>
        /// Splits a packet into its header and its body and builds the message type named by the
        /// function ID; unknown IDs return null rather than throwing.
        /// </summary>
        public static ISLPMessage GetSLPMessage(byte[] i_message)
        {
            
            SlpHeader slpHeader = new SlpHeader(i_message);
            // GetSlpMessage checks the header's length field against the packet, so a short or
            // truncated packet throws before any message is built.
            byte[] slpMessage = SlpHeader.GetSlpMessage(i_message);

            switch(slpHeader.FunctionID)
            {
                case SLP_FUNCID_SRVRQST:
                    return new ServiceRequest(slpHeader, slpMessage);
                case SLP_FUNCID_ATTRRQST:
                    return new AttributeRequest(slpHeader, slpMessage);
                case SLP_FUNCID_ATTRRPLY:
                    return new AttributeReply(slpHeader, slpMessage);
                case SLP_FUNCID_SAADVERT:
                    return new SAAdvertisement(slpHeader, slpMessage);
                default:
                    return null;
            }
        }
    }
}
