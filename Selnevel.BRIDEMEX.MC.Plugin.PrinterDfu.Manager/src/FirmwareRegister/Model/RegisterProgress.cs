using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    /// <summary>
    /// ファーム登録中の進捗状況を示す列挙体
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RegisterProgress
    {
        /// <summary>初期状態</summary>
        None = 0,

        /// <summary>アップロード中</summary>
        Uploading = 1,

        /// <summary>他ネットワークへ転送中</summary>
        OtherDelivering = 3,

        /// <summary>転送許可待ち</summary>
        ApprovalPending = 2,
        
        /// <summary>DFUサーバへデータ登録処理中</summary>
        Registering = 4,

        /// <summary>キャンセル中</summary>
        Canceling = 5,

        /// <summary>終了(正常終了、異常終了含む)</summary>
        Ended = 6,
    }
}
