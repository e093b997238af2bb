namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    public class GetDeviceVersionInfo
    {
        private readonly string[] m_serialNumberList;
        public GetDeviceVersionInfo(string[] i_serialNumberList) { m_serialNumberList = i_serialNumberList; }
        public deviceVersionInfoResponseType Execute() { return null; }
    }
}
