/*
 * Builds an outgoing service request for one service type and a scope list, and serialises it as
 * an SLP header followed by five length-prefixed UTF-8 fields. The constructor checks the inputs
 * and stores them. EncodeSrvRqstMessage encodes the body first and then asks the header for bytes
 * sized to it. The PR list, predicate and SLP SPI fields are never set, so they are sent as
 * zero-length fields. Decoding from bytes is not supported, and that constructor throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Selnevel.PelneNex.Protocol.Slp.Utility;

namespace Selnevel.PelneNex.Protocol.Slp.Message
{
    public class ServiceRequest : ISLPMessage
    {
        /// Service Request　Function ID
        public const int FUNCID_SERVICEREQUEST = 1;

        #region _FieldLength
        /// <summary>
        /// Two bytes per length prefix cap each field at 65535, which the constructor checks for
        /// the service type and for the joined scope list.
        /// </summary>
        private const int SIZE_PRLISTLENGTH = 2;
        private const int SIZE_SERVICETYPELENGTH = 2;
        private const int SIZE_SCOPELISTLENGTH = 2;
        private const int SIZE_PREDICATESTRINGLENGTH = 2;
        private const int SIZE_SLPSIPLENGTH = 2;
        #endregion

        public SlpHeader SLPHeader { get; set; }



        #region _Field
        private string m_prList = "";
        private string m_serviceType = "";
        private string m_scopeList = "";
        private string m_predicate = "";
        private string m_slpSpi = "";
        #endregion 


        public ServiceRequest(SlpHeader i_header, byte[] i_packet)
        {
            throw new NotSupportedException();
        }

        public ServiceRequest(string i_serviceType,
                              IList<string> i_scopeList, 
                              string i_languageTag, 
                              bool i_bMulticast)
        {

            if (i_serviceType == null || i_scopeList == null || i_languageTag == null)
            {
                throw new ArgumentNullException();
            }

            // The header gets a new random XID each time a request is built, so two requests built
            // from the same arguments differ in that field.
            SLPHeader = new SlpHeader(i_languageTag, FUNCID_SERVICEREQUEST, i_bMulticast);


            // The service type is stored unescaped; only scope entries go through
            // EncodeEscapeWords.
            if (65535 < i_serviceType.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            m_serviceType = i_serviceType;



            // Entries are escaped and comma-joined: ["x", "y(1)"] becomes x,y\281\29. The length
            // check runs after joining because escaping turns one character into three.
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
        }

        public byte[] EncodeSrvRqstMessage()
        {
            byte[] functionMessage = encodeFunctionMessage();
            // The header's length field adds the fixed fourteen bytes and the language tag to this
            // body length.
            byte[] head = SLPHeader.EncodeHeader((uint)functionMessage.Length);

            var builder = new MemoryStream();
            builder.Write(head, 0, head.Length);
            builder.Write(functionMessage, 0, functionMessage.Length);

            builder.Close();
            return builder.ToArray();
        }

        private byte[] encodeFunctionMessage()
        {
            var message = new MemoryStream();

            //PR List Length
            byte[] length = SLPHelper.CreateNumberData((uint)m_prList.Length, SIZE_PRLISTLENGTH);
            message.Write(length, 0, length.Length);
            
            //PR List
            byte[] url = Encoding.UTF8.GetBytes(m_prList.ToString());
            message.Write(url, 0, url.Length);



            //Service Type Length
            length = SLPHelper.CreateNumberData((uint)m_serviceType.Length, SIZE_SERVICETYPELENGTH);
            message.Write(length, 0, length.Length);

            //Service Type
            url = Encoding.UTF8.GetBytes(m_serviceType.ToString());
            message.Write(url, 0, url.Length);

            //Scope List Length
            length = SLPHelper.CreateNumberData((uint)m_scopeList.Length, SIZE_SCOPELISTLENGTH);
            message.Write(length, 0, length.Length);

            //Scope List
            byte[] scopeList = Encoding.UTF8.GetBytes(m_scopeList.ToString());
            message.Write(scopeList, 0, scopeList.Length);


            //Predicate Length
            length = SLPHelper.CreateNumberData((uint)m_predicate.Length, SIZE_PREDICATESTRINGLENGTH);
            message.Write(length, 0, length.Length);

            //Predicate
            byte[] predicateStr = Encoding.UTF8.GetBytes(m_predicate.ToString());
            message.Write(predicateStr, 0, predicateStr.Length);

            //slpSpi Length
            length = SLPHelper.CreateNumberData((uint)m_slpSpi.Length, SIZE_SLPSIPLENGTH);
            message.Write(length, 0, length.Length);

            //slpSpi
            byte[] slpSpi = Encoding.UTF8.GetBytes(m_slpSpi.ToString());
            message.Write(slpSpi, 0, slpSpi.Length);

            message.Close();

            return message.ToArray();
        }
    }
}
