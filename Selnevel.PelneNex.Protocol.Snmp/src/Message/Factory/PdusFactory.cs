/*
 * Turns a decoded PDU node from the TLV tree into a typed PDU object. Create reads the node's own
 * type and sends traps to createTrapPdu, bulk requests to createGetBulkPdu and every other listed
 * type to createPdu. Each builder opens a fresh enumerator on the node, steps past the node to its
 * children and reads the fixed header fields in order. It then hands the remaining var-bind list
 * node to createVarBindList, which calls VarBindFactory for each entry. A node of an unexpected
 * type raises StructureException.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using IpAddress = Selnevel.PelneNex.Protocol.Snmp.Tlv.IpAddress;
using ObjectIdentifier = Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier;
using TimeTicks = Selnevel.PelneNex.Protocol.Snmp.Tlv.TimeTicks;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    public class PdusFactory
    {
        #region Public method
        /// <summary>
        /// The first MoveNext yields i_tlvPdusNode itself; createPduInstance tests the same types
        /// on the node directly. A node matching none of the listed PDU types throws
        /// StructureException.
        /// </summary>
        public AbstractPdus Create(ITlvComponent i_tlvPdusNode)
        {
            IEnumerator<ITlvComponent> enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();

            if (enumerator.Current is GetResponsePdu)  return createPdu(i_tlvPdusNode);
            if (enumerator.Current is GetRequestPdu)  return createPdu(i_tlvPdusNode);
            if (enumerator.Current is GetNextRequestPdu)  return createPdu(i_tlvPdusNode);
            if (enumerator.Current is SetRequestPdu)  return createPdu(i_tlvPdusNode);
            if (enumerator.Current is TrapPdu)  return createTrapPdu(i_tlvPdusNode);
            if (enumerator.Current is InformRequestPdu)  return createPdu(i_tlvPdusNode);
            if (enumerator.Current is ReportPdu)  return createPdu(i_tlvPdusNode);
            if (enumerator.Current is SNMPv2TrapPdu)  return createPdu(i_tlvPdusNode);
            if (enumerator.Current is GetBulkPdu)  return createGetBulkPdu(i_tlvPdusNode);

            throw new StructureException();
        }

        /// <summary>
        /// Reports whether Create succeeds. The built object is discarded, and any exception, not
        /// only StructureException, yields false.
        /// </summary>
        public bool ValidateStructure(ITlvComponent i_tlvPdusNode)
        {
            try {
                this.Create(i_tlvPdusNode);
                return true;
            } catch  {
                return false;
            }
        }
        #endregion

        #region Private method
        /// <summary>
        /// Shared layout of the non-bulk, non-trap PDUs: request-id, error-status and error-index,
        /// each of which must be an Integer, followed by the var-bind list. The two MoveNext calls
        /// move from the PDU node onto its first child. The values go to createPduInstance, which
        /// picks the concrete class from the node type.
        /// </summary>
        private AbstractPdus createPdu(ITlvComponent i_tlvPdusNode)
        {
            IEnumerator<ITlvComponent> enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();
            enumerator.MoveNext();

            int requestId = 0;
            if (enumerator.Current is Integer) {
                requestId = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            int errorStatus = 0;
            if (enumerator.Current is Integer) {
                errorStatus = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            int errorIndex = 0;
            if (enumerator.Current is Integer) {
                errorIndex = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            List<AbstractVarBind> varBindList = this.createVarBindList(enumerator.Current);

            // Casting to ErrorStatus does not check the value, so an error-status outside the
            // enum's named members passes through as a plain number.
            return this.createPduInstance(i_tlvPdusNode, requestId, (Constants.ErrorStatus) errorStatus, errorIndex, varBindList);
        }

        /// <summary>
        /// Same walk as createPdu, except the second and third Integers are read as non-repeaters
        /// and max-repetitions instead of error-status and error-index. A GetBulk is built
        /// directly.
        /// </summary>
        private AbstractPdus createGetBulkPdu(ITlvComponent i_tlvPdusNode)
        {
            IEnumerator<ITlvComponent> enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();
            enumerator.MoveNext();

            int requestId = 0;
            if (enumerator.Current is Integer) {
                requestId = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            int nonRepeaters = 0;
            if (enumerator.Current is Integer) {
                nonRepeaters = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            int maxRepetitions = 0;
            if (enumerator.Current is Integer) {
                maxRepetitions = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            List<AbstractVarBind> varBindList = this.createVarBindList(enumerator.Current);

            return new GetBulk(requestId, nonRepeaters, maxRepetitions, varBindList);
        }

        /// <summary>
        /// Trap layout: enterprise ObjectIdentifier, agent IpAddress, generic and specific trap
        /// Integers, and a TimeTicks time stamp, then the var-bind list. The first element of the
        /// wrong type throws StructureException.
        /// </summary>
        private AbstractPdus createTrapPdu(ITlvComponent i_tlvPdusNode)
        {
            IEnumerator<ITlvComponent> enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();
            enumerator.MoveNext();

            uint[] enterprise = null;
            if (enumerator.Current is ObjectIdentifier) {
                enterprise = (enumerator.Current as ObjectIdentifier).ValueArray;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            byte[] agentAddr = null;
            if (enumerator.Current is IpAddress) {
                agentAddr = (enumerator.Current as IpAddress).ValueArray;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            int genericTrap = 0;
            if (enumerator.Current is Integer) {
                genericTrap = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            int specificTrap = 0;
            if (enumerator.Current is Integer) {
                specificTrap = (enumerator.Current as Integer).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            uint timeStamp = 0;
            if (enumerator.Current is TimeTicks) {
                timeStamp = (enumerator.Current as TimeTicks).Value;
                enumerator.MoveNext();
            } else {
                throw new StructureException();
            }

            List<AbstractVarBind> varBindList = this.createVarBindList(enumerator.Current);

            // As with error-status, the generic-trap cast accepts any integer value.
            return new Trap(enterprise, agentAddr, (Constants.GenericTrap) genericTrap, specificTrap, timeStamp, varBindList);
        }

        /// <summary>
        /// The list node must be a Sequence. A loop hands the current node to VarBindFactory.Create
        /// and continues while SkipChildren returns true, so the enumerator must be a
        /// DepthFirstOrder. If no node follows the Sequence, the result is an empty list. An entry
        /// that VarBindFactory rejects throws out of this method.
        /// </summary>
        private List<AbstractVarBind> createVarBindList(ITlvComponent i_tlvVarBindListNode)
        {
            IEnumerator<ITlvComponent> enumerator = i_tlvVarBindListNode.GetEnumerator();

            enumerator.MoveNext();

            List<AbstractVarBind> varBindList = new List<AbstractVarBind>();
            if (enumerator.Current is Sequence) {
                VarBindFactory varBindFactory = new VarBindFactory();
                if (enumerator.MoveNext()) {
                    do {   
                        varBindList.Add(varBindFactory.Create(enumerator.Current));
                    } while ((enumerator as DepthFirstOrder).SkipChildren());
                }
            } else {
                throw new StructureException();
            }

            return varBindList;
        }

        private AbstractPdu createPduInstance(ITlvComponent i_tlvPduNode, int i_requestId, Constants.ErrorStatus i_errorStatus, int i_errorIndex, IList<AbstractVarBind> i_varBindList)
        {
            if (i_tlvPduNode is GetResponsePdu)  return new GetResponse(i_requestId, i_errorStatus, i_errorIndex, i_varBindList);
            if (i_tlvPduNode is GetRequestPdu)  return new GetRequest(i_requestId, i_errorStatus, i_errorIndex, i_varBindList);
            if (i_tlvPduNode is GetNextRequestPdu)  return new GetNextRequest(i_requestId, i_errorStatus, i_errorIndex, i_varBindList);
            if (i_tlvPduNode is SetRequestPdu)  return new SetRequest(i_requestId, i_errorStatus, i_errorIndex, i_varBindList);
            // Trap and GetBulk have their own field layouts, and Create sends them to their own
            // builders, so reaching either here throws ArgumentException.
            if (i_tlvPduNode is TrapPdu)  throw new ArgumentException();
            if (i_tlvPduNode is InformRequestPdu)  return new InformRequest(i_requestId, i_errorStatus, i_errorIndex, i_varBindList);
            if (i_tlvPduNode is ReportPdu)  return new Report(i_requestId, i_errorStatus, i_errorIndex, i_varBindList);
            if (i_tlvPduNode is SNMPv2TrapPdu)  return new SNMPv2Trap(i_requestId, i_errorStatus, i_errorIndex, i_varBindList);
            if (i_tlvPduNode is GetBulkPdu)  throw new ArgumentException();

            throw new StructureException();
        }
        #endregion
    }
}
