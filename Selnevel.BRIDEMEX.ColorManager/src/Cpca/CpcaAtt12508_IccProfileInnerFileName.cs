/*
 * Declares attribute 12508 as an 8-bit code-set string. The ID constant registered in
 * CpcaIdTypeMap must equal the AttributeId override.
 */
using System;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaAtt12508_IccProfileInnerFileName : CpcaAbsAttString8CodeSet
    {
        // Attribute Id : 12508
        new public const UInt16 ID = 12508;

        override public UInt16 AttributeId { get { return 12508; } }

        public CpcaAtt12508_IccProfileInnerFileName() { }

    }
}
