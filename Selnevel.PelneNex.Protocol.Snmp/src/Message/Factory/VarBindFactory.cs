/*
 * Converts one decoded var-bind node into the matching VarBind object; the node is a Sequence
 * holding an ObjectIdentifier name followed by a value node. Create maps the value node's TLV type
 * to the VarBind class of the same name and passes it the name array and the value.
 * ValidateStructure checks the same shape without building anything.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    public class VarBindFactory
    {
        #region Public method
        /// <summary>
        /// A non-Sequence node or a non-ObjectIdentifier name throws StructureException. A value
        /// node of a type absent from the list below throws NotSupportedException. Null,
        /// NoSuchObject, NoSuchInstance and EndOfMibView carry no value, so only the name is passed
        /// to them.
        /// </summary>
        public VarBind.AbstractVarBind Create(ITlvComponent i_tlvNode)
        {
            IEnumerator<ITlvComponent> enumerator = i_tlvNode.GetEnumerator();

            enumerator.MoveNext();

            if (enumerator.Current is Sequence) {
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            uint[] objectIdentifierArray;
            if (enumerator.Current is ObjectIdentifier) {
                objectIdentifierArray = (enumerator.Current as ObjectIdentifier).ValueArray;
            } else {
                throw new StructureException();
            }

            // The value is expected as the node immediately after the name.
            enumerator.MoveNext();

            if (enumerator.Current is Counter32) {
                return new VarBind.Counter32(objectIdentifierArray, (enumerator.Current as Counter32).Value);
            }

            if (enumerator.Current is Counter64) {
                return new VarBind.Counter64(objectIdentifierArray, (enumerator.Current as Counter64).Value);
            }

            if (enumerator.Current is Gauge32) {
                return new VarBind.Gauge32(objectIdentifierArray, (enumerator.Current as Gauge32).Value);
            }

            if (enumerator.Current is Integer) {
                return new VarBind.Integer(objectIdentifierArray, (enumerator.Current as Integer).Value);
            }

            if (enumerator.Current is IpAddress) {
                return new VarBind.IpAddress(objectIdentifierArray, (enumerator.Current as IpAddress).ValueArray);
            }

            if (enumerator.Current is Null) {
                return new VarBind.Null(objectIdentifierArray);
            }

            if (enumerator.Current is ObjectIdentifier) {
                return new VarBind.ObjectIdentifier(objectIdentifierArray, (enumerator.Current as ObjectIdentifier).ValueArray);
            }

            if (enumerator.Current is OctetString) {
                return new VarBind.OctetString(objectIdentifierArray, (enumerator.Current as OctetString).ValueArray);
            }

            if (enumerator.Current is Opaque) {
                return new VarBind.Opaque(objectIdentifierArray, (enumerator.Current as Opaque).ValueArray);
            }

            if (enumerator.Current is TimeTicks) {
                return new VarBind.TimeTicks(objectIdentifierArray, (enumerator.Current as TimeTicks).Value);
            }

            if (enumerator.Current is NoSuchObject) {
                return new VarBind.NoSuchObject(objectIdentifierArray);
            }

            if (enumerator.Current is NoSuchInstance) {
                return new VarBind.NoSuchInstance(objectIdentifierArray);
            }

            if (enumerator.Current is EndOfMibView) {
                return new VarBind.EndOfMibView(objectIdentifierArray);
            }
            
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns false for a missing Sequence or name, or when the value node is a NotSupported
        /// TLV or a constructed one (AbstractConstructorTlv). Any other value type returns true. It
        /// does not match the value against the types Create lists.
        /// </summary>
        public bool ValidateStructure(ITlvComponent i_tlvNode)
        {
            IEnumerator<ITlvComponent> enumerator = i_tlvNode.GetEnumerator();

            enumerator.MoveNext();

            if (enumerator.Current is Sequence) {
                enumerator.MoveNext();
            } else {
                return false;
            }

            if (enumerator.Current is ObjectIdentifier) {
                enumerator.MoveNext();
            } else {
                return false;
            }

            if (enumerator.Current is NotSupported)  return false;
            if (enumerator.Current is AbstractConstructorTlv)  return false;

            return true;
        }
        #endregion
    }
}
