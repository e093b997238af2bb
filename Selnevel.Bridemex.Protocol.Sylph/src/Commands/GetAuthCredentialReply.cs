using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// 認証情報のリプライ命令文
    /// </summary>
    public class GetAuthCredentialReply : Reply<GetAuthCredentialReplyParam>
    {
    }
}
