using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// シードIDとシードの要求レスポンス
    /// </summary>
    public class GetAccessTokenSeedReply : Reply<GetAccessTokenSeedReplyParam>
    {
    }
}
