using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// インストール状態確認レスポンスのエラーコード
    /// </summary>
    public class GetInstallStatusReplyParam : ReplyParamWithErrCode
    {
        /// <summary>
        /// 状態区分
        ///  - 0: 成功
        ///  - 1: エラー
        ///  - 2: 処理中
        /// </summary>
        public enum GetInstallStatusCode
        {
            /// <summary>
            /// The explicit numbers must match the device's status values.
            /// </summary>
            Success = 0,
            Fail = 1,
            Processing = 2,
        }

        /// <summary>
        /// エラー事由
        ///  - 1: Busy
        ///  - 2: ShortOfStorage
        ///  - 3: TooManyApps
        ///  - 4: InvalidFile
        ///  - 5: InvalidFormat
        ///  - 6: InvalidInstallId
        ///  - 7: Canceled
        /// </summary>
        public enum GetInstallEndCode
        {
            /// <summary>
            /// No member has the value 0, so a reply without "endcode" leaves EndCode at an unnamed
            /// 0.
            /// </summary>
            Busy = 1,
            ShortOfStorage = 2,
            TooManyApps = 3,
            InvalidFile = 4,
            InvalidFormat = 5,
            InvalidInstallId = 6,
            Canceled = 7,
        }

        /// <summary>
        /// 状態区分
        /// </summary>
        [JsonProperty("status")]
        public GetInstallStatusCode Status { get; set; }

        /// <summary>
        /// エラー事由
        /// </summary>
        [JsonProperty("endcode")]
        public GetInstallEndCode EndCode { get; set; }
    }
}
