/*
 * Defines a three-field record of user id, password and user type: two unsigned longs and one
 * unsigned byte. m_names and m_objects are parallel lists, and each typed property fetches its
 * object by name through the base indexer and casts it. CpcaAbsAttUserIdPasswordTypeList16 fills
 * lists of these records.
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
    public class CpcaStructUserIdPasswordType : CpcaStructure        
    {
        /// <summary>
        /// Per-instance value objects in the same order as m_names: UserId, then Password as
        /// unsigned longs, then UserType as an unsigned byte.
        /// </summary>
        readonly CpcaObject[] m_objects = new CpcaObject[] 
	{
		new CpcaUnsignedLong() ,
		new CpcaUnsignedLong() ,
		new CpcaUnsignedByte() ,
        };
 
        static readonly string[] m_names = new String [] 
        { 
            	USER_ID ,
		PASSWORD ,
		USER_TYPE 
        };

        public const String USER_ID = "UserId";
        public UInt32 UserId
        {
            // Reading or writing throws NullReferenceException if the named object is not a
            // CpcaUnsignedLong, because 'as' yields null.
            get { return (this[USER_ID] as CpcaUnsignedLong).Value; }
            set { (this[USER_ID] as CpcaUnsignedLong).Value = value; }
        }
        public const String PASSWORD = "Password";
        public UInt32 Password
        {
            get { return (this[PASSWORD] as CpcaUnsignedLong).Value; }
            set { (this[PASSWORD] as CpcaUnsignedLong).Value = value; }
        }
        public const String USER_TYPE = "UserType";
        public Byte UserType
        {
            // UserType is backed by CpcaUnsignedByte, unlike the other two fields, so the cast
            // type here must change along with the third m_objects entry.
            get { return (this[USER_TYPE] as CpcaUnsignedByte).Value; }
            set { (this[USER_TYPE] as CpcaUnsignedByte).Value = value; }
        }

        override protected IList<String> Names
        {
            get { return m_names; }
        }

        override protected IList<CpcaObject> Objects
        {
            get { return m_objects; }
        }

	public CpcaStructUserIdPasswordType()
	{
	}



    }
}
