namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// 変数束縛情報を表す基底クラス
    /// </summary>
    public abstract class AbstractVarBind : ITlvConvertable
    {
        /// <summary>
        /// オブジェクト識別子
        /// </summary>
        private uint[] m_oid;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        public AbstractVarBind(uint[] i_oid)
        {
            // Null is not checked here; a null OID fails on Clone. The copy detaches the OID from
            // the caller's array.
            this.m_oid = (uint[])i_oid.Clone();
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public abstract Tlv.ITlvComponent ToTlv();

        /// <summary>
        /// バイト配列の長さ(バイト)を取得する
        /// </summary>
        /// <returns>バイト配列の長さ(バイト)</returns>
        public int GetLentghInByteArray()
        {
            // The Tlv is rebuilt on each call, so the length always reflects the current value.
            return this.ToTlv().GetLentghInByteArray();
        }

        /// <summary>
        /// オブジェクト識別子
        /// </summary>
        public uint[] Oid
        {
            get
            {
                // A copy is returned so callers cannot change the stored OID.
                return (uint[])this.m_oid.Clone();
            }
        }

        /// <summary>
        /// 値
        /// </summary>
        public abstract object ValueObject
        {
            get;
        }
    }
}
