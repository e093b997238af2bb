/*
 * Stores one update method setting of a delivery as an integer id and an integer value. Neither is
 * tied to an enum here, so both are kept as raw numbers.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>更新方法情報</para>
    /// </summary>
    public class UpdateWay
    {
        /// <summary>引き渡しID</summary>
        public long DeliveryId
        {
            get;
            set;
        }

        /// <summary>更新方法ID</summary>
        public int UpdateId
        {
            get;
            set;
        }

        /// <summary>更新方法の値</summary>
        public int Value
        {
            get;
            set;
        }
    }
}
