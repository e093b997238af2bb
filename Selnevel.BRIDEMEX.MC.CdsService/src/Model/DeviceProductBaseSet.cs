/*
 * Links a device product code to a base set id, one pairing per instance.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>量産コードセット情報クラス</para>
    /// </summary>
    public class DeviceProductBaseSet
    {
        /// <summary>基本セットID</summary>
        public long BaseSetId
        {
            get;
            set;
        }

        /// <summary> 量産コード </summary>
        public string DeviceProductCode
        {
            get;
            set;
        }
    }
}
