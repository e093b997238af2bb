/*
 * Handles an incoming error report. If the report's timestamp has Local kind, it is converted to
 * UTC. The parameters are logged, the serial number is checked, and a request with no error body
 * is rejected. Otherwise a success response is returned.
 */
using System;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;

namespace Selnevel.BRIDEMEX.MC.CdsService
{
    public class PostErrorInfo
    {
        private readonly CdsLogger m_logger;
        private readonly string m_serialNumber;

        public PostErrorInfo(string i_serialNumber)
        {
            m_serialNumber = i_serialNumber;
            m_logger = new CdsLogger(i_serialNumber);
        }

        public responseType Execute(errorInfoRequestType i_oErrorInfoRequest)
        {
            // Correct the time zone for Timestamp.
            // .NETにおける DateTime.Local に相当するPGの実装ではタイムゾーンによってはUTCからの整合性がうまく取れないため、
            // 強制的に取れるようにする。（DateTimeKindパラメータを見て、Localの場合はUniversalに変換する。）
            var timestamp = i_oErrorInfoRequest?.error?.timestamp;
            // Only Local-kind values are converted; Utc and Unspecified values pass through
            // unchanged. A null request or a null error yields a null timestamp, so the write
            // below is skipped.
            if (timestamp.HasValue && timestamp.Value.Kind == DateTimeKind.Local)
            {
                i_oErrorInfoRequest.error.timestamp = timestamp.Value.ToUniversalTime();
            }

            // Logging runs before the serial check, so even rejected requests leave their
            // parameters in the log.
            LogParameter(i_oErrorInfoRequest);

            var checkResult = WsCommonUtil.CheckSerialNumber(s_soapMethodType, m_serialNumber);

            if (!checkResult.IsSucceed())
            {
                m_logger.Error($"{checkResult.resultCode:X}:stop:InvalidSerialNumber");
                return checkResult;
            }

            // This runs after the serial check, so an invalid serial number is reported ahead of a
            // missing error body.
            if (i_oErrorInfoRequest?.error == null)
            {
                return new responseType().ToParameterInvalidError(s_soapMethodType, "Invalid ErrorInfoRequest");
            }


            // With method type 0x120000 the success code is 0x120000 | 0x01000000 = 0x01120000.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        private void LogParameter(errorInfoRequestType i_oErrorInfoRequest)
        {
            m_logger.Info($"[logParameter] serialNumber = {m_serialNumber}");
            if (i_oErrorInfoRequest?.error == null)
            {
                m_logger.Info(i_oErrorInfoRequest == null ? "errorInfoRequest is null" : "errorInfoRequest.error is null");
                return;
            }
            m_logger.Info($"errorInfoRequest.error.details = {i_oErrorInfoRequest.error.details}, resultCode = {i_oErrorInfoRequest.error.resultCode}, timestamp = {i_oErrorInfoRequest.error.timestamp}");

        }

        /// <summary>
        /// Method code that is OR-ed into every resultCode this class builds.
        /// </summary>
        private static uint s_soapMethodType = 0x120000u;
    }
}
