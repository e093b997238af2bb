/*
 * Builds an outgoing attribute request for one URL, scope list and tag list, and serialises it as
 * an SLP header followed by five length-prefixed string fields. The constructor validates the
 * inputs and joins them into the private string fields. EncodeAttrRqstMessage then encodes the
 * body first so the header can carry the total length. The PR list and SLP SPI fields are never
 * set, so they go out as zero-length fields. Building a request from received bytes is not
 * supported: that constructor throws, so the decode factory throws for this function ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using Selnevel.PelneNex.Protocol.Slp.Utility;
using System.IO;
namespace Selnevel.PelneNex.Protocol.Slp.Message
{
    public class AttributeRequest : ISLPMessage
    {

        /// Attribute Request Function ID
        private const int FUNCID_ATTRIBUTEREQUEST = 6;

        #region _FieldLength

        /// <summary>
        /// Each string field is prefixed by a two-byte big-endian length, which is why every stored
        /// string is capped at 65535 characters.
        /// </summary>
        private const int SIZE_PRLISTLENGTH     = 2;
        private const int SIZE_URLLENGTH        = 2;
        private const int SIZE_SCOPELISTLENGTH  = 2;
        private const int SIZE_TAGLISTLENGTH    = 2;
        private const int SIZE_SLPSPILENGTH     = 2;
        #endregion

        public SlpHeader SLPHeader { get; set; }


        #region _Field
        private string m_prList     = "";
        private string m_url        = "";
        private string m_scopeList  = "";
        private string m_tagList    = "";
        private string m_slpSpi    = "";
        #endregion 


        public AttributeRequest(SlpHeader i_header, byte[] i_packet)
        {
            throw new NotSupportedException();
        }

        public AttributeRequest(Uri i_url, 
                                IList<string> i_scopeList,
                                IList<string> i_tagList, 
                                string i_languageTag,
                                bool i_bMulticast)
        {
            if(i_scopeList == null || i_tagList == null || null == i_url || i_languageTag == null)
            {
                    throw new ArgumentNullException();
            }
            
            // Each request gets a new random XID from the header constructor.
            SLPHeader = new SlpHeader(i_languageTag, FUNCID_ATTRIBUTEREQUEST, i_bMulticast);
            


            if(65535 < i_url.ToString().Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            m_url = i_url.ToString();

            // Scopes are escaped and joined with commas, with no trailing separator: ["a,b", "c"]
            // gives a\2cb,c. An empty list leaves the field empty.
            for (int i = 0; i < i_scopeList.Count; i++)
            {
                string wk = SLPHelper.EncodeEscapeWords(i_scopeList.ElementAt(i));
                m_scopeList = m_scopeList.Insert(m_scopeList.Length, wk);
                if (i != i_scopeList.Count - 1)
                {
                    m_scopeList = m_scopeList.Insert(m_scopeList.Length, @",");
                }
            }

            if (65535 < m_scopeList.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Tags are joined the same way but inserted as given, without escaping.
            for (int i = 0; i < i_tagList.Count; i++)
            {
                m_tagList = m_tagList.Insert(m_tagList.Length, i_tagList.ElementAt(i));
                if (i != i_tagList.Count - 1)
                {
                    m_tagList = m_tagList.Insert(m_tagList.Length, @",");
                }
            }

            if(65535 < m_tagList.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

        }

        public byte[] EncodeAttrRqstMessage()
        {
            // The body is encoded first because the header's three-byte length field covers header
            // plus body.
            byte[] functionMessage = encodeFunctionMessage();
            byte[] head = SLPHeader.EncodeHeader((uint)functionMessage.Length);

            var builder = new MemoryStream();
            builder.Write(head, 0, head.Length);
            builder.Write(functionMessage, 0, functionMessage.Length);

            // MemoryStream.ToArray still returns the buffer after Close, so closing before reading
            // it is fine.
            builder.Close();
            return builder.ToArray();
        }
        private byte[] encodeFunctionMessage()
        {
            var message = new MemoryStream();

            //PR List Length
            byte[] length = SLPHelper.CreateNumberData((uint)m_prList.Length, SIZE_PRLISTLENGTH);
            // ASCII encoding yields one byte per character, so each character-count prefix matches
            // the bytes written after it; non-ASCII characters become question marks.
            message.Write(length, 0, length.Length);

            //PR List
            byte[] url = Encoding.ASCII.GetBytes(m_prList.ToString());
            message.Write(url, 0, url.Length);



            //URL Length
            length = SLPHelper.CreateNumberData((uint)m_url.Length, SIZE_URLLENGTH);
            message.Write(length, 0, length.Length);

            //URL
            url = Encoding.ASCII.GetBytes(m_url.ToString());
            message.Write(url, 0, url.Length);

            //Scope List Length
            length = SLPHelper.CreateNumberData((uint)m_scopeList.Length, SIZE_SCOPELISTLENGTH);
            message.Write(length, 0, length.Length);

            //Scope List
            byte[] scopeList = Encoding.ASCII.GetBytes(m_scopeList.ToString());
            message.Write(scopeList, 0, scopeList.Length);


            //Tag List Length
            length = SLPHelper.CreateNumberData((uint)m_tagList.Length, SIZE_TAGLISTLENGTH);
            message.Write(length, 0, length.Length);

            //Tag List
            byte[] attrList = Encoding.ASCII.GetBytes(m_tagList.ToString());
            message.Write(attrList, 0, attrList.Length);

            //slpSpi Length
            length = SLPHelper.CreateNumberData((uint)m_slpSpi.Length, SIZE_SLPSPILENGTH);
            message.Write(length, 0, length.Length);

            //slpSpi
            byte[] slpSpi = Encoding.ASCII.GetBytes(m_slpSpi.ToString());
            message.Write(slpSpi, 0, slpSpi.Length);

            message.Close();

            return message.ToArray();
        }

    }

}
