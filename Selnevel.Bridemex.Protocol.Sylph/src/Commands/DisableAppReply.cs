using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーション無効化レスポンスのエラーコード
    /// </summary>
    public class DisableAppReply : Reply<ReplyParamWithErrCode>
    {
    }
}
