/*
 * Base class for ID-and-support pairs: each subclass supplies the one-byte member that holds the
 * flag, and Support maps it to a bool.
 */
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    ///IDとデータ設定可否のセットを規定する抽象基本クラスです。
    /// </summary>
    public abstract class CpcaStructObjectSupport : CpcaStructure
    {
        #region フィールド

        /// <summary>
        /// 操作の有効性、テキスト入力の許可を示す値.
        /// </summary>
        protected const byte READY = 0x01;

        /// <summary>
        /// 操作の有効性、テキスト入力の拒否を示す値.
        /// </summary>
        protected const byte NOT_READY = 0x02;
        #endregion

        #region プロパティ
        ///<summary>
        /// ID に対する設定有効性の要素名の抽象プロパティです。
        /// </summary>
        protected abstract CpcaUnsignedByte CpcaSupport { get; }


        /// <summary>
        ///設定可否プロパティ。
        /// </summary>
        public bool Support
        {
            // Only 0x01 reads as true; 0x02, 0 or any other byte reads as false.
            get { return READY == CpcaSupport.Value; }
            // The setter writes only the two defined byte values.
            set { CpcaSupport.Value = value ? READY : NOT_READY; }
        }

        #endregion

    }
}
