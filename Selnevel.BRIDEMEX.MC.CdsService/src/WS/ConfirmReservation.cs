/*
 * Answers a reservation check for a serial number. It finds that serial's delivery base in WaitCom
 * or New status and builds a deliveryType describing update ways, the base set, the firmware group
 * version and additional sets. When the found delivery's id equals the requested one, it first
 * re-reads the base set. If the base set is not Public, the delivery is cancelled; otherwise the
 * delivery moves to DeliveryWait and gets its download start time. MainProcess leaves its output
 * in the two response fields, which CreateResponse reads afterwards and copies only when the
 * result succeeded. Finding no delivery counts as success with no delivery data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    public class ConfirmReservation
    {
        private readonly CdsLogger m_logger;
        private readonly string m_serialNumber;
        private readonly long m_deliveryId;

        /// <summary>
        /// Set by SetDeliveryInfoForResponse and read by CreateResponse; it stays 0 when no
        /// delivery was found or the delivery was cancelled.
        /// </summary>
        private long m_deliveryIdForResponse;
        /// <summary>
        /// Built only after every lookup in SetDeliveryInfoForResponse succeeds, and reset to null
        /// on later failures.
        /// </summary>
        private deliveryType m_deliveryInfoForResponse;

        /// <param name="i_serialNumber"></param>
        /// <param name="i_deliveryId"></param>
        public ConfirmReservation(string i_serialNumber, long i_deliveryId)
        {
            m_serialNumber = i_serialNumber;
            m_deliveryId = i_deliveryId;
            m_logger = new CdsLogger(i_serialNumber);
        }

        public reservationResponseType Execute()
        {
            LogParameter();
            //*************************************************
            // ログ内容にシリアルナンバーが含まれるのでログ制御モジュールが見つかったあとにシリアルナンバーチェックを行う
            //*************************************************
            {
                // シリアルナンバーチェック
                responseType checkResult = WsCommonUtil.CheckSerialNumber(s_soapMethodType, m_serialNumber);
                // シリアルナンバー不正なら抜ける
                if (!checkResult.IsSucceed())
                {
                    m_logger.Error($"{checkResult.resultCode:X}:stop:InvalidSerialNumber");
                    // The result is a failure, so CreateResponse attaches no delivery data.
                    return CreateResponse(checkResult);
                }
            }

            // CreateResponse reads the fields that MainProcess filled during this call, so it must
            // run after RunMainProcess returns.
            return CreateResponse(WsCommonUtil.RunMainProcess(provider => MainProcess(provider), s_soapMethodType, "ConfirmReservation").PressTimeStamp());
        }

        protected reservationResponseType CreateResponse(responseType i_response)
        {
            // i_response must be non-null here, since its timestamp is written without a check.
            i_response.timestamp = DateTime.Now.ToUniversalTime();

            var response = new reservationResponseType { result = i_response };

            // On failure only result is filled, and deliveryId keeps its default.
            if (i_response.IsSucceed())
            {
                // On the no-delivery and cancel paths this copies 0, and deliveryInfo is left
                // unset.
                response.deliveryId = m_deliveryIdForResponse;

                if (m_deliveryInfoForResponse != null)
                {
                    response.deliveryInfo = m_deliveryInfoForResponse;
                }
            }

            return response;
        }

        private responseType MainProcess(CdsServiceProvider i_provider)
        {
            m_logger.Info("Confirm Reservation");

            // フラグ以外の結果が返ってきた場合は、そのまま返す。
            FirmDelivery firmDelivery = null;
            // Only deliveries in WaitCom or New status are considered.
            responseType oResult = DeliveryInfoUtil.GetFirmDeliveryBase(s_soapMethodType, i_provider, m_serialNumber, new List<DeliveryStatus> { DeliveryStatus.WaitCom, DeliveryStatus.New }, out var firmDeliveryBase);
            if (!oResult.IsSucceed())
            {
                // 「該当する情報が存在しない」のを正常の結果として返す
                if (oResult.IsNoDeliveryInfoError())
                {
                    // The code is 0x01080000, and the response carries deliveryId 0 and no
                    // deliveryInfo.
                    var response = new responseType().ToSucceed(s_soapMethodType);
                    m_logger.Info($"{response.resultCode:X}:No delivery information(normal)");
                    return response;
                }

                // ログを記録する
                m_logger.Info("getFirmDeliveryBaseInfo interrupted");
                return oResult;
            }

            // 新規予約IDを取得した場合は、もともと取得していた「旧ファームの予約ID」を「新規予約ID」で上書きするのが、ここの役割です。
            // （同じ月に配送対象ファームが増えると、最初に取得した無償化配送情報（FirmDelivery）では一つのビットしか立っていないため、
            //    新規ファームに対してUPDが中止されてしまうことへの対応のつもり）
            if (m_deliveryId == firmDeliveryBase.DeliveryId)
            {
                // ===== フォールバック機能対応の場合、値は変わる可能性があるので、再取得
                oResult = GetBasesetInfo(i_provider, firmDeliveryBase.BaseSetId, out var baseSet);
                if (!oResult.IsSucceed())
                {
                    m_logger.Warn("GetBasesetInfo interrupted");
                    return oResult;
                }

                // Any status other than Public cancels the delivery. If that update succeeds, the
                // caller gets success with deliveryId 0 and no delivery info.
                if (BaseStatus.Public != baseSet.Status)
                {
                    // ファームバージョンの配送情報を更新(キャンセル)
                    firmDeliveryBase.Status = DeliveryStatus.Cancel;
                    firmDeliveryBase.OperatorTypeCan = OperatorType.Cds;
                    oResult = DeliveryInfoUtil.UpdateFirmDeliveryBase(s_soapMethodType, i_provider, firmDeliveryBase);
                    m_logger.Info("Cancel. Firm status is not public.");
                    return oResult;
                }

                // Loaded here because UpdateDeliveryInfo needs it, and that method runs only under
                // the same id match.
                oResult = DeliveryInfoUtil.GetFirmDelivery(s_soapMethodType, i_provider, firmDeliveryBase.DeliveryId, out firmDelivery);
                if (!oResult.IsSucceed())
                {
                    m_logger.Warn("getFirmDeliveryInfo interrupted");
                    return oResult;
                }
            }

            // Building the response data before any status write means missing update ways or
            // components abort with nothing written.
            oResult = SetDeliveryInfoForResponse(i_provider, firmDeliveryBase);
            if (!oResult.IsSucceed())
            {
                // m_deliveryIdForResponse was already assigned at the start of
                // SetDeliveryInfoForResponse, so it is reset here.
                m_deliveryIdForResponse = 0;
                m_deliveryInfoForResponse = null;
                m_logger.Warn("SetDeliveryInfoForResponse interrupted");
                return oResult;
            }

            if (m_deliveryId == firmDeliveryBase.DeliveryId)
            {
                oResult = UpdateDeliveryInfo(i_provider, firmDeliveryBase, firmDelivery);
                if (!oResult.IsSucceed())
                {
                    // A failed status update discards the delivery data already built, and the
                    // failure is returned below.
                    m_deliveryIdForResponse = 0;
                    m_deliveryInfoForResponse = null;
                    m_logger.Warn("UpdateDeliveryInfo interrupted");
                }
            }

            // When the ids differ, this is the success result from SetDeliveryInfoForResponse.
            return oResult;
        }

        /// <summary>
        /// baseSet情報取得
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_basesetId">basesetId</param>
        /// <param name="o_baseSet">取得したbaseSet</param>
        private responseType GetBasesetInfo(CdsServiceProvider i_provider, long i_basesetId, out BaseSet o_baseSet)
        {
            o_baseSet = null;
            try
            {
                o_baseSet = i_provider.GetBaseSet(i_basesetId);
                if (null == o_baseSet)
                {
                    // With method 0x80000 the code is 0x80000000 | 0x80000 | 0x01000000 | 0xF000 |
                    // 0x3 = 0x8108F003.
                    var failResponse = new responseType().ToNoFirmInfoError(s_soapMethodType, "no exist BaseSet");
                    m_logger.Error($"{failResponse.resultCode:X}:BaseSet not exist");
                    return failResponse;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the provider is reported as a DB error with low word 0xFFFE.
                var failResponse = new responseType().ToDbError(s_soapMethodType, ex);
                m_logger.Warn($"CdsServiceProvider.GetBaseSet interrupted. ResultCode:{failResponse.resultCode:X}");
                m_logger.Warn(ex);
                return failResponse;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// SetDeliveryInfoForResponse
        /// </summary>
        private responseType SetDeliveryInfoForResponse(CdsServiceProvider i_provider, FirmDeliveryBase i_firmDeliveryBase)
        {
            // This is assigned first because GetFirmDeliveryComponentInfo reads the field instead
            // of taking the id as a parameter.
            m_deliveryIdForResponse = i_firmDeliveryBase.DeliveryId;

            // ファームバージョンの配送情報を取得
            responseType oResult = DeliveryInfoUtil.GetSelectedAdditionalSets(s_soapMethodType, i_provider, m_deliveryIdForResponse, out var selectedAdditionalSets);
            if (!oResult.IsSucceed())
            {
                // ログを記録する
                m_logger.Info("DeliveryInfoUtil.GetSelectedAdditionalSets interrupted");
                return oResult;
            }

            oResult = DeliveryInfoUtil.GetUpdateWays(s_soapMethodType, i_provider, m_deliveryIdForResponse, out var updateWays);
            if (!oResult.IsSucceed())
            {
                // ログを記録する
                m_logger.Info("DeliveryInfoUtil.GetUpdateWays interrupted");
                return oResult;
            }

            // An empty list is a NoDeliveryInfo failure. MainProcess returns it as an error,
            // because the no-info-is-success rule applies only to the base lookup.
            if (!updateWays.Any())
            {
                var failResponse = new responseType().ToNoDeliveryInfoError(s_soapMethodType, "UpdateInfo data is not exist");
                m_logger.Error($"{failResponse.resultCode:X}:UpdateWay data not exist");
                return failResponse;
            }

            // This depends on m_deliveryIdForResponse having been set above.
            oResult = GetFirmDeliveryComponentInfo(i_provider, out var firmDC);
            if (!oResult.IsSucceed())
            {
                // ログを記録する
                m_logger.Info("GetFirmDeliveryComponentInfo interrupted");
                return oResult;
            }

            // 呼び出し<-SDCへのレスポンスに情報をセットしていく
            m_deliveryInfoForResponse = new deliveryType
            {
                updateTypeList = updateWays.Select(p => new updateType { id = p.UpdateId, value = p.Value }).ToArray(),
                operatorType = (int)i_firmDeliveryBase.OperatorTypeRsv,
                deliveryTime = new deliveryTimeType
                {
                    timeSettingType = (int)i_firmDeliveryBase.TimeSettingsType,
                    currentTime = DateTime.Now.ToUniversalTime(),
                    deliveryTime = i_firmDeliveryBase.DeliveryTime.ToUniversalTime()
                },
                installSetInfo = new installSetType
                {
                    baseSetInfo = new baseSetType
                    {
                        baseSetId = i_firmDeliveryBase.BaseSetId,
                        firmGroupVersion = firmDC.FirmVersionRsv,
                        firmLabel = i_firmDeliveryBase.FirmLabel
                    },
                    selectedAdditionalSetInfoList = selectedAdditionalSets.Select(p => new additionalSetType
                    {
                        additionalSetId = p.AdditionalSetId,
                        firmLabel = p.FirmLabel,
                        requiredInstallation = true
                    }).ToArray()
                }
            };

            // The deliveryType sends both times in UTC and marks every selected additional set as
            // required. Its group version comes from the first FIRM-GROUP component. oResult here
            // is GetFirmDeliveryComponentInfo's success.
            return oResult;
        }

        /// <summary>
        ///  ファームウェア配送コンポーネント情報
        /// </summary>
        /// <returns></returns>
        private responseType GetFirmDeliveryComponentInfo(CdsServiceProvider i_provider, out FirmDeliveryComponent o_firmDeliveryComponent)
        {
            o_firmDeliveryComponent = null;
            try
            {
                // Only components of type FIRM-GROUP are read; when several exist, the first is
                // used.
                var firmDCs = i_provider.GetFirmDeliveryComponents(m_deliveryIdForResponse, "FIRM-GROUP");
                if (!firmDCs.Any())
                {
                    // An empty list gives code 0x81080004, which MainProcess returns as a failure.
                    var failResponse = new responseType().ToNoDeliveryInfoError(s_soapMethodType, "FirmcomponentVersionInfo data is not exist");
                    m_logger.Error($"{failResponse.resultCode:X}:FirmcDeliveryCmponent data not exist");
                    return failResponse;
                }

                o_firmDeliveryComponent = firmDCs.First();
            }
            catch (Exception ex)
            {
                var failResponse = new responseType().ToDbError(s_soapMethodType, ex);
                m_logger.Warn($"CdsServiceProvider.GetFirmDeliveryComponents interrupted. ResultCode:{failResponse.resultCode:X}");
                m_logger.Warn(ex);
                return failResponse;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// firm配送情報の更新
        /// </summary>
        private responseType UpdateDeliveryInfo(CdsServiceProvider i_provider, FirmDeliveryBase i_firmDeliveryBase, FirmDelivery i_firmDelivery)
        {
            // ファームバージョンの配送情報を更新
            i_firmDeliveryBase.Status = DeliveryStatus.DeliveryWait;
            // The base moves to DeliveryWait before the start time is written, and a failure here
            // returns before FirmDelivery changes.
            responseType oResult = DeliveryInfoUtil.UpdateFirmDeliveryBase(s_soapMethodType, i_provider, i_firmDeliveryBase);
            if (!oResult.IsSucceed())
            {
                // ログを記録する
                m_logger.Info("DeliveryInfoUtil.UpdateFirmDeliveryBase interrupted");
                return oResult;
            }

            // (t_firmd)ダウンロード実施日時の記録
            i_firmDelivery.DeliveryStartTime = DateTime.UtcNow;
            // i_firmDelivery is non-null here, because MainProcess calls this method only after
            // loading it under the same id match.
            return DeliveryInfoUtil.UpdateFirmDelivery(s_soapMethodType, i_provider, i_firmDelivery);
        }


        /// <summary>
        /// パラメーターのログを出力する
        /// </summary>
        private void LogParameter()
        {
            m_logger.Info($"serialNumber = {m_serialNumber}");
            m_logger.Info($"deliveryId = {m_deliveryId}");
        }

        /// <summary>
        /// Method code for this class; a success response carries 0x01080000.
        /// </summary>
        private static uint s_soapMethodType = 0x80000u;
    }
}
