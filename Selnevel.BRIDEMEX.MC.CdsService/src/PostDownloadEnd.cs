/*
 * Handles a device's end-of-download report for a firmware delivery. Execute converts a local
 * device timestamp to UTC, logs the request and checks the serial number, then passes MainProcess
 * to WsCommonUtil.RunMainProcess, which supplies the CdsServiceProvider. MainProcess validates the
 * request, loads the delivery base record by serial number and delivery id, and accepts only
 * status 3. It then maps the top four bits of the reported result code to a new status, saves the
 * base record, and loads, fills and saves the delivery record. The same method type constant goes
 * to every check and response builder.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using Selnevel.BRIDEMEX.MC.DTO.DeliveryMA;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService
{
    public class PostDownloadEnd
    {
        #region Constructor

        /// <summary>
        /// Holds the serial number for all later checks and lookups; the request body arrives later
        /// through Execute.
        /// </summary>
        public PostDownloadEnd(string i_serialNumber)
        {
            m_serialNumber = i_serialNumber;
            m_logger = new CdsLogger(i_serialNumber);
        }

        #endregion Constructor

        #region Public method

        /// <summary>
        /// Returns the first failing response or the final update's response; PressTimeStamp is
        /// applied to RunMainProcess's result, while a failed serial check is returned without it.
        /// </summary>
        public responseType Execute(downloadEndRequestType i_oDownloadEndRequest)
        {
            // windows時間の場合はutcに変換してdbに登録する
            DateTime? timestamp = i_oDownloadEndRequest?.result?.timestamp;
            // A null request, result or timestamp makes this comparison false; Utc and Unspecified
            // values are kept as received.
            if (timestamp?.Kind == DateTimeKind.Local)
            {
                // Writes back into the caller's request object, so the log lines below and the
                // device end time stored in MainProcess both see the UTC value.
                i_oDownloadEndRequest.result.timestamp = timestamp.Value.ToUniversalTime();
            }

            LogParameter(i_oDownloadEndRequest);

            // The serial number is checked before any database work; on failure RunMainProcess is
            // never called.
            var response = WsCommonUtil.CheckSerialNumber(s_soapMethodType, m_serialNumber);

            if (response.IsSucceed() == false)
            {
                m_logger.Error("{0:X}:stop:InvalidSerialNumber", response.resultCode);
                return response;
            }

            return WsCommonUtil.RunMainProcess((provider) =>
            {
                // Reassigns the captured response so the lambda returns the main process result.
                response = MainProcess(i_oDownloadEndRequest, provider);

                if (response.IsSucceed() == false)
                {
                    m_logger.Warn("postFirmDownloadEnd interrupted");
                }

                return response;
            }, s_soapMethodType, "PostDownloadEnd").PressTimeStamp();
        }

        #endregion Public method

        #region Private method

        /// <summary>
        /// パラメーターのチェック
        /// </summary>
        /// <param name="i_downloadEndRequest">ダウンロード終了送信データ</param>
        private responseType CheckParameter(downloadEndRequestType i_downloadEndRequest)
        {
            m_logger.Info("checkParameter");

            // Both null checks are needed because MainProcess dereferences result without checking
            // it again.
            if (i_downloadEndRequest == null || i_downloadEndRequest.result == null)
            {
                var response = new responseType().ToParameterInvalidError(s_soapMethodType, "Invalid DownloadEndRequest");

                m_logger.Error("{0:X}stop:Invalid DownloadEndRequest", response.resultCode);

                return response;
            }

            // Only firmware deliveries are handled; any other kind is rejected before any record
            // is read.
            if (i_downloadEndRequest.deliveryKind != DeliveryKind.firm)
            {
                var response = new responseType().ToParameterInvalidError(s_soapMethodType, "delivery kind error");

                m_logger.Error("{0:X}:i_oDownloadEndRequest.deliveryKind={1}, is not firm", response.resultCode, i_downloadEndRequest.deliveryKind);

                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// 本処理
        /// </summary>
        /// <param name="i_downloadEndRequest">ダウンロード終了送信データ</param>
        /// <param name="i_provider">DBアクセスクラス</param>
        private responseType MainProcess(downloadEndRequestType i_downloadEndRequest, CdsServiceProvider i_provider)
        {
            m_logger.Trace("Setup Update FirmDelivery");

            // パラメータチェック
            m_logger.Trace("Check Parameter");
            var response = CheckParameter(i_downloadEndRequest);
            if (response.IsSucceed() == false)
            {
                m_logger.Warn("checkParameter interrupted");
                return response;
            }

            // 配信情報（firm）ベースを取得
            FirmDeliveryBase firmBase;
            // firmBase is used only after success; this lookup uses both serial number and
            // delivery id.
            response = DeliveryInfoUtil.GetFirmDeliveryBase(s_soapMethodType, i_provider, m_serialNumber, i_downloadEndRequest.deliveryId, out firmBase);
            if (response.IsSucceed() == false)
            {
                m_logger.Warn("GetFirmDeliveryBase interrupted");
                return response;
            }

            // FirmDeliveryのステータスが3以外の場合はエラー
            if (firmBase._Status != 3)
            {
                response = new responseType().ToInvalidDeliveryInfo(s_soapMethodType, "invalid DeliveryStatus");
                m_logger.Error("{0:X}:invalid status[{1}]", response.resultCode, firmBase.Status);
                return response;
            }

            // 各ステータス設定
            switch (GetDownloadResultFrom(i_downloadEndRequest))
            {
                // Top four bits zero gives status 4, e.g. resultCode 0x00000012.
                case 0x00000000:
                    firmBase._Status = 4;
                    firmBase.ResultCode = i_downloadEndRequest.result.resultCode;

                    break;

                // Example: resultCode 0xF3000010 (negative as an int) masks to 0xF0000000;
                // GetOperatorFrom gives 0x03000000, which divided by 0x01000000 stores 3 in
                // _OperatorTypeCan.
                case 0xF0000000:
                    firmBase._Status = 8;
                    firmBase.ResultCode = i_downloadEndRequest.result.resultCode;
                    firmBase._OperatorTypeCan = GetOperatorFrom(i_downloadEndRequest.result.resultCode) / 0x01000000;

                    break;

                case 0x80000000:
                    firmBase._Status = 7;
                    firmBase.ResultCode = i_downloadEndRequest.result.resultCode;

                    break;

                // Any other top nibble, such as 0x40000000, leaves status 3 and the stored result
                // code unchanged, yet the base record is still written and the end times below are
                // still set.
                default:
                    break;
            }

            // The base record is saved before the delivery record is read, so a failure here
            // returns with the delivery record untouched.
            response = DeliveryInfoUtil.UpdateFirmDeliveryBase(s_soapMethodType, i_provider, firmBase);
            if (response.IsSucceed() == false)
            {
                m_logger.Info("DeliveryInfoUtil.UpdateFirmDeliveryBase interrupted");
                return response;
            }

            // 配信情報（firm）を取得
            Selnevel.BRIDEMEX.MC.CdsService.Model.FirmDelivery firmDelivery;
            // Read by delivery id alone, unlike the base lookup.
            response = DeliveryInfoUtil.GetFirmDelivery(s_soapMethodType, i_provider, i_downloadEndRequest.deliveryId, out firmDelivery);
            if (response.IsSucceed() == false)
            {
                m_logger.Info("DeliveryInfoUtil.GetFirmDelivery interrupted");
                return response;
            }

            // ステータス以外の値を設定
            // 結果詳細
            firmDelivery.ResultDetail = i_downloadEndRequest.result.details ?? "";

            // Status 7, 8 or an unchanged 3 stamp the server end time in UTC and copy the device
            // time, which may be null.
            if (firmBase._Status != 4)
            {
                firmDelivery.DeliveryEndTime = DateTime.UtcNow;

                // 配信終了時刻
                firmDelivery.DeliveryEndDeviceTime = i_downloadEndRequest.result.timestamp;
            }

            m_logger.Trace("Update FirmDelivery");

            // ステータス以外の値の更新
            response = DeliveryInfoUtil.UpdateFirmDelivery(s_soapMethodType, i_provider, firmDelivery);

            return response;
        }


        /// <summary>
        /// Keeps bits 28 to 31; the int is sign-extended to long, but the mask drops the extended
        /// bits, so -1 gives 0xF0000000.
        /// </summary>
        private static uint GetDownloadResultFrom(downloadEndRequestType i_downloadEndRequest)
        {
            return (uint)(i_downloadEndRequest.result.resultCode & 0xF0000000L);
        }


        /// <summary>
        /// Keeps bits 24 to 27 in place, e.g. 0xF3000010 gives 0x03000000; the caller divides to
        /// bring them down to 0 to 15.
        /// </summary>
        private static int GetOperatorFrom(int i_resultCode)
        {
            return (int)(i_resultCode & 0x0F000000L);
        }

        // Logger
        private void LogParameter(downloadEndRequestType i_downloadEndRequest)
        {
            m_logger.Info("serialNumber = {0}", m_serialNumber);

            // Stops at the first null level so no field of a missing object is read.
            if (i_downloadEndRequest == null)
            {
                m_logger.Trace("downloadEndRequest is null");
                return;
            }

            m_logger.Trace("downloadEndRequest.deliveryId = {0}", i_downloadEndRequest.deliveryId);
            m_logger.Trace("downloadEndRequest.deliveryKind = {0}", i_downloadEndRequest.deliveryKind);

            if (i_downloadEndRequest.result == null)
            {
                m_logger.Trace("downloadEndRequest.result is null");
                return;
            }

            m_logger.Trace("downloadEndRequest.result.details = {0}", i_downloadEndRequest.result.details);
            m_logger.Trace("downloadEndRequest.result.resultCode = {0}", i_downloadEndRequest.result.resultCode);
            m_logger.Trace("downloadEndRequest.result.timestamp = {0}", i_downloadEndRequest.result.timestamp);
        }

        #endregion Private method

        #region private variables

        private readonly CdsLogger m_logger;
        /// <summary>
        /// Passed to the serial number check, every response builder and RunMainProcess.
        /// </summary>
        private const uint s_soapMethodType = 0x000A0000;
        private readonly string m_serialNumber;

        #endregion private variables
    }
}
