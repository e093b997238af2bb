using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Operation;

namespace Selnevel.PelneNex.Protocol.Cpca.Attribute
{
    /// <summary>
    /// GetListElement (operation 103): reads the elements of a list attribute from a start index,
    /// at most SeparationSize bytes of them per reply.
    /// Request data: object handle 4, attribute ID 2, start index 2, separation size 2.
    /// Reply data: attribute ID 2, index after the last element sent 2, then the attribute value
    /// holding the elements sent.
    /// </summary>
    public class CpcaGetListElement : CpcaAbsOpContinuable
    {
        public const ushort ID = 103;

        private ushort m_startIndex;

        public CpcaGetListElement()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint ObjectHandle { get; set; }

        public ushort AttributeId { get; set; }

        public ushort SeparationSize { get; set; }

        public IDictionary<ushort, Type> AttributeMap { get; set; }

        /// <summary>
        /// The attribute a reply carries, typed by AttributeMap.
        /// </summary>
        public CpcaAttribute Attribute { get; private set; }

        protected override void SetPacketMode()
        {
            Data = new CpcaFields(
                new CpcaUnsignedLong { Value = ObjectHandle },
                new CpcaUnsignedShort(AttributeId),
                new CpcaUnsignedShort(m_startIndex),
                new CpcaUnsignedShort(SeparationSize));
        }

        protected override void TakeOver(Packet.CpcaPacket i_request)
        {
            var request = (CpcaGetListElement)i_request;
            ObjectHandle = request.ObjectHandle;
            SeparationSize = request.SeparationSize;
            AttributeMap = request.AttributeMap;
        }

        protected override void DecodeData(byte[] i_buffer, int i_start)
        {
            AttributeId = (ushort)CpcaObject.GetUInt(i_buffer, i_start, 2);
            m_startIndex = (ushort)CpcaObject.GetUInt(i_buffer, i_start + 2, 2);
            Attribute = CpcaAttributeFactory.Create(AttributeMap, AttributeId);
            Attribute.Decode(i_buffer, i_start + 4);
        }

        protected override void ContinueFrom(CpcaAbsOpContinuable i_response)
        {
            m_startIndex = ((CpcaGetListElement)i_response).m_startIndex;
        }
    }
}
