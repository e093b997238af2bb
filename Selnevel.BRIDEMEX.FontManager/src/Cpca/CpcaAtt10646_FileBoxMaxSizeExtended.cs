/*
 * Represents size attributes, 10646 here, as a 32-bit size paired with a one-byte unit.
 * CpcaStructUlongUbyte defines the two raw members, and CpcaStructUlongSizeUnit renames them Size
 * and Unit. The abstract attribute forwards those to its single instance, which it also returns as
 * Data. Attributes 10647, 10648 and 12006 reuse the same base.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	public class CpcaAtt10646_FileBoxMaxSizeExtended : CpcaAbsAttUlongSizeUnit
	{
		public const UInt16 ID = 10646;

		public override UInt16 AttributeId { get { return ID; } }
	}

	public abstract class CpcaAbsAttUlongSizeUnit : CpcaAttribute
	{
		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------

		private readonly CpcaStructUlongSizeUnit m_data = new CpcaStructUlongSizeUnit();

		public override CpcaObject Data
		{
			get { return m_data; }
		}

		public UInt32 Size
		{
			get { return m_data.Size; }
			set { m_data.Size = value; }
		}

		public byte Unit
		{
			get { return m_data.Unit; }
			set { m_data.Unit = value; }
		}
	}

	/// <summary>
	/// Adds only aliases; every read or write lands on the inherited ULong and UByte members.
	/// </summary>
	public class CpcaStructUlongSizeUnit : CpcaStructUlongUbyte
	{
		public UInt32 Size
		{
			get { return ULong; }
			set { ULong = value; }
		}
		
		public byte Unit 
		{
			get { return UByte; }
			set { UByte = value; }
		}
	}

	public class CpcaStructUlongUbyte : CpcaStructure
	{
		public const String UBYTE = "Ubyte";
		public const String ULONG = "Ulong";

		public byte UByte
		{
			get { return ((CpcaUnsignedByte)this[UBYTE]).Value; }
			set { ((CpcaUnsignedByte)this[UBYTE]).Value = value; }
		}

		public UInt32 ULong
		{
			get { return ((CpcaUnsignedLong)this[ULONG]).Value; }
			set { ((CpcaUnsignedLong)this[ULONG]).Value = value; }
		}

		protected override IList<string> Names { get { return m_names; } }
		protected override IList<CpcaObject> Objects { get { return m_objects; } }

		private readonly CpcaObject[] m_objects = new CpcaObject[]
    {
      new CpcaUnsignedLong(),
      new CpcaUnsignedByte(),
    };

		/// <summary>
		/// Member order is set here, not by the order of the constant declarations above: ULONG
		/// first, then UBYTE, matching m_objects.
		/// </summary>
		private static readonly String[] m_names = new String[]
    {
      ULONG,
      UBYTE,
    };
	}
}
