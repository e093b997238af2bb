using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System.Text;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// The text half: the code set (IANA MIBenum) chooses the encoding of the string, UTF-8 for
    /// 106 and ASCII for any other.
    /// </summary>
    public partial class CpcaStructStringCodeSet {
        private Encoding m_encoder = Encoding.ASCII;

        private static void codeSetDecodeHandler(CpcaStructure i_structure, CpcaObject i_member) {
            ((CpcaStructStringCodeSet)i_structure).Encoder = ((CpcaUnsignedShort)i_member).Value == 106 ? Encoding.UTF8 : Encoding.ASCII;
        }

        public string Text {
            get { return ((CpcaString)this[STRING]).Value; }
            set { ((CpcaString)this[STRING]).Value = value; }
        }

        /// <summary>
        /// Setting it replaces the string member by one of the new encoding, keeping the text.
        /// </summary>
        public Encoding Encoder {
            get { return m_encoder; }
            set {
                string text = Text;
                m_encoder = value;
                this[STRING] = this[STRING] is CpcaString16 ? (CpcaString)new CpcaString16(value) : new CpcaString8(value);
                Text = text;
            }
        }
    }
}
