/*
 * Declares attribute 1049 as a list of user id, password and type records. CpcaIdTypeMap registers
 * the class by its ID, which must equal AttributeId.
 */
using System;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaAtt01049_RegisteredUsersWithPassword : CpcaAbsAttUserIdPasswordTypeList16
    {
        // Attribute Id : 1049
        new public const UInt16 ID = 1049;

        override public UInt16 AttributeId { get { return 1049; } }

        public CpcaAtt01049_RegisteredUsersWithPassword() { }

    }
}
