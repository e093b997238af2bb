/*
 * Base of every PDU type: it owns the variable-binding list and leaves TLV encoding and cloning to
 * each subclass, whose ToTlv output also drives the length query.
 */
using System;
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu
{
    public abstract class AbstractPdus : ITlvConvertable, ICloneable
    {
        protected IList<AbstractVarBind> m_varBindList = new List<AbstractVarBind>();

        protected AbstractPdus()
        {
        }

        public abstract ITlvComponent ToTlv();

        public abstract object Clone();

        public AbstractVarBind[] GetVarBindList()
        {
            // Returns a fresh array, so callers cannot add or remove bindings through it, though
            // the binding objects are shared.
            AbstractVarBind[] abstractVarBindArray = new AbstractVarBind[m_varBindList.Count];
            m_varBindList.CopyTo(abstractVarBindArray, 0);
            return abstractVarBindArray;
        }

        public int GetLentghInByteArray()
        {
            // The whole PDU is re-encoded on every call just to measure it.
            return ToTlv().GetLentghInByteArray();    
        }

        public void AddVarBind(AbstractVarBind i_varBind)
        {
            m_varBindList.Add(i_varBind);
        }
    }
}
