/*
 * Builds the Get request PDU, writing request id, error status and error index as integers into a
 * GetRequestPdu container and then one Sequence holding every binding's TLV.
 */
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu
{
    public class GetRequest : AbstractPdu
    {
        public GetRequest()
        {
        }

        public GetRequest(int i_requestId)
        : base(i_requestId)
        {
        }

        public GetRequest(int i_requestId, Constants.ErrorStatus i_errorStatus, int i_errorIndex, IList<AbstractVarBind> i_varBindList)
        : base(i_requestId, i_errorStatus, i_errorIndex, i_varBindList)
        {
        }

        public override object Clone()
        {
            // The clone gets its own list, so adding a binding to the copy leaves this one
            // unchanged, while the binding instances stay shared.
            return new GetRequest(RequestId, ErrorStatus, ErrorIndex, new List<AbstractVarBind>(GetVarBindList()));
        }

        public override ITlvComponent ToTlv()
        {
            GetRequestPdu pdu = new GetRequestPdu();

            Integer requestId = new Integer(RequestId);
            // ErrorStatus is cast to int before encoding; the parameterless and id-only
            // constructors leave it at the enum's default value, which encodes as 0.
            Integer errorStatus = new Integer((int)ErrorStatus);
            Integer errorIndex = new Integer(ErrorIndex);

            Sequence varBindList = new Sequence();
            AbstractVarBind[] varBindArray = GetVarBindList();

            pdu.Add(requestId);
            pdu.Add(errorStatus);
            pdu.Add(errorIndex);

            for (int index = 0; index < varBindArray.Length; index++)
            {
                varBindList.Add(varBindArray[index].ToTlv());
            }

            // Added after the three integers so the bindings sit last in the PDU.
            pdu.Add(varBindList);

            return pdu;
        }
    }
}
