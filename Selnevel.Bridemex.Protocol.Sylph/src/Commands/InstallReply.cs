using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションのインストール要求応答
    /// </summary>
    public class InstallReply : Reply<InstallReplyParam>
    {
    }
}
