using System.Linq;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.PelneNex.Protocol.Cpca.Resource
{
    /// <summary>
    /// ReserveService (operation 42, UDP): reserves the TCP endpoint of a service for one client.
    /// Request data: service handle 4. Reply data: TCP port 2.
    /// </summary>
    public class CpcaReserveService : CpcaPacket
    {
        public const ushort ID = 42;

        public CpcaReserveService()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint ObjectHandle { get; set; }

        public ushort Port { get; private set; }

        protected override void SetPacketMode() { Data = new CpcaUnsignedLong { Value = ObjectHandle }; }

        protected override void DecodeData(byte[] i_buffer, int i_start) { Port = (ushort)CpcaObject.GetUInt(i_buffer, i_start, 2); }
    }

    /// <summary>
    /// UnReserveService (operation 43, UDP): releases a reserved TCP port. Request data: port 2.
    /// </summary>
    public class CpcaUnReserveService : CpcaPacket
    {
        public const ushort ID = 43;

        public CpcaUnReserveService()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public ushort Port { get; set; }

        protected override void SetPacketMode() { Data = new CpcaUnsignedShort(Port); }
    }

    /// <summary>
    /// ResourceStart (operation 45, TCP): opens a new resource of a class in a container, as a
    /// user. Request data: container handle 4, class ID 2, user ID 4, password 4. Reply data: the
    /// new resource's handle 4.
    /// </summary>
    public class CpcaResourceStart : CpcaPacket
    {
        public const ushort ID = 45;

        public CpcaResourceStart()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint ObjectHandle { get; set; }

        public ushort ClassId { get; set; }

        public uint UserId { get; set; }

        public uint Password { get; set; }

        public uint ResourceHandle { get; private set; }

        protected override void SetPacketMode()
        {
            Data = new CpcaFields(new CpcaUnsignedLong { Value = ObjectHandle }, new CpcaUnsignedShort(ClassId),
                new CpcaUnsignedLong { Value = UserId }, new CpcaUnsignedLong { Value = Password });
        }

        protected override void DecodeData(byte[] i_buffer, int i_start) { ResourceHandle = CpcaObject.GetUInt(i_buffer, i_start, 4); }
    }

    /// <summary>
    /// SendResourceData (operation 47, TCP): the next part of the content of the open resource.
    /// Request data: user ID 4, password 4, content.
    /// </summary>
    public class CpcaSendResourceData : CpcaPacket
    {
        public const ushort ID = 47;

        public CpcaSendResourceData()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint UserId { get; set; }

        public uint Password { get; set; }

        public byte[] ResourceData { get; set; } = new byte[0];

        protected override void SetPacketMode()
        {
            Data = new CpcaFields(new CpcaUnsignedLong { Value = UserId }, new CpcaUnsignedLong { Value = Password }, new CpcaAny(ResourceData.ToArray()));
        }
    }

    /// <summary>
    /// ResourceEnd (operation 46, TCP): closes the open resource. Request data: user ID 4,
    /// password 4.
    /// </summary>
    public class CpcaResourceEnd : CpcaPacket
    {
        public const ushort ID = 46;

        public CpcaResourceEnd()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public uint UserId { get; set; }

        public uint Password { get; set; }

        protected override void SetPacketMode()
        {
            Data = new CpcaFields(new CpcaUnsignedLong { Value = UserId }, new CpcaUnsignedLong { Value = Password });
        }
    }
}
