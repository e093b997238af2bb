namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    public class GetDeliveryStatusInfo
    {
        private readonly deliveryStatusInfoRequestType m_request;
        public GetDeliveryStatusInfo(deliveryStatusInfoRequestType i_request) { m_request = i_request; }
        public deliveryStatusInfoResponseType Execute() { return null; }
    }
}
