/*
 * Models string attributes that carry a code-set number beside the text; 10642 uses the
 * CpcaString8CodeSet variant. The abstract base forwards Code, Text and Encoder to the
 * CpcaStructStringCodeSet its subclass supplies, and returns that same object as Data.
 */
using System;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
	public class CpcaAtt10642_FileBoxDirectoryName : CpcaAbsAttString8CodeSet
	{
		public const ushort ID = 10642;

		public override ushort AttributeId { get { return ID; } }
	}

	public abstract class CpcaAbsAttStringCodeSet : CpcaAttribute
	{
		protected abstract CpcaStructStringCodeSet StringCodeSet { get; }

		/// <summary>
		/// Runs after base.Decode so that the decoded code set can be overridden: with an ASCII
		/// encoder Code becomes 17, otherwise it stays as decoded. The position returned by the
		/// base passes through unchanged.
		/// </summary>
		public override int Decode(byte[] i_buffer, int i_start)
		{
			int start = base.Decode(i_buffer, i_start);
			if (Encoder.CodePage == System.Text.Encoding.ASCII.CodePage)
			{
				Code = 17;
			}

			return start;
		}

		public override CpcaObject Data { get { return StringCodeSet; } }

		public ushort Code
		{
			get { return StringCodeSet.Code; }
			set { StringCodeSet.Code = value; }
		}

		public String Text
		{
			get { return StringCodeSet.Text; }
			set { StringCodeSet.Text = value; }
		}

		public System.Text.Encoding Encoder
		{
			get { return StringCodeSet.Encoder; }
			set { StringCodeSet.Encoder = value; }
		}
	}

	public abstract class CpcaAbsAttString8CodeSet : CpcaAbsAttStringCodeSet
	{
		protected override CpcaStructStringCodeSet StringCodeSet { get { return m_data; } }

		private readonly CpcaString8CodeSet m_data = new CpcaString8CodeSet();
	}

	public abstract class CpcaAbsAttString16CodeSet : CpcaAbsAttStringCodeSet
	{
		protected override CpcaStructStringCodeSet StringCodeSet { get { return m_data; } }

		private readonly CpcaString16CodeSet m_data = new CpcaString16CodeSet();
	}
}
