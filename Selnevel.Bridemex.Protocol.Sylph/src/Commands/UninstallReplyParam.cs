using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// インストール要求レスポンスのエラーコード
    /// InstallReplyParamと同じため、継承のみ
    /// </summary>
    public class UninstallReplyParam : InstallReplyParam
    {
    }
}
