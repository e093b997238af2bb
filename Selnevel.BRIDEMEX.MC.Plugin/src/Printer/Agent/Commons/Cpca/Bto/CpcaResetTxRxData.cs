/*
 * Holds the two parameters of a reset send event: a four-byte unsigned object handle followed by a
 * one-byte reset mode. The typed properties read and write the member objects looked up by name.
 * For that reason m_names and m_objects must stay in the same order, so that each cast meets the
 * object type it expects.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// Reset 送信イベントのパラメータを表すストラクチャです。
    /// </summary>
    public class CpcaResetTxRxData : CpcaStructure
    {
        /// <summary>
        /// オブジェクトハンドルのメンバ名です。
        /// </summary>
        public const string OBJECT_HANDLE = "ObjectHandle";

        /// <summary>
        /// リセットモードのメンバ名です。
        /// </summary>
        public const string RESET_MODE = "ResetMode";


        /// <summary>
        /// オブジェクトハンドを取得・設定します。
        /// </summary>
        public uint ObjectHandle
        {
            // This casts to CpcaUnsignedLong because OBJECT_HANDLE is first in m_names and a
            // CpcaUnsignedLong is first in m_objects.
            get { return ((CpcaUnsignedLong)this[OBJECT_HANDLE]).Value; }
            set { ((CpcaUnsignedLong)this[OBJECT_HANDLE]).Value = value; }
        }


        /// <summary>
        /// リセットモードを取得・設定します。
        /// </summary>
        public byte ResetMode
        {
            // RESET_MODE pairs with the second buffer object, a CpcaUnsignedByte, so the mode is
            // limited to 0–255.
            get { return ((CpcaUnsignedByte)this[RESET_MODE]).Value; }
            set { ((CpcaUnsignedByte)this[RESET_MODE]).Value = value; }
        }


        /// <summary>
        /// 要素名の一覧を取得します。
        /// </summary>
        protected override System.Collections.Generic.IList<string> Names { get { return m_names; } }

        /// <summary>
        /// 構造を表すオブジェクトの一覧を取得します。
        /// </summary>
        protected override System.Collections.Generic.IList<CpcaObject> Objects { get { return m_objects; } }


        // バッファ。
        private readonly CpcaObject[] m_objects = {
            new CpcaUnsignedLong(),
            new CpcaUnsignedByte()
        };

        // メンバ名。
        private static readonly string[] m_names = { OBJECT_HANDLE, RESET_MODE };
    }
}
