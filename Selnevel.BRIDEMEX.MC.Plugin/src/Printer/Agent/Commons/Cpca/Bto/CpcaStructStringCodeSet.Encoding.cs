using System.Text;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Iana;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// The other half of CpcaStructStringCodeSet: the string type code is an IANA charset
    /// (MIBenum); once it is decoded the string member is read in that charset (ASCII when the
    /// code is US-ASCII or unknown).
    /// </summary>
    public partial class CpcaStructStringCodeSet
    {
        private Encoding m_encoder = Encoding.ASCII;

        /// <summary>
        /// The encoding of the string member.
        /// </summary>
        public Encoding Encoder
        {
            get { return m_encoder; }
            set
            {
                m_encoder = value;
                var text = Text;
                this[STRING] = this[STRING] is CpcaString16 ? (CpcaString)new CpcaString16(value) : new CpcaString8(value);
                Text = text;
            }
        }

        /// <summary>
        /// The string member as text.
        /// </summary>
        public string Text { get { return ((CpcaString)this[STRING]).Value; } set { ((CpcaString)this[STRING]).Value = value; } }

        private static void codeSetDecodeHandler(CpcaStructure i_structure, CpcaObject i_member)
        {
            var codeSet = (CpcaStructStringCodeSet)i_structure;
            var encoding = CharSetExtension.GetEncoding(codeSet.Code);
            codeSet.Encoder = codeSet.Code == 106 || encoding != Encoding.UTF8 ? encoding : Encoding.ASCII;
        }
    }
}
