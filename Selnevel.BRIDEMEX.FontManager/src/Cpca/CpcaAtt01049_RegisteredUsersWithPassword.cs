/*
 * Represents attribute 1049 as a CpcaList16 of user records, each a 32-bit user ID, a 32-bit
 * password and a one-byte user type. Callers can build a CpcaStructUserIdPasswordType themselves
 * or pass the three values to the second Add. That overload builds the record and forwards it to
 * the first, so both paths end in the same list. Count and the indexer read that list back.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	public class CpcaAtt01049_RegisteredUsersWithPassword : CpcaAbsAttUserIdPasswordTypeList16
	{
		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------

		public const UInt16 ID = 1049;

		// --------------------------------------------------------------------------------
		// プロパティ・メソッド
		// --------------------------------------------------------------------------------

		public override UInt16 AttributeId { get { return ID; } }
	}

	public abstract class CpcaAbsAttUserIdPasswordTypeList16 : CpcaAttribute
	{
		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------

		private readonly CpcaList16 m_data = new CpcaList16(typeof(CpcaStructUserIdPasswordType));

		public void Add(CpcaStructUserIdPasswordType i_addData)
		{
			m_data.Add(i_addData);
		}

		/// <summary>
		/// Example: Add(7, 1234, 1) appends one record with UserId 7, Password 1234 and UserType 1.
		/// </summary>
		public void Add(UInt32 i_id, UInt32 i_password, Byte i_type)
		{
			var addData = new CpcaStructUserIdPasswordType();
			addData.UserId = i_id;
			addData.Password = i_password;
			addData.UserType = i_type;
			Add(addData);
		}

		public override CpcaObject Data
		{
			get { return m_data; }
		}

		public Int32 Count
		{
			get { return m_data.Count; }
		}

		public CpcaStructUserIdPasswordType this[Int32 i_index]
		{
			// Casts the stored entry back to the record type; an entry of any other type raises
			// InvalidCastException.
			get { return (CpcaStructUserIdPasswordType)m_data[i_index]; }
			set { m_data[i_index] = value; }
		}
	}

	public class CpcaStructUserIdPasswordType : CpcaStructure
	{
		public const String USER_ID = "UserId";
		public const String PASSWORD = "Password";
		public const String USER_TYPE = "UserType";

		public UInt32 UserId
		{
			get { return ((CpcaUnsignedLong)this[USER_ID]).Value; }
			set { ((CpcaUnsignedLong)this[USER_ID]).Value = value; }
		}

		public UInt32 Password
		{
			get { return ((CpcaUnsignedLong)this[PASSWORD]).Value; }
			set { ((CpcaUnsignedLong)this[PASSWORD]).Value = value; }
		}

		public Byte UserType
		{
			get { return ((CpcaUnsignedByte)this[USER_TYPE]).Value; }
			set { ((CpcaUnsignedByte)this[USER_TYPE]).Value = value; }
		}

		protected override IList<string> Names { get { return m_names; } }

		protected override IList<CpcaObject> Objects { get { return m_objects; } }

		private readonly CpcaObject[] m_objects = new CpcaObject[]
    {
      new CpcaUnsignedLong(),
      new CpcaUnsignedLong(),
      new CpcaUnsignedByte(),
    };

		/// <summary>
		/// USER_ID and PASSWORD both map to CpcaUnsignedLong objects, so swapping them here would
		/// compile and run but exchange the two values. Keep this order matched to m_objects.
		/// </summary>
		private static readonly String[] m_names = new String[]
    {
      USER_ID,
      PASSWORD,
      USER_TYPE,
    };
	}
}
