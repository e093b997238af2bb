/*
 * Encodes a GetNext request: the request id, error status and error index from AbstractPdu become
 * three integers inside a GetNextRequestPdu container, followed by a Sequence of the bindings'
 * TLVs.
 */
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu
{
    public class GetNextRequest : AbstractPdu
    {
        public GetNextRequest()
        {
        }

        public GetNextRequest(int i_requestId)
        : base(i_requestId)
        {
        }

        public GetNextRequest(int i_requestId, Constants.ErrorStatus i_errorStatus, int i_errorIndex, IList<AbstractVarBind> i_varBindList)
        : base(i_requestId, i_errorStatus, i_errorIndex, i_varBindList)
        {
        }

        public override object Clone()
        {
            // The copied list keeps later additions to either PDU apart; the binding objects
            // themselves are shared.
            return new GetNextRequest(RequestId, ErrorStatus, ErrorIndex, new List<AbstractVarBind>(GetVarBindList()));
        }

        public override ITlvComponent ToTlv()
        {
            GetNextRequestPdu pdu = new GetNextRequestPdu();

            Integer requestId = new Integer(RequestId);
            // The enum is written as its underlying int, so a request left with the default status
            // encodes 0.
            Integer errorStatus = new Integer((int)ErrorStatus);
            Integer errorIndex = new Integer(ErrorIndex);

            Sequence varBindList = new Sequence();
            AbstractVarBind[] varBindArray = GetVarBindList();

            pdu.Add(requestId);
            pdu.Add(errorStatus);
            pdu.Add(errorIndex);

            for (int index = 0; index < varBindArray.Length; index++)
            {
                // Bindings are encoded in list order; an empty list yields an empty Sequence.
                varBindList.Add(varBindArray[index].ToTlv());
            }

            pdu.Add(varBindList);

            return pdu;
        }
    }
}
