/*
 * Models the trap PDU that has no request id or error fields and instead carries an enterprise
 * object identifier, the agent's address bytes, generic and specific trap codes and a time stamp.
 * Both arrays are copied when stored and again on each property read, so callers never share them
 * with the object. ToTlv encodes the five fields in that fixed order as typed TLVs inside a
 * TrapPdu container, followed by a Sequence of binding TLVs.
 */
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using ObjectIdentifier = Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier;
using IpAddress = Selnevel.PelneNex.Protocol.Snmp.Tlv.IpAddress;
using TimeTicks = Selnevel.PelneNex.Protocol.Snmp.Tlv.TimeTicks;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu
{
    public class Trap : AbstractPdus
    {
        private uint[] m_enterprise;

        private byte[] m_agentAddr;

        private Constants.GenericTrap m_genericTrap;

        private int m_specificTrap;

        private uint m_timeStamp;

        public Trap(uint[] i_enterprise, byte[] i_agentAddr,  Constants.GenericTrap i_genericTrap, int i_specificTrap, uint i_timeStamp)
        {
            // Cloning the arrays means a null enterprise or address throws a
            // NullReferenceException here; no length or content check is made.
            m_enterprise = (uint[])i_enterprise.Clone();
            m_agentAddr = (byte[])i_agentAddr.Clone();
            m_genericTrap = i_genericTrap;
            m_specificTrap = i_specificTrap;
            m_timeStamp = i_timeStamp;
        }

        public Trap(uint[] i_enterprise, byte[] i_agentAddr, Constants.GenericTrap i_genericTrap, int i_specificTrap, uint i_timeStamp, IList<AbstractVarBind> i_varBindList)
        {
            m_enterprise = (uint[])i_enterprise.Clone();
            m_agentAddr = (byte[])i_agentAddr.Clone();
            m_genericTrap = i_genericTrap;
            m_specificTrap = i_specificTrap;
            m_timeStamp = i_timeStamp;
            // Unlike the arrays, the list is kept by reference.
            m_varBindList = i_varBindList;
        }

        public uint[] Enterprise
        {
            get
            {
                return (uint[])m_enterprise.Clone();
            }
        }

        public byte[] AgentAddr
        {
            get
            {
                return (byte[])m_agentAddr.Clone();
            }
        }

        public Constants.GenericTrap GenericTrap
        {
            get
            {
                return m_genericTrap;
            }
        }

        public int SpecificTrap
        {
            get
            {
                return m_specificTrap;
            }
        }

        public uint TimeStamp
        {
            get
            {
                return m_timeStamp;
            }
        }

        public override object Clone()
        {
            // Passing m_enterprise directly is enough because the constructor copies it; the
            // binding list gets a new List over the same binding objects.
            return new Trap(m_enterprise, (byte[])m_agentAddr.Clone(), m_genericTrap, m_specificTrap, m_timeStamp, new List<AbstractVarBind>(GetVarBindList()));
        }

        public override ITlvComponent ToTlv()
        {
            TrapPdu pdu = new TrapPdu();

            // The properties return copies, so the TLV objects get arrays independent of this
            // trap.
            ObjectIdentifier enterprise = new ObjectIdentifier(Enterprise);
            IpAddress agentAddr = new IpAddress(AgentAddr);
            // GenericTrap is encoded as its numeric enum value, and the time stamp goes in as a
            // TimeTicks.
            Integer genericTrap = new Integer((int)GenericTrap);
            Integer strecificTrap = new Integer(SpecificTrap);
            TimeTicks timeStamp = new TimeTicks(TimeStamp);

            Sequence varBindList = new Sequence();
            AbstractVarBind[] varBindArray = GetVarBindList();

            pdu.Add(enterprise);
            pdu.Add(agentAddr);
            pdu.Add(genericTrap);
            pdu.Add(strecificTrap);
            pdu.Add(timeStamp);

            for (int index = 0; index < varBindArray.Length; index++)
            {
                varBindList.Add(varBindArray[index].ToTlv());
            }

            pdu.Add(varBindList);

            return pdu;    
        }
    }
}
