/*
 * Describes a state structure made of a state byte, a reason byte and a CpcaField8. The two bytes
 * can be read and written; the field's bytes can only be read.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	public class CpcaStructResourceServiceState : CpcaStructure
	{
		public const string STATE = "State";
		public const string REASON = "Reason";
		public const string EXTENDED = "Extended";

		public byte State
		{
			get { return ((CpcaUnsignedByte)this[STATE]).Value; }
			set { ((CpcaUnsignedByte)this[STATE]).Value = value; }
		}

		public byte Reason
		{
			get { return ((CpcaUnsignedByte)this[REASON]).Value; }
			set { ((CpcaUnsignedByte)this[REASON]).Value = value; }
		}

		public byte[] Extended
		{
			// The cast to CpcaField8 checks the member's type, and Value is then read through the
			// CpcaField view. There is no setter here.
			get { return ((CpcaField)(CpcaField8)this[EXTENDED]).Value; }
		}

		protected override IList<string> Names { get { return m_names; } }

		protected override IList<CpcaObject> Objects { get { return m_objects; } }

		private readonly CpcaObject[] m_objects = new CpcaObject[]
    {
      new CpcaUnsignedByte(),
      new CpcaUnsignedByte(),
      new CpcaField8(),
    };

		private static readonly String[] m_names = new String[]
    {
      STATE,
      REASON,
      EXTENDED,
    };
	}
}
