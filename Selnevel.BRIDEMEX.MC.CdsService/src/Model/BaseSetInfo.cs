/*
 * JSON form of a base set that adds the device product codes it belongs to and the firm group it
 * draws from. The group details are its name, version, file directory and whether that directory
 * exists. BaseSetId passes through SetIdConverter. The _Status byte view carries JsonIgnore, so
 * only the enum status property appears in JSON.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>基本セット情報</para>
    /// </summary>
    public class BaseSetInfo
    {
        /// <summary>量産コード</summary>
        [JsonProperty("deviceProductCodes")]
        public string[] DeviceProductCodes
        {
            // There is no default here, so this stays null unless the codes are assigned or
            // present in the JSON.
            get;
            set;
        }

        /// <summary>セットID</summary>
        [JsonProperty("baseSetId"), JsonConverter(typeof(SetIdConverter))]
        public long BaseSetId
        {
            get;
            set;
        }

        /// <summary>ファーム配布グループID</summary>
        [JsonProperty("firmGroupId")]
        public Guid FirmGroupId
        {
            get;
            set;
        }

        /// <summary>基本ソフト識別表示</summary>
        [JsonProperty("firmInfo")]
        public string FirmInfo
        {
            get;
            set;
        }

        /// <summary>本体画面ファームラベル表示情報</summary>
        [JsonProperty("firmLabel")]
        public string FirmLabel
        {
            get;
            set;
        }

        /// <summary>ステータス(Enum値)</summary>
        [JsonProperty("status")]
        public BaseStatus Status
        {
            // The initializer runs before deserialization, so a payload without "status" leaves
            // Public in place.
            get;
            set;
        } = BaseStatus.Public;

        /// <summary>確認用のステータス</summary>
        [JsonIgnore]
        public byte _Status
        {
            // This is a JSON-excluded byte mirror of Status, and writing it performs an unchecked
            // cast.
            get { return (byte)Status; }
            set { Status = (BaseStatus)value; }
        }

        /// <summary>ファーム配布グループ名</summary>
        [JsonProperty("firmGroupName")]
        public string FirmGroupName
        {
            get;
            set;
        }

        /// <summary>ファーム配布グループversion</summary>
        [JsonProperty("firmGroupVersion")]
        public string FirmGroupVersion
        {
            get;
            set;
        }

        /// <summary>ファイル配置場所</summary>
        [JsonProperty("fileDir")]
        public string FileDir
        {
            get;
            set;
        }

        /// <summary>ファイル配置場所の存在有無</summary>
        [JsonProperty("fileExists")]
        public bool FileExists
        {
            // Stored exactly as given, since nothing in this class looks at FileDir to compute it.
            get;
            set;
        }
    }
}
