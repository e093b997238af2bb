/*
 * Supplies the shared parts of a two-member structure, Code then String, that CpcaString8CodeSet
 * and CpcaString16CodeSet build on: the member names, the Code accessor and a decode-handler table
 * keyed by member name. Objects throws InvalidOperationException here, so a subclass must override
 * it with a two-byte unsigned code followed by its string object, in the order of m_names. The
 * names and the handler table are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// 文字列を含む共通データ構造を持つクラスの基本クラスです。
    /// </summary>
    public partial class CpcaStructStringCodeSet : CpcaStructure
    {
        #region 定数

        /// <summary>
        /// 文字列種別コードメンバの名前です。
        /// </summary>
        public const string CODE = "Code";

        /// <summary>
        /// 文字列メンバの名前です。
        /// </summary>
        public const string STRING = "String";

        #endregion

        /// <summary>
        /// 構造を初期化するコンストラクタです。
        /// </summary>
        protected CpcaStructStringCodeSet()
        {
        }

        #region プロパティ

        /// <summary>
        /// 要素位置ソートデータを取得します。
        /// </summary>
        protected override IList<string> Names { get { return m_names; } }

        /// <summary>
        /// 構造を表すオブジェクトの配列を取得します。
        /// </summary>
        protected override IList<CpcaObject> Objects { get { throw new InvalidOperationException(); } }

        /// <summary>
        /// 要素に対応するデコードハンドラの辞書を取得します。
        /// </summary>
        protected override IDictionary<string, MemberDecodedHandler> DecodeHandlers { get { return m_handlers; } }

        /// <summary>
        /// 文字列種別コードを取得します。
        /// </summary>
        public ushort Code { get { return ((CpcaUnsignedShort)this[CODE]).Value; } set { ((CpcaUnsignedShort)this[CODE]).Value = value; } }

        //文字列種別コード要素のデコードハンドラ辞書表　Decode時利用。
        private static Dictionary<string, MemberDecodedHandler> InitHandlers()
        {
            // A handler is registered only for CODE, so String gets no extra handling from this
            // table. The dictionary is built once, when the static field m_handlers is
            // initialized.
            return new Dictionary<string, MemberDecodedHandler>
            {
                { 
                    CODE
                ,
                    new MemberDecodedHandler(codeSetDecodeHandler)
                }
            };
        }

        #endregion

        #region フィールド
        // メンバ名。
        private static readonly string[] m_names = { CODE, STRING };
        // 文字デコード用ハンドラ変数
        private static Dictionary<string, MemberDecodedHandler> m_handlers = InitHandlers();
        #endregion


    }
}
