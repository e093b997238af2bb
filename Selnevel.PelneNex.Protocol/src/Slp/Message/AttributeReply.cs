/*
 * Decodes the body of an attribute reply: a two-byte error code, a two-byte attribute-list length,
 * and that many bytes of UTF-8 text that SLPHelper.GetAttrData splits into name/value pairs. The
 * header is decoded separately and only stored here. The body must start right after the header's
 * language tag, which is where SlpHeader.GetSlpMessage cuts it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selnevel.PelneNex.Protocol.Slp.Utility;

namespace Selnevel.PelneNex.Protocol.Slp.Message
{
    public class AttributeReply : ISLPMessage
    {
        /// Attribute Reply Function ID
        public const int FUNCTIONID_ATTRRPLY = 7;




        #region _MemberBites
        private const int INDEX_ERRORCODE_SECONDBYTE = 1;
        private const int INDEX_ERRORCODE_FIRSTBYTE = 0;

        private const int INDEX_ATTRLISTLENGTH_SECONDBYTE = 3;
        private const int INDEX_ATTRLISTLENGTH_FIRSTBYTE = 2;
        private const int INDEX_STARTPOS_ATTRLIST = 4;
        #endregion _MemberBites


        public SlpHeader SLPHeader { get; set; }

        private int m_errorCode;
        public int ErrorCode { get { return m_errorCode; } }

        private int m_attrListLength;
        public int AttrListLength { get { return m_attrListLength; } }


        private Dictionary<string, string> m_dictAttrList = new Dictionary<string, string>();
        public Dictionary<string, string> AttrList { get { return m_dictAttrList; } }


        public AttributeReply(SlpHeader i_header, byte[] i_message)
        {
            if(i_message == null)
            {
                throw new ArgumentNullException();
            }

            SLPHeader = i_header;

            if(i_message.Length < INDEX_STARTPOS_ATTRLIST)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Swapping the two bytes before BitConverter reads the big-endian field on a
            // little-endian host: bytes 01 02 give 0x0102 = 258.
            byte[] errorCode = new byte[]    {i_message[INDEX_ERRORCODE_SECONDBYTE], i_message[INDEX_ERRORCODE_FIRSTBYTE], 0, 0};
            m_errorCode = BitConverter.ToInt32(errorCode, 0);


            byte[] attListLength = new byte[] {i_message[INDEX_ATTRLISTLENGTH_SECONDBYTE], i_message[INDEX_ATTRLISTLENGTH_FIRSTBYTE], 0, 0};
            m_attrListLength = BitConverter.ToInt32(attListLength, 0);

            // The declared length must fit in what follows the four fixed bytes: an 8-byte body
            // that declares 5 list bytes throws, since only 4 remain.
            if(i_message.Length - INDEX_STARTPOS_ATTRLIST < m_attrListLength)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] attrListBytes = new byte[m_attrListLength];
            Array.Copy(i_message, INDEX_STARTPOS_ATTRLIST, attrListBytes, 0, m_attrListLength);


            // A repeated attribute name makes GetAttrData throw from Dictionary.Add, so such a
            // reply fails to construct.
            m_dictAttrList = SLPHelper.GetAttrData(Encoding.UTF8.GetString(attrListBytes, 0, attrListBytes.Length));
        }
    }
}
