using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションの一覧取得リプライ
    /// </summary>
    public class GetApplicationListReply : Reply<GetApplicationListReplyParam>
    {
    }
}
