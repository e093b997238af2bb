using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーション有効化レスポンスの命令文
    /// </summary>
    public class EnableAppReply : Reply<ReplyParamWithErrCode>
    {
    }
}
