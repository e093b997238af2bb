using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// 認証情報リプライ返却対象のデータ型
    ///また、リプライ値の異状応答およびデータ名称、データ内容、データが不足しているなどの不正応答、応答無し、応答タイムアウトについては、本APIを呼ぶものが、各事象に合わせて個々に記載し対応すること。
    ///受信結果
    ///返却値(commandResult)：
    /// "success" ：正常　　
    /// "fail" ：異常
    ///エラー事由(errcode)：
    /// 0 ：本装置完了
    /// 1 ：システムエラー
    /// 2 ：コマンドフォーマットエラー
    /// 3 ：認証番号エラー
    /// 4 ：ハンドルエラー
    /// 5 ：アプリケーション番号エラー
    /// 6 ：書き込みエラー
    /// 7 ：本装置ビジー
    /// 8 ：装置記憶装置容量不足エラー
    /// </summary>
    public class GetAuthCredentialReplyParam : ReplyParam
    {
        #region Constructors
        /// <summary>
        /// 認証情報
        /// </summary>
        [JsonProperty("credential")]
        public string Credential { get; set; }

        /// <summary>
        /// リモートパネルパスワードが必要か
        ///  trueですと、リモートパネルパスワードの指定が必要になる
        /// </summary>
        [JsonProperty("needRP")]
        public bool NeedRP { get; set; }
        #endregion Constructors
    }
}
