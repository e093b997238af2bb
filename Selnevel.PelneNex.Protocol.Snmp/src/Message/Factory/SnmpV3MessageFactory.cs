/*
 * Parses a version-3 message into an SnmpV3CommunicationFormatMessage without decrypting or
 * interpreting the PDU. It checks the outer Sequence and version 3, then steps into the header
 * Sequence to read message id, maximum size, flags and security model. It reads the next
 * OctetString as the engine id. What follows is kept either as a ScopedPdu or, when the privacy
 * flag is set, as an EncryptedPdu holding the raw bytes.
 */
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    public class SnmpV3MessageFactory : ISnmpMessageFactory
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
                if ((enumerator.Current as Integer).Value == 3) {
                    enumerator.MoveNext();
                } else {
                    throw new StructureException();
                }
            } else {
                throw new StructureException();
            }

            if (enumerator.Current is Sequence) {
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            // Each header field must have the expected TLV type, in this order, or
            // StructureException is thrown.
            int msgId;
            if (enumerator.Current is Integer) {
                msgId = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            int msgMaxSize;
            if (enumerator.Current is Integer) {
                msgMaxSize = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            Constants.MsgFlags msgFlags;
            if (enumerator.Current is OctetString) {
                // Only the first byte of the flags OctetString is used. An empty string makes the
                // indexing throw IndexOutOfRangeException rather than StructureException.
                msgFlags = (Constants.MsgFlags) (enumerator.Current as OctetString).ValueArray[0];
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            Constants.SecurityModel msgSecurityModel;
            if (enumerator.Current is Integer) {
                msgSecurityModel = (Constants.SecurityModel) (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            byte[] msgAuthoritativeEngineId;
            if (enumerator.Current is OctetString) {
                // Clone gives the message its own byte array, so later changes to the TLV node's
                // array do not reach it.
                msgAuthoritativeEngineId = (byte[]) (enumerator.Current as OctetString).ValueArray.Clone();
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            IScopedPduData scopedPduData;

            // Example: a flags byte with the PrivFlag bit clear takes the first branch and builds
            // a ScopedPdu from the current node's byte form. With the bit set, the current node
            // must be an OctetString, and its contents become the EncryptedPdu.
            if ((msgFlags & (Constants.MsgFlags)Constants.MsgFlagsBit.PrivFlag) == 0) {
                scopedPduData = new ScopedPdu(enumerator.Current.ToByteArray());
            } else {
                byte[] encryptedPdu;
                if (enumerator.Current is OctetString) {
                    encryptedPdu = (byte[]) (enumerator.Current as OctetString).ValueArray.Clone();
                    enumerator.MoveNext();
                } else {
                    throw new StructureException();
                }

                scopedPduData = new EncryptedPdu(encryptedPdu);
            }

            // msgSecurityParameters may contain encryptedPdu, 
            // so, in this point of view, it's not appropriate parse it at this timing.
            return new SnmpV3CommunicationFormatMessage(msgId, msgMaxSize, msgFlags, msgSecurityModel, msgAuthoritativeEngineId, scopedPduData);
        }
        #endregion 
    }
}
