/*
 * Declares attribute 12511 as an 8-bit code-set string. ID is the key in CpcaIdTypeMap and has to
 * match AttributeId.
 */
using System;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaAtt12511_IccProfileCopyright : CpcaAbsAttString8CodeSet
    {
        // Attribute Id : 12511
        new public const UInt16 ID = 12511;

        override public UInt16 AttributeId { get { return 12511; } }

        public CpcaAtt12511_IccProfileCopyright() { }

    }
}
