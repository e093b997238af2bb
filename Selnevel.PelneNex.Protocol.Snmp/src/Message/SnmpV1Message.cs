/*
 * Builds an SNMP v1 message from a community byte string and one registered PDU, and encodes it as
 * a Sequence of the version Integer, the community OctetString and the PDU's TLV. RegisterPdu has
 * to come before AddVarBind, ToTlv, GetLentghInByteArray or ToByteArray, because the Pdu property
 * throws InvalidOperationException while no PDU is set. Sizes are found by building the whole TLV
 * again on each call, and MAX_BINARY_LENGTH is checked when a var bind is added and again when
 * bytes are produced.
 */
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using OctetString = Selnevel.PelneNex.Protocol.Snmp.Tlv.OctetString;
using System;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// Class of SNMP v1 message
    /// </summary>
    public class SnmpV1Message : ISnmpMessage, ITlvConvertable
    {
        /// <summary>
        /// Max length in bytes
        /// </summary>
        public const int MAX_BINARY_LENGTH = 484;

        /// <summary>
        /// Kept as a private copy, and GetCommunityName hands out copies too, so caller arrays and
        /// this field never share storage.
        /// </summary>
        private readonly byte[] m_community;

        private const int m_snmpVersion = (int)Constants.SnmpVersion.V1;

        /// <summary>
        /// Null until RegisterPdu is called; a second RegisterPdu call replaces it.
        /// </summary>
        private AbstractPdus m_pdu = null;


        public SnmpV1Message(Byte[] i_communty)
        {
            if (i_communty == null)
            {
                throw new ArgumentNullException();
            }

            m_community = (Byte[])i_communty.Clone();
        }

        public SnmpV1Message(String i_communty, Encoding i_encoding)
            : this(i_encoding.GetBytes(i_communty))
        {
        }

        
        public void RegisterPdu(AbstractPdus i_pdu)
        {
            if(i_pdu == null)
            {
                throw new ArgumentNullException();
            }

            m_pdu = (AbstractPdus)i_pdu.Clone();
        }


        public Byte[] GetCommunityName()
        {
            return (Byte[])m_community.Clone();
        }


        public String GetCommunityName(Encoding i_encoding)
        {
            if (i_encoding == null)
            {
                throw new ArgumentNullException();
            }

            return i_encoding.GetString(m_community);
        }

        public bool AddVarBind(AbstractVarBind i_varBind, out int o_resultByteLength)
        {
            if (i_varBind == null)
            {
                throw new ArgumentNullException();
            }

            // The comparison is strict: a 470-byte message plus a 14-byte var bind gives 484,
            // which is not below the limit, so nothing is added and false is returned.
            if ((GetLentghInByteArray()
                 + i_varBind.GetLentghInByteArray()) < MAX_BINARY_LENGTH)
            {
                Pdu.AddVarBind(i_varBind);
                o_resultByteLength = GetLentghInByteArray();
                return true;
            }
            else
            {
                // On refusal the out value is the current, unchanged message length.
                o_resultByteLength = GetLentghInByteArray();
                return false;
            }
        }

        /// <summary>
        /// A new Sequence is built on every call, so the result includes var binds added since any
        /// earlier call.
        /// </summary>
        public ITlvComponent ToTlv()
        {
            Sequence returnValue = new Sequence();

            Integer versionTlv = new Integer((Int32)Constants.SnmpVersion.V1);
            OctetString CommunityTlv = new OctetString(m_community);
            ITlvComponent PduTlv = Pdu.ToTlv();

            returnValue.Add(versionTlv);
            returnValue.Add(CommunityTlv);
            returnValue.Add(PduTlv);

            return returnValue;
        }

        public Int32 GetLentghInByteArray()
        {
            return ToTlv().GetLentghInByteArray();
        }

        public byte[] ToByteArray()
        {
            // A message of exactly 484 bytes still passes this check.
            if (MAX_BINARY_LENGTH < GetLentghInByteArray())
            {
                throw new InvalidOperationException();
            }

            return ToTlv().ToByteArray();
        }

        public int SnmpVersion
        {
            get
            {
                return m_snmpVersion;
            }
        }

        public AbstractPdus Pdu
        {
            get
            {
                if (m_pdu == null)
                {
                    throw new InvalidOperationException();
                }

                return m_pdu;
            }
        }
    }
}
