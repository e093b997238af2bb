/*
 * Declares attribute 12506 as an unsigned byte. CpcaIdTypeMap registers it under ID, so that
 * constant and AttributeId must stay equal.
 */
using System;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaAtt12506_IccProfileColorSpaceOfData : CpcaAbsAttUnsignedByte
    {
        // Attribute Id : 12506
        new public const UInt16 ID = 12506;

        override public UInt16 AttributeId { get { return 12506; } }

        public CpcaAtt12506_IccProfileColorSpaceOfData() { }

    }
}
