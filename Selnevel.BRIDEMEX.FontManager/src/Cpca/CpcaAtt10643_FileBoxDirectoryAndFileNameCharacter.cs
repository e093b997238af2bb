/*
 * Represents attribute 10643 as a structure holding a CpcaList8 of unsigned-short code sets,
 * followed by a separate unsigned-short length. The abstract base forwards Add, Count, Length,
 * CodeSets and the indexer to one CpcaStructCodeSetList8Length. That structure wraps each ushort
 * in a CpcaUnsignedShort on the way in and unwraps it on the way out.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	public class CpcaAtt10643_FileBoxDirectoryAndFileNameCharacter : CpcaAbsAttCodeSetList8Length
	{
		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------
		public const UInt16 ID = 10643;

		public override UInt16 AttributeId { get { return ID; } }
	}

	public abstract class CpcaAbsAttCodeSetList8Length : CpcaAttribute 
	{
		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------

		private readonly CpcaStructCodeSetList8Length m_data = new CpcaStructCodeSetList8Length();

		// --------------------------------------------------------------------------------
		// メソッド
		// --------------------------------------------------------------------------------

		public void Add(ushort i_codeSet)
		{
			m_data.Add(i_codeSet);
		}

	  public override CpcaObject Data { get { return m_data; } }

		public Int32 Count { get { return m_data.Count; } }

		/// <summary>
		/// Stored on its own and not updated by Add. After Add(1) and Add(2), Count is 2 while
		/// Length keeps whatever value was last set or decoded.
		/// </summary>
		public ushort Length
		{
			get { return m_data.Length; }
			set { m_data.Length = value; }
		}

		public IList<ushort> CodeSets { get { return m_data.CodeSets; } }

		/// <summary>
		/// Read-only: values can be appended through Add but not replaced by index.
		/// </summary>
		public ushort this[Int32 i_index] { get { return m_data.CodeSetAt(i_index); } }
	}

	public class CpcaStructCodeSetList8Length : CpcaStructure
	{
		// --------------------------------------------------------------------------------
		// 定数
		// --------------------------------------------------------------------------------

		public const String CODE = "Code";
		public const String LENGTH = "LENGTH";

		public void Add(ushort i_codeSet)
		{
			((CpcaList8)this[CODE]).Add(new CpcaUnsignedShort(i_codeSet));
		}

    public UInt16 CodeSetAt(int i_index)
    {
      // Throws InvalidCastException if an entry is not a CpcaUnsignedShort; Add only ever stores
      // that type.
      return ((CpcaUnsignedShort)((CpcaList8)this[CODE])[i_index]).Value;
    }

		public Int32 Count
		{
			get { return ((CpcaList8)this[CODE]).Count; }
		}

		/// <summary>
		/// Builds a new List on every call by reading each entry in turn, so editing the returned
		/// list does not change the structure. For entries added as 1 and 2, it returns [1, 2].
		/// </summary>
		public IList<ushort> CodeSets
		{
			get { 
				var codeSets = new List<ushort>();
				for (int i = 0; i < Count; i ++)
				{
					codeSets.Add(CodeSetAt(i));
				}
				return codeSets;
			}
		}
		
		public ushort Length
		{
			get { return ((CpcaUnsignedShort)this[LENGTH]).Value; }
			set { ((CpcaUnsignedShort)this[LENGTH]).Value = value; }
		}

		// --------------------------------------------------------------------------------
		// CpcaStructure method
		// --------------------------------------------------------------------------------

		protected override IList<string> Names { get { return m_names; } }

		protected override IList<CpcaObject> Objects { get { return m_objects; } }

		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------

		private readonly CpcaObject[] m_objects = new CpcaObject[]
    {
      new CpcaList8(typeof(CpcaUnsignedShort)),
      new CpcaUnsignedShort(),
    };

		/// <summary>
		/// CODE names the list at index 0 and LENGTH the short at index 1, so the list comes before
		/// the length in member order.
		/// </summary>
		private static readonly String[] m_names = new String[]
    {
      CODE, LENGTH,
    };
	}
}
