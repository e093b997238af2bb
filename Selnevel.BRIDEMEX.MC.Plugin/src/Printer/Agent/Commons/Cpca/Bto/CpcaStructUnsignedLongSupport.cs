using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    ///IDとデータ設定可否のセットを規定するクラスです。
    ///サイズ：５バイト
    /// </summary>
    public class CpcaStructUnsignedLongSupport : CpcaStructObjectSupport
    {
        #region フィールド

        /// <summary>
        /// ID メンバの名前です。
        /// </summary>
        public const string OBJECT_ID = "Id";
        /// <summary>
        /// データ設定可否メンバの名前です。
        /// </summary>
        public const string SUPPORT = "Support";
        #endregion


        #region プロパティ
        /// <summary>
        /// ID を取得、設定します。
        /// </summary>
        public uint Id { get { return ((CpcaUnsignedLong)this[OBJECT_ID]).Value; } set { ((CpcaUnsignedLong)this[OBJECT_ID]).Value = value; } }


        #endregion

        #region メソッド

        /// <summary>
        /// 要素位ソートデータを取得します。
        /// </summary>
        protected override IList<string> Names { get { return m_names; } }

        /// <summary>
        /// 構造を表すオブジェクトの一覧を取得します。
        /// </summary>
        protected override IList<CpcaObject> Objects { get { return m_objects; } }

        #endregion

        #region キャストオーバーライド

        /// <summary>
        /// ID に対する設定有効性の要素名の実装です。
        /// </summary>
        protected override CpcaUnsignedByte CpcaSupport { get { return (CpcaUnsignedByte)this[SUPPORT]; } }
        #endregion

        #region フィールド

        // バッファ。
        private readonly CpcaObject[] m_objects =
        {
            new CpcaUnsignedLong(), // Id
            new CpcaUnsignedByte(1) // READY
        };

        // メンバ名。
        private static readonly string[] m_names =
        {
            OBJECT_ID, SUPPORT
        };

        #endregion

    }
}
