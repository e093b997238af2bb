/*
 * Parses a version-0 message: outer Sequence, a version Integer that must equal 0, a community
 * OctetString, then the PDU node, which PdusFactory turns into a PDU object. The community bytes
 * and that PDU are combined into an SnmpV1Message. Any element of the wrong type, or another
 * version, throws StructureException.
 */
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    public class SnmpV1MessageFactory : ISnmpMessageFactory
    {
        #region Public method
        public ISnmpMessage Create(byte[] i_snmpMessageByteArray)
        {
            TlvFactory tlvFactory = new TlvFactory();
            IEnumerator<ITlvComponent> enumerator = tlvFactory.Create(i_snmpMessageByteArray).GetEnumerator();

            enumerator.MoveNext();

            if (enumerator.Current is Sequence) {
                // skip the sequence
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            if (enumerator.Current is Integer) {
                int version = (enumerator.Current as Integer).Value;

                if (version == 0) {
                    // advance to community
                    enumerator.MoveNext();
                } else {
                    throw new StructureException();
                }
            } else {
                throw new StructureException();
            }

            byte[] communityArray;
            if (enumerator.Current is OctetString) {
                communityArray = (enumerator.Current as OctetString).ValueArray;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            PdusFactory pdusFactory = new PdusFactory();
            // After the community, the enumerator's current node is the PDU itself, which is the
            // starting node PdusFactory expects.
            AbstractPdus pdus = pdusFactory.Create(enumerator.Current);

            SnmpV1Message snmpMessage = new SnmpV1Message(communityArray);
            snmpMessage.RegisterPdu(pdus);

            return snmpMessage;
        }
        #endregion
    }
}
