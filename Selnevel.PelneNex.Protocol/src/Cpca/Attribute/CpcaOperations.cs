using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.PelneNex.Protocol.Cpca.Attribute
{
    /// <summary>
    /// Get2 (operation 102): reads attributes of objects.
    /// Request data: handles (list16 of 4-byte handles), attribute IDs (list16 of 2-byte IDs).
    /// Reply data: object count 2, then per object: handle 4, attribute count 2, then per
    /// attribute: ID 2, value length 2, value. Attributes the object lacks are left out.
    /// </summary>
    public class CpcaGet2 : CpcaPacket
    {
        public const ushort ID = 102;

        private readonly CpcaList16 m_handles = new CpcaList16(typeof(CpcaUnsignedLong));
        private readonly CpcaList16 m_attributeIds = new CpcaList16(typeof(CpcaUnsignedShort));
        private byte[] m_reply = new byte[0];
        private int m_replyStart;

        public CpcaGet2()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public void AddObjectHandle(uint i_handle) { m_handles.Add(new CpcaUnsignedLong { Value = i_handle }); }

        public void AddAttributeId(ushort i_id) { m_attributeIds.Add(new CpcaUnsignedShort(i_id)); }

        protected override void SetPacketMode() { Data = new CpcaFields(m_handles, m_attributeIds); }

        protected override void DecodeData(byte[] i_buffer, int i_start)
        {
            m_reply = i_buffer;
            m_replyStart = i_start;
        }

        /// <summary>
        /// The attributes of each object in the reply, typed by the map; attributes the map lacks
        /// are skipped.
        /// </summary>
        public IDictionary<uint, IDictionary<ushort, CpcaAttribute>> ToDictionary(IDictionary<ushort, Type> i_attributeMap)
        {
            var objects = new Dictionary<uint, IDictionary<ushort, CpcaAttribute>>();
            int pos = m_replyStart;
            int objectCount = m_reply.Length == 0 ? 0 : (int)CpcaObject.GetUInt(m_reply, pos, 2);
            for (pos += 2; objects.Count < objectCount;)
            {
                uint handle = CpcaObject.GetUInt(m_reply, pos, 4);
                int count = (int)CpcaObject.GetUInt(m_reply, pos + 4, 2);
                var attributes = new Dictionary<ushort, CpcaAttribute>();
                for (pos += 6; count-- > 0; pos += 4 + (int)CpcaObject.GetUInt(m_reply, pos + 2, 2))
                {
                    ushort id = (ushort)CpcaObject.GetUInt(m_reply, pos, 2);
                    if (i_attributeMap.ContainsKey(id))
                    {
                        attributes[id] = CpcaAttributeFactory.Create(i_attributeMap, id);
                        attributes[id].Decode(m_reply, pos + 4);
                    }
                }
                objects[handle] = attributes;
            }
            return objects;
        }
    }

    /// <summary>
    /// Set2 (operation 105): writes one attribute of an object.
    /// Request data: handle 4, attribute ID 2, value length 2, value. The reply has no data.
    /// </summary>
    public class CpcaSet2 : CpcaPacket
    {
        public const ushort ID = 105;

        public CpcaSet2()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint ObjectHandle { get; set; }

        public CpcaAttribute Attribute { get; set; }

        protected override void SetPacketMode()
        {
            byte[] value = Attribute.ToBytes();
            Data = new CpcaFields(
                new CpcaUnsignedLong { Value = ObjectHandle },
                new CpcaUnsignedShort(Attribute.AttributeId),
                new CpcaUnsignedShort((ushort)value.Length),
                new CpcaAny(value));
        }
    }

    /// <summary>
    /// Delete (operation 11): deletes an object. Request data: handle 4. The reply has no data.
    /// </summary>
    public class CpcaDelete : CpcaPacket
    {
        public const ushort ID = 11;

        public CpcaDelete()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint ObjectHandle { get; set; }

        protected override void SetPacketMode() { Data = new CpcaUnsignedLong { Value = ObjectHandle }; }
    }

    /// <summary>
    /// AcquireResource (operation 49): reads a resource's content over TCP. Request data:
    /// handle 4. The content comes in one or more replies, each holding the next part of it.
    /// </summary>
    public class CpcaAcquireResource : CpcaPacket
    {
        public const ushort ID = 49;

        public CpcaAcquireResource()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint ObjectHandle { get; set; }

        /// <summary>
        /// The part of the content that this reply holds.
        /// </summary>
        public byte[] ResourceData { get; private set; } = new byte[0];

        protected override void SetPacketMode() { Data = new CpcaUnsignedLong { Value = ObjectHandle }; }

        protected override void DecodeData(byte[] i_buffer, int i_start) { ResourceData = i_buffer.Skip(i_start).ToArray(); }
    }
}
