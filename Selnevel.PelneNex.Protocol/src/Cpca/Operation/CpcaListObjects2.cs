using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.PelneNex.Protocol.Cpca.Operation
{
    /// <summary>
    /// ListObjects2 (operation 114): the handles of the objects of one class in a container.
    /// Request data: container handle 4, class ID 2. Reply data: list16 of 4-byte handles.
    /// </summary>
    public class CpcaListObjects2 : CpcaPacket
    {
        public const ushort ID = 114;

        private readonly CpcaList16 m_handles = new CpcaList16(typeof(CpcaUnsignedLong));

        public CpcaListObjects2()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint ObjectHandle { get; set; }

        public ushort ClassId { get; set; }

        public IEnumerable<uint> Handles { get { return Enumerable.Range(0, m_handles.Count).Select(i => ((CpcaUnsignedLong)m_handles[i]).Value); } }

        protected override void SetPacketMode()
        {
            Data = new CpcaFields(new CpcaUnsignedLong { Value = ObjectHandle }, new CpcaUnsignedShort(ClassId));
        }

        protected override void DecodeData(byte[] i_buffer, int i_start) { m_handles.Decode(i_buffer, i_start); }
    }

    /// <summary>
    /// DeleteFiles (operation 95): deletes the objects of a list. Request data: list16 of
    /// 4-byte handles. The reply has no data.
    /// </summary>
    public class CpcaDeleteFiles : CpcaPacket
    {
        public const ushort ID = 95;

        private readonly CpcaList16 m_handles = new CpcaList16(typeof(CpcaUnsignedLong));

        public CpcaDeleteFiles()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public void AddObjectHandle(uint i_handle) { m_handles.Add(new CpcaUnsignedLong { Value = i_handle }); }

        protected override void SetPacketMode() { Data = m_handles; }
    }
}
