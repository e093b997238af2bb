using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// 装置情報要求レスポンス
    /// </summary>
    public class GetDeviceInfoReply : Reply<GetDeviceInfoReplyParam>
    {
    }
}
