/*
 * Defines a two-field record, UseOriginal and UseGroup, each an unsigned long. The field names in
 * m_names line up by position with the value objects in m_objects, and the typed properties reach
 * the objects through the base indexer by name.
 */
using System;
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;


#warning CpcaComplexAttributeAutoGenerator, CpcaAutoGenerator does not support structs within structs
namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public class CpcaStructResourceNameSwitchFlag : CpcaStructure        
    {
        /// <summary>
        /// Per-instance storage, so each record owns its own value objects; the order must match
        /// m_names.
        /// </summary>
        readonly CpcaObject[] m_objects = new CpcaObject[] 
	{
		new CpcaUnsignedLong() ,
		new CpcaUnsignedLong() ,
        };
 
        /// <summary>
        /// Shared across instances; the constants it references are compile-time values, so
        /// declaring them further down is fine.
        /// </summary>
        static readonly string[] m_names = new String [] 
        { 
            	USE_ORIGINAL ,
		USE_GROUP 
        };

        public const String USE_ORIGINAL = "UseOriginal";
        public UInt32 UseOriginal
        {
            // If the object looked up is not a CpcaUnsignedLong, the 'as' cast gives null and
            // reading Value throws NullReferenceException.
            get { return (this[USE_ORIGINAL] as CpcaUnsignedLong).Value; }
            set { (this[USE_ORIGINAL] as CpcaUnsignedLong).Value = value; }
        }
        public const String USE_GROUP = "UseGroup";
        public UInt32 UseGroup
        {
            get { return (this[USE_GROUP] as CpcaUnsignedLong).Value; }
            set { (this[USE_GROUP] as CpcaUnsignedLong).Value = value; }
        }

        override protected IList<String> Names
        {
            get { return m_names; }
        }

        override protected IList<CpcaObject> Objects
        {
            get { return m_objects; }
        }

	public CpcaStructResourceNameSwitchFlag()
	{
	}



    }
}
