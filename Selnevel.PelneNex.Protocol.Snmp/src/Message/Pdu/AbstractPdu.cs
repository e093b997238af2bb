/*
 * Stores the request id, error status and error index that every PDU kind built on it encodes as
 * the three integers in front of its variable bindings. Subclasses read them through the read-only
 * properties when they encode and clone.
 */
using System;
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu
{
    public abstract class AbstractPdu : AbstractPdus
    {
        private int m_requestId;

        private Constants.ErrorStatus m_errorStatus;

        private int m_errorIndex;

        public AbstractPdu()
        {
            Random random = new Random();
            // Next() returns a non-negative value, so a generated request id is never negative;
            // error status and index stay at their default zero values.
            m_requestId = random.Next();
        }

        public AbstractPdu(int i_requestId)
        {
            m_requestId = i_requestId;
        }

        public AbstractPdu(int i_requestId, Constants.ErrorStatus i_errorStatus, int i_errorIndex, IList<AbstractVarBind> i_varBindList)
        {
            m_requestId = i_requestId;
            m_errorStatus = i_errorStatus;
            m_errorIndex = i_errorIndex;
            // The caller's list object itself is kept, so bindings the caller adds later appear in
            // this PDU as well.
            m_varBindList = i_varBindList;
        }

        public int RequestId
        {
            get
            {
                return m_requestId;
            }
        }

        public Constants.ErrorStatus ErrorStatus
        {
            get
            {
                return m_errorStatus;
            }
        }

        public int ErrorIndex
        {
            get
            {
                return m_errorIndex;
            }
        }
    }
}
