/*
 * Represents the response PDU; error status and error index are supplied through the four-argument
 * constructor, and ToTlv writes them after the request id inside a GetResponsePdu container, ahead
 * of a Sequence of binding TLVs.
 */
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu
{
    public class GetResponse : AbstractPdu
    {
        public GetResponse()
        {
        }

        public GetResponse(int i_requestId)
        : base(i_requestId)
        {
        }

        public GetResponse(int i_requestId, Constants.ErrorStatus i_errorStatus, int i_errorIndex, IList<AbstractVarBind> i_varBindList)
        : base(i_requestId, i_errorStatus, i_errorIndex, i_varBindList)
        {
        }

        public override object Clone()
        {
            // A new list holds the same bindings, so the clone's list can grow independently.
            return new GetResponse(RequestId, ErrorStatus, ErrorIndex, new List<AbstractVarBind>(GetVarBindList()));
        }

        public override ITlvComponent ToTlv()
        {
            GetResponsePdu pdu = new GetResponsePdu();

            Integer requestId = new Integer(RequestId);
            // The status is written as its numeric enum value and the error index unchanged.
            Integer errorStatus = new Integer((int)ErrorStatus);
            Integer errorIndex = new Integer(ErrorIndex);

            Sequence varBindList = new Sequence();
            AbstractVarBind[] varBindArray = GetVarBindList();

            pdu.Add(requestId);
            pdu.Add(errorStatus);
            pdu.Add(errorIndex);

            // Sequence order follows the order of AddVarBind calls or of the list given to the
            // constructor.
            for (int index = 0; index < varBindArray.Length; index++)
            {
                varBindList.Add(varBindArray[index].ToTlv());
            }

            pdu.Add(varBindList);

            return pdu;
        }
    }
}
