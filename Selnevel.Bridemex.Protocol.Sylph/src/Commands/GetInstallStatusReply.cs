using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションインストール状態確認レスポンス
    /// </summary>
    public class GetInstallStatusReply : Reply<GetInstallStatusReplyParam>
    {
    }
}
