using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Cpca.Data
{
    /// <summary>
    /// An ID with a support byte: 1 when supported (its other bits tell how), 2 when not.
    /// </summary>
    public abstract class CpcaStructObjectSupport : CpcaStructure
    {
        protected const byte READY = 0x01;
        protected const byte NOT_READY = 0x02;

        protected abstract CpcaUnsignedByte CpcaSupport { get; }

        public bool Support
        {
            get { return READY == CpcaSupport.Value; }
            set { CpcaSupport.Value = value ? READY : NOT_READY; }
        }
    }

    /// <summary>
    /// Two-byte ID and its support byte.
    /// </summary>
    public class CpcaStructUnsignedShortSupport : CpcaStructObjectSupport
    {
        private static readonly string[] m_names = { "Id", "Support" };
        private readonly CpcaObject[] m_objects = { new CpcaUnsignedShort(), new CpcaUnsignedByte(READY) };

        public ushort Id { get { return ((CpcaUnsignedShort)m_objects[0]).Value; } }

        protected override CpcaUnsignedByte CpcaSupport { get { return (CpcaUnsignedByte)m_objects[1]; } }

        protected override IList<string> Names { get { return m_names; } }

        protected override IList<CpcaObject> Objects { get { return m_objects; } }
    }

    /// <summary>
    /// One-byte ID and its support byte.
    /// </summary>
    public class CpcaStructUnsignedByteSupport : CpcaStructObjectSupport
    {
        private static readonly string[] m_names = { "Id", "Support" };
        private readonly CpcaObject[] m_objects = { new CpcaUnsignedByte(), new CpcaUnsignedByte(READY) };

        public byte Id { get { return ((CpcaUnsignedByte)m_objects[0]).Value; } }

        protected override CpcaUnsignedByte CpcaSupport { get { return (CpcaUnsignedByte)m_objects[1]; } }

        protected override IList<string> Names { get { return m_names; } }

        protected override IList<CpcaObject> Objects { get { return m_objects; } }
    }
}
