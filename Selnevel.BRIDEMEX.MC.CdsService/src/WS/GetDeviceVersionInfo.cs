using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    /// <summary>
    /// Answers the firmware group (name and version) each listed device last reported through
    /// postVersionInfo (its FIRM-GROUP row). A device that never reported is left out.
    /// </summary>
    public class GetDeviceVersionInfo
    {
        private readonly CdsLogger m_logger;
        private const uint s_soapMethodType = ResultCode.CER_METHOD_SOAP_GDEVICE_VER_INFO;
        private readonly string[] m_serialNumberList;
        private deviceVersionInfoType[] m_devicesForResponse;

        public GetDeviceVersionInfo(string[] i_serialNumberList)
        {
            m_serialNumberList = i_serialNumberList;
            m_logger = new CdsLogger(i_serialNumberList == null ? null : string.Join(",", i_serialNumberList));
        }

        public deviceVersionInfoResponseType Execute()
        {
            m_logger.Info("[Param]serialNumberList cnt = {0}", m_serialNumberList?.Length);

            // Every listed serial number is checked as the single-device calls check theirs.
            if (m_serialNumberList == null || m_serialNumberList.Length == 0 || m_serialNumberList.Any(string.IsNullOrEmpty))
            {
                responseType invalid = new responseType().ToParameterInvalidError(s_soapMethodType, "Invalid serialNumberList");
                m_logger.Error("{0:X}:stop:Invalid serialNumberList", invalid.resultCode);
                return CreateResponse(invalid);
            }
            return CreateResponse(WsCommonUtil.RunMainProcess(MainProcess, s_soapMethodType, "GetDeviceVersionInfo"));
        }

        private deviceVersionInfoResponseType CreateResponse(responseType i_response)
        {
            return new deviceVersionInfoResponseType
            {
                result = i_response.PressTimeStamp(),
                devices = i_response.IsSucceed() ? m_devicesForResponse : null,
            };
        }

        private responseType MainProcess(CdsServiceProvider i_provider)
        {
            var groups = i_provider.GetCurrentFirmComponents(m_serialNumberList)
                                   .Where(c => c.FirmType == CurrentFirmComponent.FirmTypeFirmGroup)
                                   .ToList();
            m_devicesForResponse = m_serialNumberList.Distinct()
                .Select(s => groups.FirstOrDefault(g => g.SerialNumber == s))
                .Where(g => g != null)
                .Select(g => new deviceVersionInfoType
                {
                    serialNumber = g.SerialNumber,
                    deviceFirmVersionBelongTo = g.FirmName,
                    deviceFirmVersion = g.FirmVersion,
                })
                .ToArray();
            m_logger.Info("devices with version info = {0}", m_devicesForResponse.Length);
            return new responseType().ToSucceed(s_soapMethodType);
        }
    }
}
