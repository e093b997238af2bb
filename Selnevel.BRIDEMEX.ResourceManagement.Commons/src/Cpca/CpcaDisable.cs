using System;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca
{
    /// <summary>
    /// CpcaDisable control packet class.
    /// </summary>
    public class CpcaDisable : CpcaPacket
    {
        /// <summary>
        /// Control packet ID.
        /// </summary>
        public const ushort ID = 0x27;

        /// <summary>
        /// Object Handle to send.
        /// </summary>
        private CpcaUnsignedLong m_objectHandle = new CpcaUnsignedLong();
        
        /// <summary>
        /// Initializes a new instance of the CpcaDisable class.
        /// </summary>
        public CpcaDisable()
        {
            // Differs from CpcaEnable only in its id, 0x27 against 0x26.
            OperationId = ID;
            // Asks the device for a reply, so the sender can check the status.
            FlagRequestReply = true;
            // The payload is only the four-byte handle, so ObjectHandle must be set before
            // sending.
            Data = m_objectHandle;
        }

        /// <summary>
        /// Nothing to do.
        /// </summary>
        protected override void SetPacketMode()
        {
        }

        /// <summary>
        /// Gets/Sets the object handle.
        /// </summary>
        public uint ObjectHandle
        {
            get { return m_objectHandle.Value; }
            set { m_objectHandle.Value = value; }
        }
    }
}
