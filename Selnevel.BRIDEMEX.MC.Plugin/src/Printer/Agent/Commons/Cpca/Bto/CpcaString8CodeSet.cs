using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// 文字列種別コードと可変長8ビットの文字列を表すストラクチャです。
    /// </summary>
    public class CpcaString8CodeSet : CpcaStructStringCodeSet
    {
        #region プロパティ

        /// <summary>
        /// 構造を表すオブジェクトの一覧を取得します。
        /// </summary>
        protected override IList<CpcaObject> Objects { get { return m_objects; } }

        #endregion

        #region フィールド

        // バッファ。
        private readonly CpcaObject[] m_objects =
        {
            new CpcaUnsignedShort(), // Code
            new CpcaString8()        // String
        };

        #endregion
    }
}
