using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca
{
    /// <summary>
    /// The operations that the ability check sends.
    /// </summary>
    public static class CpcaIdTypeMap
    {
        private static readonly IDictionary<ushort, Type> m_operationMap = CpcaPacketFactory.CreatePacketFactoryDictionary(
            new ushort[] { CpcaCheckUserPassword2.ID, CpcaGet2.ID, CpcaGetListElement.ID },
            new Type[] { typeof(CpcaCheckUserPassword2), typeof(CpcaGet2), typeof(CpcaGetListElement) });

        public static IDictionary<ushort, Type> OperationMap
        {
            get { return m_operationMap; }
        }
    }
}
