/*
 * Models attribute 304, whose payload is a structure holding a mode byte followed by a CpcaList16
 * of handle, number and password records. CpcaAtt00304_ContainerObjectList only fixes the ID. The
 * abstract base owns one CpcaStructContainerListInfo and forwards Add, Mode and ObjectLists to it.
 * Data returns that same instance, so edits made through the attribute are what Data exposes.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	public class CpcaAtt00304_ContainerObjectList : CpcaAbsAttContainerListInfo
	{
		// --------------------------------------------------------------------------------
		// メンバ変数
		// --------------------------------------------------------------------------------
		public const UInt16 ID = 304;

		public override UInt16 AttributeId
		{
			get { return ID; }
		}
	}

	public abstract class CpcaAbsAttContainerListInfo : CpcaAttribute
	{
		// --------------------------------------------------------------------------------
		// メソッド
		// --------------------------------------------------------------------------------

		public void Add(CpcaStructContainerIdentifyPassword i_object)
		{
			m_data.Add(i_object);
		}

		public override CpcaObject Data
		{
			get { return m_data; }
		}

		public Byte Mode
		{
			// Read and written straight through to the structure's byte member; the attribute
			// caches nothing.
			get { return m_data.Mode; }
			set { m_data.Mode = value; }
		}

		public CpcaValiableLengthList ObjectLists
		{
			get { return m_data.ObjectLists; }
		}

		private readonly CpcaStructContainerListInfo m_data = new CpcaStructContainerListInfo();
	}

	/// <summary>
	/// Members are looked up by name through the base indexer: "Mode" gives the byte and "Objects"
	/// gives the record list.
	/// </summary>
	public class CpcaStructContainerListInfo : CpcaStructure 
	{
		// --------------------------------------------------------------------------------
		// 定数
		// --------------------------------------------------------------------------------

		public const String MODE = "Mode";
		public const String OBJECTS = "Objects";

		// --------------------------------------------------------------------------------
		// メソッド
		// --------------------------------------------------------------------------------

		public void Add(CpcaStructContainerIdentifyPassword i_object)
		{
			ObjectLists.Add(i_object);
		}

		public Byte Mode
		{
			// The cast holds because MODE sits at the same index in m_names as the
			// CpcaUnsignedByte does in m_objects.
			get { return ((CpcaUnsignedByte)this[MODE]).Value; }
			set { ((CpcaUnsignedByte)this[MODE]).Value = value; }
		}

		public CpcaValiableLengthList ObjectLists
		{
			// Returns the list member itself, so Add calls on the result change this structure's
			// contents.
			get { return (CpcaValiableLengthList)this[OBJECTS]; }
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
      new CpcaUnsignedByte(),
      new CpcaList16(typeof(CpcaStructContainerIdentifyPassword)),
    };

		/// <summary>
		/// Shared by all instances, while m_objects is per instance so each structure keeps its own
		/// values. The two arrays pair up by index and must change together when a member is added
		/// or moved.
		/// </summary>
		private static readonly String[] m_names = new String[]
    {
      MODE, OBJECTS,
    };
	}

	/// <summary>
	/// One record: a 32-bit handle, a 16-bit number and a 32-bit password, in that order.
	/// </summary>
	public class CpcaStructContainerIdentifyPassword : CpcaStructure
	{
		// --------------------------------------------------------------------------------
		// 定数
		// --------------------------------------------------------------------------------

		public const String HANDLE = "Handle";
		public const String NUMBER = "Number";
		public const String PASSWORD = "Password";

		// --------------------------------------------------------------------------------
		// プロパティ・メソッド
		// --------------------------------------------------------------------------------

		public UInt32 Handle
		{
			get { return ((CpcaUnsignedLong)this[HANDLE]).Value; }
			set { ((CpcaUnsignedLong)this[HANDLE]).Value = value; }
		}

		public UInt16 Number
		{
			get { return (UInt16)((CpcaUnsignedShort)this[NUMBER]).Value; }
			set { ((CpcaUnsignedShort)this[NUMBER]).Value = value; }
		}

		public UInt32 Password
		{
			get { return ((CpcaUnsignedLong)this[PASSWORD]).Value; }
			set { ((CpcaUnsignedLong)this[PASSWORD]).Value = value; }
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
      new CpcaUnsignedLong(),
      new CpcaUnsignedShort(),
      new CpcaUnsignedLong(),
    };

		/// <summary>
		/// Matched to m_objects by index. HANDLE and PASSWORD both map to a CpcaUnsignedLong, so
		/// swapping them here would still run but would exchange the two values.
		/// </summary>
		private static readonly String[] m_names = new String[]
    {
      HANDLE, NUMBER, PASSWORD,
    };
	}
}
