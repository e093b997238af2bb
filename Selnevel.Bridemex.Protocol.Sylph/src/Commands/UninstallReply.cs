using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションのアンインストール要求応答
    /// </summary>
    public class UninstallReply : Reply<UninstallReplyParam>
    {
    }
}
