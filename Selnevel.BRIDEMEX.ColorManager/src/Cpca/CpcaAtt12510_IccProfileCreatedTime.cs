/*
 * Declares attribute 12510 as a date-time value. CpcaIdTypeMap registers the class under ID, which
 * must equal AttributeId.
 */
using System;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaAtt12510_IccProfileCreatedTime : CpcaAbsAttDateTime
    {
        // Attribute Id : 12510
        new public const UInt16 ID = 12510;

        override public UInt16 AttributeId { get { return 12510; } }

        public CpcaAtt12510_IccProfileCreatedTime() { }

    }
}
