/*
 * Pairs an object identifier with a value that is itself an object identifier. Both are encoded as
 * ObjectIdentifier TLVs inside one sequence, the name first and the value second.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// ObjectIdentifierを表す
    /// </summary>
    public class ObjectIdentifier : AbstractVarBind
    {
        /// <summary>
        /// ObjectIdentifierの値
        /// </summary>
        private uint[] m_valueArray;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_valueArray">ObjectIdentifierの値</param>
        public ObjectIdentifier(uint[] i_oid, uint[] i_valueArray)
            : base(i_oid)
        {
            // The value array is copied like the OID, so both stay fixed after construction.
            this.m_valueArray = (uint[])i_valueArray.Clone();
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public override Tlv.ITlvComponent ToTlv()
        {
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.ObjectIdentifier oid = new Tlv.ObjectIdentifier(this.Oid);
            // The same TLV type is used for both items, so only their order tells the name from
            // the value.
            Tlv.ObjectIdentifier objectIdentifier = new Tlv.ObjectIdentifier(this.m_valueArray);
            sequence.Add(oid);
            sequence.Add(objectIdentifier);

            return sequence;
        }

        /// <summary>
        /// ObjectIdentifierの値
        /// </summary>
        public uint[] ValueArray
        {
            get
            {
                return (uint[])this.m_valueArray.Clone();
            }
        }

        /// <summary>
        /// ObjectIdentifierの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Returns a copy typed as object; cast it to uint[] to read the arcs.
                return this.m_valueArray.Clone();
            }
        }
    }
}
