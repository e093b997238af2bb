/*
 * Starts a firmware update for one delivery. After logging and the serial check, MainProcess runs
 * inside WsCommonUtil.RunMainProcess. It loads the delivery base, requires Received status, loads
 * the matching FirmDelivery, sets the base to Updating and then records the update start time.
 * Each step returns the first failing response as it is, so later reads and writes run only after
 * every earlier step succeeded. The main-process result then receives a UTC timestamp through
 * PressTimeStamp.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService
{
    /// <summary>
    /// Update開始クラス
    /// </summary>
    public class PostUpdateStart
    {
        private readonly CdsLogger m_logger;
        /// <summary>
        /// With this method code a success is 0x010B0000 and a parameter error is 0x810BF010.
        /// </summary>
        private const uint s_soapMethodType = 0xB0000u;
        private readonly string m_serialNumber;

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        /// <param name="i_serialNumber"></param>
        public PostUpdateStart(string i_serialNumber)
        {
            m_serialNumber = i_serialNumber;
            m_logger = new CdsLogger(i_serialNumber);
        }

        /// <summary>
        /// 配送ID
        /// </summary>
        /// <param name="i_nDeliveryId"></param>
        public responseType Execute(long i_nDeliveryId)
        {
            m_logger.Info($"[Param]serialNumber = {m_serialNumber}");
            m_logger.Info($"[Param]deliveryId = {i_nDeliveryId}");

            // The null start value is always replaced by the serial check result before it is
            // read.
            responseType oResult = null;

            //*************************************************
            // ログ内容にシリアルナンバーが含まれるのでログ制御モジュールが見つかったあとにシリアルナンバーチェックを行う
            //*************************************************
            {
                // シリアルナンバーチェック
                oResult = WsCommonUtil.CheckSerialNumber(s_soapMethodType, m_serialNumber);
                // シリアルナンバー不正なら抜ける
                if (!oResult.IsSucceed())
                {
                    // The code is logged in hex, for example 810BF010 for an invalid serial.
                    m_logger.Error($"{oResult.resultCode:X}:stop:InvalidSerialNumber");
                    return oResult;
                }
            }

            // Only the main-process path goes through PressTimeStamp; the serial-failure return
            // above does not.
            return WsCommonUtil.RunMainProcess(provider => MainProcess(i_nDeliveryId, provider), s_soapMethodType, "PostUpdateStart").PressTimeStamp();
        }
        private responseType MainProcess(long i_nDeliveryId, CdsServiceProvider provider)
        {
            // DeliveryInfo更新情報設定
            m_logger.Info("Setup Update FirmDeliveryInfo");

            // 配送情報取得
            // ===== m_firh_delivery_baseの取得
            responseType oResult = DeliveryInfoUtil.GetFirmDeliveryBase(s_soapMethodType, provider, m_serialNumber, i_nDeliveryId, out FirmDeliveryBase firstFirmDeliveryBase);
            if (!oResult.IsSucceed())
            {
                // ログを記録する
                m_logger.Info("DeliveryInfoUtil.GetFirmDeliveryBase interrupted");
                return oResult;
            }

            // Only a Received delivery may start; any other status, including one already
            // Updating, yields ToInvalidDeliveryInfo with code 0x80000000 | 0xB0000 | 0x01000000 |
            // 0xF000 | 0xF = 0x810BF00F.
            if (DeliveryStatus.Received != firstFirmDeliveryBase.Status)
            {
                oResult = new responseType().ToInvalidDeliveryInfo(s_soapMethodType);
                m_logger.Error($"{oResult.resultCode:X}:invalid status[{firstFirmDeliveryBase.Status}]");
                return oResult;
            }

            m_logger.Trace("Get FirmDelivery");
            // ===== t_firmのレコードを取得
            oResult = DeliveryInfoUtil.GetFirmDelivery(s_soapMethodType, provider, i_nDeliveryId, out FirmDelivery firmDelivery);
            if (!oResult.IsSucceed())
            {
                // ログを記録する
                m_logger.Warn("getFirmDeliveryInfo interrupted");
                return oResult;
            }

            // ===== ステータスの更新
            firstFirmDeliveryBase.Status = DeliveryStatus.Updating;
            // The base status is written before the start time; a failure here returns before
            // FirmDelivery is modified.
            oResult = DeliveryInfoUtil.UpdateFirmDeliveryBase(s_soapMethodType, provider, firstFirmDeliveryBase);
            if (!oResult.IsSucceed())
            {
                // ログを記録する
                m_logger.Warn("updateFirmDeliveryBaseInfo interrupted");
                return oResult;
            }
            
            
            // ===== (t_firm)Update開始日時の記録
            firmDelivery.UpdateStartTime = DateTime.UtcNow;
            // The result of this last write is the method's result, so a failure here reaches the
            // caller as is.
            return DeliveryInfoUtil.UpdateFirmDelivery(s_soapMethodType, provider, firmDelivery);
        }
    }
}
