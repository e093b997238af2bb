/*
 * Holds static lookup tables that map numeric CPCA ids to the classes that handle them, here
 * operation id 103 to CpcaGetListElement and attribute id 1088 to CpcaAtt01088_ServiceModeCounter.
 * Each table is built once by the matching factory helper from a pair of parallel arrays and
 * returned through a read-only property.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader
{
    public class CpcaIdTypeMap
    {
        private static ushort[] m_OperationIds = {  103,
                                                };

        private static Type[] m_OperationTypes = {  typeof(CpcaGetListElement),
                                                };

        /// <summary>
        /// Static field initializers run in text order, so the two arrays must stay declared above
        /// this line or the factory would receive null.
        /// </summary>
        private static readonly IDictionary<ushort, Type> m_OperationMap = CpcaPacketFactory.CreatePacketFactoryDictionary(m_OperationIds, m_OperationTypes);

        public static IDictionary<ushort, Type> OperationMap
        {
            get { return CpcaIdTypeMap.m_OperationMap; }
        }

        /// <summary>
        /// Each id sits at the same index as its type in m_AttributeTypes, so a new entry goes at
        /// the same position in both arrays.
        /// </summary>
        private static ushort[] m_AttributeIds = {
                                              1088,
                                          };

        private static Type[] m_AttributeTypes = {
            typeof(CpcaAtt01088_ServiceModeCounter),
        };

        /// <summary>
        /// Also depends on m_AttributeIds and m_AttributeTypes being initialized earlier in text
        /// order.
        /// </summary>
        private static readonly IDictionary<ushort, Type> m_AttributeMap = CpcaAttributeFactory.CreateAttributeFactoryDictionary(m_AttributeIds, m_AttributeTypes);

        public static IDictionary<ushort, Type> AttributeMap
        {
            get
            {
                return m_AttributeMap;
            }
        }
    }
}
