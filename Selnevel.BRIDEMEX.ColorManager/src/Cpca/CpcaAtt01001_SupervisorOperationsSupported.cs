/*
 * Declares attribute 1001 as an unsigned-short support list; CpcaIdTypeMap registers the class
 * under its ID constant, so ID and AttributeId must carry the same number.
 */
using System;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaAtt01001_SupervisorOperationsSupported : CpcaAbsAttUnsignedShortSupportList16
    {
        // Attribute Id : 1001
        new public const UInt16 ID = 1001;

        override public UInt16 AttributeId { get { return 1001; } }

        public CpcaAtt01001_SupervisorOperationsSupported() { }

    }
}
