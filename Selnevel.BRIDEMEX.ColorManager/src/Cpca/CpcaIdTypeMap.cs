/*
 * Builds two static lookup tables from id numbers to .NET types, one for operations and one for
 * attributes. Each table comes from a pair of parallel arrays handed to a factory helper. Static
 * fields initialize in textual order, so the arrays must stay declared above the dictionaries
 * built from them; moved below, they would still be null at that point.
 */
using System;
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaIdTypeMap
    {
        /// <summary>
        /// Pairs with m_OperationTypes by position, so 49 at index 0 goes with CpcaAcquireResource;
        /// both arrays hold seven entries.
        /// </summary>
        readonly static private UInt16[] m_OperationIds =
                new ushort[]
                { 49, 11, 95, 102, 103, 114, 105 };

        readonly static private Type[] m_OperationTypes =
                new Type[]
                { 
			typeof( CpcaAcquireResource ), 
			typeof( CpcaDelete ), 
			typeof( CpcaDeleteFiles ), 
			typeof( CpcaGet2 ), 
			typeof( CpcaGetListElement ), 
			typeof( CpcaListObjects2 ), 
			typeof( CpcaSet2 )   };	

	    /// <summary>
	    /// Built once when the class is first used and shared by every caller of OperationMap.
	    /// </summary>
	    static private readonly IDictionary<UInt16, Type> 
			m_OperationMap = CpcaPacketFactory
								.CreatePacketFactoryDictionary( 
									m_OperationIds, 
									m_OperationTypes );

        /// <summary>
        /// Returns the shared dictionary instance itself, so any change made through it is seen by
        /// all callers.
        /// </summary>
        public static IDictionary<UInt16, Type> OperationMap
        {
            get { return m_OperationMap; }
        }

        /// <summary>
        /// The first eight ids are literals and the rest come from the classes' ID constants. The
        /// order is not sorted (180 sits fifth), so an id added here needs its type at the same
        /// index in m_AttributeTypes; both arrays hold twenty entries.
        /// </summary>
        readonly static private UInt16[] m_AttributeIds =
                new ushort[]
                { 169, 178, 216, 217, 180, 268, 287, 288, CpcaAtt01001_SupervisorOperationsSupported.ID, CpcaAtt01049_RegisteredUsersWithPassword.ID, CpcaAtt12502_IccProfileName.ID, CpcaAtt12503_IccProfileManufacturerName.ID, CpcaAtt12504_IccProfileVersionNumber.ID, CpcaAtt12505_IccProfileClass.ID, CpcaAtt12506_IccProfileColorSpaceOfData.ID, CpcaAtt12507_IccProfileUse.ID, CpcaAtt12508_IccProfileInnerFileName.ID, CpcaAtt12510_IccProfileCreatedTime.ID, CpcaAtt12511_IccProfileCopyright.ID, CpcaAtt12513_IccProfileUseSupported.ID };

        readonly static private Type[] m_AttributeTypes =
                new Type[]
                { 
			typeof( CpcaAtt00169_ResourceAttributesSupported ), 
			typeof( CpcaAtt00178_ResourceCharacteristic ), 
			typeof( CpcaAtt00216_OperationsSupportedForResourceService ), 
			typeof( CpcaAtt00217_OperationsSupportedForResource ), 
			typeof( CpcaAtt00180_ResourceTimeStamp ), 
			typeof( CpcaAtt00268_ResourceDefaultFlag ), 
			typeof( CpcaAtt00287_ResoruceGroupName ), 
			typeof( CpcaAtt00288_ResourceNameSwitchFlag ), 
			typeof( CpcaAtt01001_SupervisorOperationsSupported ), 
			typeof( CpcaAtt01049_RegisteredUsersWithPassword ), 
			typeof( CpcaAtt12502_IccProfileName ), 
			typeof( CpcaAtt12503_IccProfileManufacturerName ), 
			typeof( CpcaAtt12504_IccProfileVersionNumber ), 
			typeof( CpcaAtt12505_IccProfileClass ), 
			typeof( CpcaAtt12506_IccProfileColorSpaceOfData ), 
			typeof( CpcaAtt12507_IccProfileUse ), 
			typeof( CpcaAtt12508_IccProfileInnerFileName ), 
			typeof( CpcaAtt12510_IccProfileCreatedTime ), 
			typeof( CpcaAtt12511_IccProfileCopyright ), 
			typeof( CpcaAtt12513_IccProfileUseSupported )                      };

	    /// <summary>
	    /// Like the operation map, built once from the two parallel attribute arrays and handed out
	    /// as the same instance.
	    /// </summary>
	    static private readonly IDictionary<UInt16, Type> 
			m_AttributeMap = CpcaAttributeFactory
								.CreateAttributeFactoryDictionary( 
									m_AttributeIds, 
									m_AttributeTypes );

        public static IDictionary<UInt16, Type> AttributeMap
        {
            get { return m_AttributeMap; }
        }

    }
}
