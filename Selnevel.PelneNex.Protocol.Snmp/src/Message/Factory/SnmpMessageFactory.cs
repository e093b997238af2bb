/*
 * Entry point for parsing a raw SNMP message. It decodes the bytes only far enough to read the
 * version Integer inside the outer Sequence, then lets a version-specific factory parse the whole
 * array again from the start.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    public class SnmpMessageFactory : ISnmpMessageFactory
    {
        #region Public method
        public ISnmpMessage Create(byte[] i_snmpMessageByteArray)
        {
            TlvFactory tlvFactory = new TlvFactory();
            IEnumerator<ITlvComponent> enumerator = tlvFactory.Create(i_snmpMessageByteArray).GetEnumerator();

            enumerator.MoveNext();

            if (enumerator.Current is Sequence) {
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            if (enumerator.Current is Integer) {
                // The sub-factory gets the original bytes, not this enumerator.
                return createSubFactory(enumerator.Current).Create(i_snmpMessageByteArray);
            }

            throw new StructureException();
        }
        #endregion

        #region Private method
        private ISnmpMessageFactory createSubFactory(ITlvComponent i_tlvVersionNode)
        {
            Integer integer = i_tlvVersionNode as Integer;

            if (integer != null) {
                // Version 0 selects the v1 factory and 3 the v3 factory. Any other value, for
                // example 1, throws NotSupportedException, while a non-Integer node throws
                // StructureException.
                if (integer.Value == 0) {
                    return new SnmpV1MessageFactory();
                }

                if (integer.Value == 3) {
                    return new SnmpV3MessageFactory();
                }

                throw new NotSupportedException("");
            }

            throw new StructureException();
        }
        #endregion
    }
}
