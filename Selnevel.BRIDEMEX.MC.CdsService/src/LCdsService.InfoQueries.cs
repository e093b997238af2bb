using Selnevel.BRIDEMEX.MC.CdsService.WS;
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService
{
    public partial class LCdsService
    {
        public getDeviceVersionInfoResponse getDeviceVersionInfo(getDeviceVersionInfoRequest request)
        {
            s_logger.Trace("IFStart : getDeviceVersionInfo : {0}", DateTime.Now.ToString());
            getDeviceVersionInfoResponse result = new getDeviceVersionInfoResponse(new GetDeviceVersionInfo(request?.serialNumberList).Execute());
            s_logger.Trace("IFEnd   : getDeviceVersionInfo : {0}", DateTime.Now.ToString());
            return result;
        }

        public getDeliveryStatusInfoResponse getDeliveryStatusInfo(getDeliveryStatusInfoRequest request)
        {
            s_logger.Trace("IFStart : getDeliveryStatusInfo : {0}", DateTime.Now.ToString());
            getDeliveryStatusInfoResponse result = new getDeliveryStatusInfoResponse(new GetDeliveryStatusInfo(request?.deliveryStatusInfoRequest).Execute());
            s_logger.Trace("IFEnd   : getDeliveryStatusInfo : {0}", DateTime.Now.ToString());
            return result;
        }
    }
}
