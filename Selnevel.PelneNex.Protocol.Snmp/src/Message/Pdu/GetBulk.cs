/*
 * Models the GetBulk request, which carries non-repeaters and max-repetitions counts in place of
 * error status and index, and keeps its own request id because it does not derive from
 * AbstractPdu. ToTlv writes the request id and both counts as integers into a GetBulkPdu
 * container, followed by one Sequence holding each binding's TLV in list order; Clone rebuilds the
 * object from the same values.
 */
using System;
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu
{
    public class GetBulk : AbstractPdus
    {
        private int m_requestId;

        private int m_nonRepeaters;

        private int m_maxRepititions;

        public GetBulk(int i_nonRepeaters, int i_maxRepititions)
        {
            Random random = new Random();
            // A non-negative random id, as in AbstractPdu; neither count is range-checked.
            m_requestId = random.Next();
            m_nonRepeaters = i_nonRepeaters;
            m_maxRepititions = i_maxRepititions;
        }

        public GetBulk(int i_requestId, int i_nonRepeaters, int i_maxRepititions)
        {
            m_requestId = i_requestId;
            m_nonRepeaters = i_nonRepeaters;
            m_maxRepititions = i_maxRepititions;
        }

        public GetBulk(int i_requestId, int i_nonRepeaters, int i_maxRepititions, IList<AbstractVarBind> i_varBindList)
        {
            m_requestId = i_requestId;
            m_nonRepeaters = i_nonRepeaters;
            m_maxRepititions = i_maxRepititions;
            // The caller's list object is kept, so bindings it adds later show up in this PDU too.
            m_varBindList = i_varBindList;
        }

        public int RequestId
        {
            get
            {
                return m_requestId;
            }
        }

        public int NonRepeaters
        {
            get
            {
                return m_nonRepeaters;
            }
        }

        public int MaxRepititions
        {
            get
            {
                return m_maxRepititions;
            }
        }

        public override object Clone()
        {
            // The new list keeps additions to one PDU out of the other, but both still reference
            // the same binding objects.
            return new GetBulk(m_requestId, m_nonRepeaters, m_maxRepititions, new List<AbstractVarBind>(GetVarBindList()));
        }

        public override ITlvComponent ToTlv()
        {
            GetBulkPdu pdu = new GetBulkPdu();

            Integer requestId = new Integer(RequestId);
            Integer nonRepeaters = new Integer(NonRepeaters);
            Integer maxRepititions = new Integer(MaxRepititions);

            Sequence varBindList = new Sequence();
            AbstractVarBind[] varBindArray = GetVarBindList();

            // The add order fixes the field order in the encoding, and the binding Sequence must
            // be added last.
            pdu.Add(requestId);
            pdu.Add(nonRepeaters);
            pdu.Add(maxRepititions);

            for (int index = 0; index < varBindArray.Length; index++)
            {
                varBindList.Add(varBindArray[index].ToTlv());
            }

            pdu.Add(varBindList);

            return pdu;
        }
    }
}
