/*
 * Describes one firmware entry as five members in a fixed order: a one-byte type, a name carried
 * as a code-and-8-bit-string set, and three two-byte unsigned values for localize, version and
 * revision. The base structure decodes the members, and the Decode override then adjusts the
 * name's code afterwards. The typed properties wrap the member objects by name, and VersionString
 * combines Version and Revision into display text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// ファームウェア情報を表すストラクチャです。
    /// </summary>
    public class CpcaStructFirmwareInfo : CpcaStructure
    {
        #region フィールド

        /// <summary>
        /// 種別メンバの名前です。
        /// </summary>
        public const string TYPE = "Type";
        /// <summary>
        /// 名前メンバの名前です。
        /// </summary>
        public const string NAME = "Name";
        /// <summary>
        /// ローカライズメンバの名前です。
        /// </summary>
        public const string LOCALIZE = "Localize";
        /// <summary>
        /// バージョンメンバの名前です。
        /// </summary>
        public const string VERSION = "Version";
        /// <summary>
        /// リビジョンメンバの名前です。
        /// </summary>
        public const string REVISION = "Revision";
        #endregion

        #region メソッド

        /// <summary>
        /// バッファからデコードします。
        /// </summary>
        /// <param name="i_buffer">バッファ。</param>
        /// <param name="i_start">開始位置。</param>
        /// <returns>デコード結果。</returns>
        public override int Decode(byte[] i_buffer, int i_start)
        {
            // The members must be decoded first, because the check below reads the encoder of the
            // freshly decoded name; the base result is passed back unchanged.
            int result = base.Decode(i_buffer, i_start);
            // When the decoded name's encoder uses the ASCII code page, its Code is overwritten
            // with 17, whatever code the buffer carried. Names with any other code page keep the
            // decoded value.
            if(Name.Encoder.CodePage == Encoding.ASCII.CodePage)
            {
                Name.Code = 17;
            }
            return result;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// ファームウェア種別を取得、設定します。
        /// </summary>
        public byte Type { get { return ((CpcaUnsignedByte)this[TYPE]).Value; } set { ((CpcaUnsignedByte)this[TYPE]).Value = value; } }

        /// <summary>
        /// 名前を文字列で取得、設定します。
        /// </summary>
        public string NameText { get { return Name.Text; } set { Name.Text = value; } }

        /// <summary>
        /// 名前を取得、設定します。
        /// </summary>
        public CpcaString8CodeSet Name { get { return (CpcaString8CodeSet)this[NAME]; } set { this[NAME] = value; } }

        /// <summary>
        /// ローカライズを取得、設定します。
        /// </summary>
        public ushort Localize { get { return ((CpcaUnsignedShort)this[LOCALIZE]).Value; } set { ((CpcaUnsignedShort)this[LOCALIZE]).Value = value; } }

        /// <summary>
        /// バージョンを取得、設定します。
        /// </summary>
        public ushort Version { get { return ((CpcaUnsignedShort)this[VERSION]).Value; } set { ((CpcaUnsignedShort)this[VERSION]).Value = value; } }

        /// <summary>
        /// リビジョンを取得、設定します。
        /// </summary>
        public ushort Revision { get { return ((CpcaUnsignedShort)this[REVISION]).Value; } set { ((CpcaUnsignedShort)this[REVISION]).Value = value; } }

        /// <summary>
        /// バージョンを文字列で取得します。
        /// </summary>
        public string VersionString
        {
            // The high byte of Version prints in hex, the low byte as two hex digits, and then
            // Revision in hex. For example, Version 0x0105 with Revision 0x0A gives "1.05.a", and
            // Version 0x0A10 with Revision 0 gives "a.10.0".
            get { return string.Format("{0:x}.{1:x2}.{2:x}", Version >> 8, Version & 0xFF, Revision); }
        }

        /// <summary>
        /// 要素名の一覧を取得します。
        /// </summary>
        protected override IList<string> Names { get { return m_names; } }

        /// <summary>
        /// 構造を表すオブジェクトの一覧を取得します。
        /// </summary>
        protected override IList<CpcaObject> Objects { get { return m_objects; } }

        #endregion

        #region フィールド

        // バッファ。
        private readonly CpcaObject[] m_objects =
        {
            new CpcaUnsignedByte(),   // Type
            new CpcaString8CodeSet(), // Name
            new CpcaUnsignedShort(),  // Localize
            new CpcaUnsignedShort(),  // Version
            new CpcaUnsignedShort()   // Revision
        };

        // メンバ名。
        private static readonly string[] m_names =
        {
            TYPE, NAME, LOCALIZE, VERSION, REVISION
        };

        #endregion

        /// <summary>
        /// ファームウェア種別です。
        /// </summary>
        public enum FirmwareType : byte
        {
            /// <summary>
            /// Values run from 1 to 18 with no zero member. Type returns the raw byte, so a decoded
            /// value outside this range still reads back and simply has no name when cast to this
            /// enum.
            /// </summary>
            DocumentFeeder = 1,
            Finisher = 2,
            Other = 3,
            Main = 4,
            Scan = 5,
            Print = 6,
            FaxBoard = 7,
            PdlBoard = 8,
            TrayDeck = 9,
            BootRom = 10,
            FaxBoard2 = 11,
            Stacker = 12,
            PerfectBinder = 13,
            Folder = 14,
            Puncher = 15,
            Inserter = 16,
            SaddleStitcher = 17,
            Trimmer = 18,
        }
    }
}
