using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    /// <summary>
    /// Answers the firmware deliveries of one device whose status is among the requested ones
    /// (names or numbers of DeliveryStatus); no status given means every delivery.
    /// </summary>
    public class GetDeliveryStatusInfo
    {
        private readonly CdsLogger m_logger;
        private const uint s_soapMethodType = ResultCode.CER_METHOD_SOAP_GDELIVERY_STS_INFO;
        private readonly deliveryStatusInfoRequestType m_request;
        private List<DeliveryStatus> m_statuses;
        private deliveryStatusInfoType[] m_deliveriesForResponse;

        public GetDeliveryStatusInfo(deliveryStatusInfoRequestType i_request)
        {
            m_request = i_request;
            m_logger = new CdsLogger(i_request?.serialNumber);
        }

        public deliveryStatusInfoResponseType Execute()
        {
            m_logger.Info("[Param]deliveryStatus = {0}", m_request?.deliveryStatus == null ? "" : string.Join(",", m_request.deliveryStatus));

            responseType response = WsCommonUtil.CheckSerialNumber(s_soapMethodType, m_request?.serialNumber);
            if (!response.IsSucceed())
            {
                m_logger.Error("{0:X}:stop:InvalidSerialNumber", response.resultCode);
                return CreateResponse(response);
            }

            m_statuses = new List<DeliveryStatus>();
            foreach (var status in m_request.deliveryStatus ?? new string[0])
            {
                DeliveryStatus parsed;
                if (!Enum.TryParse(status, true, out parsed) || !Enum.IsDefined(typeof(DeliveryStatus), parsed))
                {
                    response = new responseType().ToParameterInvalidError(s_soapMethodType, "Invalid deliveryStatus");
                    m_logger.Error("{0:X}:stop:Invalid deliveryStatus[{1}]", response.resultCode, status);
                    return CreateResponse(response);
                }
                m_statuses.Add(parsed);
            }
            return CreateResponse(WsCommonUtil.RunMainProcess(MainProcess, s_soapMethodType, "GetDeliveryStatusInfo"));
        }

        private deliveryStatusInfoResponseType CreateResponse(responseType i_response)
        {
            return new deliveryStatusInfoResponseType
            {
                result = i_response.PressTimeStamp(),
                deliveryStatuses = i_response.IsSucceed() ? m_deliveriesForResponse : null,
            };
        }

        private responseType MainProcess(CdsServiceProvider i_provider)
        {
            var bases = m_statuses.Count == 0
                ? i_provider.GetFirmDeliveryBases(new[] { m_request.serialNumber })
                : i_provider.GetFirmDeliveryBases(m_request.serialNumber, m_statuses);
            m_deliveriesForResponse = bases.OrderBy(b => b.DeliveryId)
                .Select(b => new deliveryStatusInfoType
                {
                    deliveryId = b.DeliveryId,
                    status = b.Status.ToString(),
                    dateTime = b.DeliveryTime.ToUniversalTime(),
                    firmVersion = b.FirmLabel,
                })
                .ToArray();
            return new responseType().ToSucceed(s_soapMethodType);
        }
    }
}
