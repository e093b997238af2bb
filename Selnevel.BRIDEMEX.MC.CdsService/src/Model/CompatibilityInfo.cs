/*
 * Records one compatibility entry of a base set as an enum id and enum value. _Id and _Value
 * expose those same enums as ints, so assigning an integer to either one sets the typed property
 * it mirrors.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>互換情報</para>
    /// </summary>
    public class CompatibilityInfo
    {
        /// <summary>
        /// 基本セットID
        /// </summary>
        public long BaseSetId
        {
            get;
            set;
        }

        /// <summary>互換情報ID(Enum値)</summary>
        public CompatibilityId Id
        {
            get;
            set;
        }

        /// <summary>確認用の互換情報ID</summary>
        public int _Id
        {
            get { return (int)Id; }
            // The cast is unchecked, so an int with no matching CompatibilityId member is stored
            // as is.
            set { Id = (CompatibilityId)value; }
        }

        /// <summary>互換情報の値(Enum値)</summary>
        public CompatibilityValue Value
        {
            get;
            set;
        }

        /// <summary>確認用の互換情報の値</summary>
        public int _Value
        {
            get { return (int)Value; }
            set { Value = (CompatibilityValue)value; }
        }
    }
}
