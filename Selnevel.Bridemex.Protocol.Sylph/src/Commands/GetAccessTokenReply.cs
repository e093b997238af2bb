using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アクセストークン取得レスポンスの命令文
    /// </summary>
    public class GetAccessTokenReply : Reply<GetAccessTokenReplyParam>
    {
    }
}
