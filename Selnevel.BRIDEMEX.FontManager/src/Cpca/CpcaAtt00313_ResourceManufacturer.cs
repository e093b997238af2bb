/*
 * Represents attribute 313 as a CpcaList8 of two-byte records, each a format byte followed by a
 * manufacturer byte. The abstract base owns the list and exposes Add, Count and a typed indexer
 * over it. CpcaAtt00313_ResourceManufacturer supplies only the ID.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	public class CpcaAtt00313_ResourceManufacturer : CpcaAbsAttResourceManufacturerList8
	{
		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------
		public const UInt16 ID = 313;

		public override UInt16 AttributeId
		{
			get { return ID; }
		}
	}

	public abstract class CpcaAbsAttResourceManufacturerList8 : CpcaAttribute
	{
		/// <summary>
		/// Constructed with the element type it holds; the indexer below casts each entry back to
		/// that type.
		/// </summary>
		private readonly CpcaList8 m_data = new CpcaList8(typeof(CpcaStructResourceManufacturer));

		public void Add(CpcaStructResourceManufacturer i_addData)
		{
			m_data.Add(i_addData);
		}

		public override CpcaObject Data
		{
			get { return m_data; }
		}

		public Int32 Count
		{
			get { return m_data.Count; }
		}

		public CpcaStructResourceManufacturer this[Int32 i_index]
		{
			// The cast throws InvalidCastException if the entry at i_index is of another type.
			get { return (CpcaStructResourceManufacturer)m_data[i_index]; }
			set { m_data[i_index] = value; }
		}
	}

	public class CpcaStructResourceManufacturer : CpcaStructure
	{
		public const String FORMAT = "Format";
		public const String MANUFACTURER = "Manufacturer";

		public Byte Format
		{
			get { return ((CpcaUnsignedByte)this[FORMAT]).Value; }
			set { ((CpcaUnsignedByte)this[FORMAT]).Value = value; }
		}

		public Byte Manufacturer
		{
			get { return ((CpcaUnsignedByte)this[MANUFACTURER]).Value; }
			set { ((CpcaUnsignedByte)this[MANUFACTURER]).Value = value; }
		}

		protected override IList<string> Names { get { return m_names; } }
		protected override IList<CpcaObject> Objects { get { return m_objects; } }

		private readonly CpcaObject[] m_objects = new CpcaObject[]
    {
       new CpcaUnsignedByte(),
       new CpcaUnsignedByte(),
    };

		/// <summary>
		/// FORMAT pairs with the first byte object and MANUFACTURER with the second. Both bytes
		/// have the same type, so keep both arrays in the same order or the two values trade places
		/// silently.
		/// </summary>
		private static readonly String[] m_names = new String[]
    {
      FORMAT,
      MANUFACTURER,
    };
	}
}
