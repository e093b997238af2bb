/*
 * Holds attribute 12504 as an unsigned long, with the top byte exposed as MajorVersion and the
 * next byte as MinorVersion.
 */
using System;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaAtt12504_IccProfileVersionNumber : CpcaAbsAttUnsignedLong
    {
        // Attribute Id : 12504
        new public const UInt16 ID = 12504;

        override public UInt16 AttributeId { get { return 12504; } }

        public CpcaAtt12504_IccProfileVersionNumber() { }

        public UInt32 MajorVersion
        {
            get { return Value >> 24; }
            // Keeps the low 24 bits and places the low byte of the argument on top. For example,
            // Value 0x02100000 with MajorVersion set to 4 becomes 0x04100000.
            set { Value = (Value & 0xffffff) + ((value & 0xff) << 24); }
        }

        public UInt32 MinorVersion
        {
            get { return (Value & 0xff0000) >> 16; }
            // Clears bits 16 to 23 and inserts the argument's low byte there; higher bits of the
            // argument are dropped.
            set { Value = (Value & 0xff00ffff) + ((value & 0xff) << 16); }
        }
    }
}
