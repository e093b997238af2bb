namespace Selnevel.Bridemex.Protocol.Sylph.Model
{
    /// <summary>
    /// 要求を受けた対象の装置の結果を区分する値
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// 0 ：本装置完了
        /// </summary>
        Success,
        /// <summary>
        /// 1 ：システムエラー
        /// </summary>
        SystemError,
        /// <summary>
        /// 2 ：コマンドフォーマットエラー
        /// </summary>
        CommandFormatError,
        /// <summary>
        /// 3 ：認証番号エラー
        /// </summary>
        AccessTokenError,
        /// <summary>
        /// 4 ：ハンドルエラー
        /// </summary>
        HandleError,
        /// <summary>
        /// 5 ：アプリケーション番号エラー
        /// </summary>
        AppNoError,
        /// <summary>
        /// 6 ：書き込みエラー
        /// </summary>
        WriteError,
        /// <summary>
        /// 7 ：本装置ビジー
        /// </summary>
        Busy,
        /// <summary>
        /// 8 ：装置記憶装置容量不足エラー
        /// </summary>
        ShortOfStorageError,
    }
}
