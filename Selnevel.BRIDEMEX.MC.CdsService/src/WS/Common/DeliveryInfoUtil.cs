/*
 * Wraps CdsServiceProvider reads and writes of firmware delivery records so that each call reports
 * its outcome as a responseType instead of throwing. Every method follows the same pattern. It
 * clears its out value, calls the provider inside a try, and turns a missing record into a
 * no-delivery-info error or a null update result into a system error. Any exception becomes a DB
 * error with the exception logged. Otherwise the method returns success tagged with the caller's
 * SOAP method type. The methods share no state except the static logger, and the out value should
 * not be relied on unless the result is success.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS.Common
{
    public static class DeliveryInfoUtil
    {
        /// <summary>
        /// One NLog logger named after this class is shared by all the static methods; it is used
        /// only for tracing and error logging.
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// ファーム配布ベース情報取得
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_serialNumber">シリアル番号</param>
        /// <param name="i_statuses">ファーム配布ベース情報の配布ステータス(nullは指定なし)</param>
        /// <param name="o_firmDeliveryBase">ファーム配布ベース情報</param>
        /// <returns>通信結果</returns>
        public static responseType GetFirmDeliveryBase(uint i_soapMethodType, CdsServiceProvider i_provider, string i_serialNumber, IEnumerable<DeliveryStatus> i_statuses, out FirmDeliveryBase o_firmDeliveryBase)
        {
            s_logger.Trace("start.");

            // An out parameter must be assigned on every path, so it is nulled first; if the
            // provider throws, the caller gets null alongside the DB error.
            o_firmDeliveryBase = null;

            try
            {
                // The provider may yield several bases for the serial number and statuses; only
                // the first in the provider's order is kept, and an empty sequence gives null. A
                // null sequence would make FirstOrDefault throw ArgumentNullException, which the
                // catch below reports as a DB error.
                o_firmDeliveryBase = i_provider.GetFirmDeliveryBases(i_serialNumber, i_statuses).FirstOrDefault();
                if (o_firmDeliveryBase is null)
                {
                    responseType noDeliveryInfo = new responseType().ToNoDeliveryInfoError(i_soapMethodType, "FirmDeliveryBaseInfo data is not exist");
                    // The {0:X} format writes the result code in hexadecimal, e.g. a code of 255
                    // is logged as FF.
                    s_logger.Error("{0:X}:FirmDeliveryBase data not exist.", noDeliveryInfo.resultCode);
                    return noDeliveryInfo;
                }
            }
            catch (Exception ex)
            {
                // Every exception lands here, including a NullReferenceException from a null
                // provider, and is reported as a DB error rather than rethrown.
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.GetFirmDeliveryBases interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            // Reached only when a record was found, so success here means the out value is
            // non-null.
            return new responseType().ToSucceed(i_soapMethodType);
        }

        /// <summary>
        /// ファーム配布ベース情報取得（配布IDで指定）
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_serialNumber">シリアル番号</param>
        /// <param name="i_deliveryId">配布ID</param>
        /// <param name="o_firmDeliveryBase">ファーム配布ベース情報</param>
        /// <returns>通信結果</returns>
        public static responseType GetFirmDeliveryBase(uint i_soapMethodType, CdsServiceProvider i_provider, string i_serialNumber, long i_deliveryId, out FirmDeliveryBase o_firmDeliveryBase)
        {
            s_logger.Trace("start.");

            o_firmDeliveryBase = null;

            try
            {
                o_firmDeliveryBase = i_provider.GetFirmDeliveryBase(i_deliveryId);
                // A record fetched by delivery ID that belongs to another serial number gets the
                // same not-exist error as a missing one. The null test comes first so SerialNumber
                // is never read on null, and the string comparison is ordinal and case-sensitive.
                if (o_firmDeliveryBase is null || o_firmDeliveryBase.SerialNumber != i_serialNumber)
                {
                    responseType noDeliveryInfo = new responseType().ToNoDeliveryInfoError(i_soapMethodType, "FirmDeliveryBaseInfo data is not exist");
                    s_logger.Error("{0:X}:FirmDeliveryBase data not exist", noDeliveryInfo.resultCode);
                    return noDeliveryInfo;
                }
            }
            catch (Exception ex)
            {
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.GetFirmDeliveryBase interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            return new responseType().ToSucceed(i_soapMethodType);
        }

        /// <summary>
        /// ファーム配布ベース情報更新
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_firmDeliveryBase">ファーム配布ベース情報</param>
        /// <returns>通信結果</returns>
        public static responseType UpdateFirmDeliveryBase(uint i_soapMethodType, CdsServiceProvider i_provider, FirmDeliveryBase i_firmDeliveryBase)
        {
            s_logger.Trace("start.");

            try
            {
                // Success is judged only by a non-null return from SetFirmDeliveryBase. A null
                // return becomes a system error, which keeps it apart from the DB error used for
                // exceptions.
                if (i_provider.SetFirmDeliveryBase(i_firmDeliveryBase) is null)
                {
                    responseType systemError = new responseType().ToSystemError(i_soapMethodType, "invalid result at update FirmDeliveryBaseInfo");
                    s_logger.Error("{0:X}:Invalid result at update FirmDeliveryBase", systemError.resultCode);
                    return systemError;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the update map to a DB error, so callers can tell a provider
                // failure from the null-result system error above.
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.SetFirmDeliveryBase interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            return new responseType().ToSucceed(i_soapMethodType);
        }

        /// <summary>
        /// ファーム配布情報取得
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_deliveryId">配布ID</param>
        /// <param name="o_firmDelivery">ファーム配布情報</param>
        /// <returns>通信結果</returns>
        public static responseType GetFirmDelivery(uint i_soapMethodType, CdsServiceProvider i_provider, long i_deliveryId, out FirmDelivery o_firmDelivery)
        {
            s_logger.Trace("start.");

            o_firmDelivery = null;

            try
            {
                // Unlike the base lookups, this fetch is by delivery ID alone and does not compare
                // any serial number.
                o_firmDelivery = i_provider.GetFirmDelivery(i_deliveryId);
                if (o_firmDelivery == null)
                {
                    responseType noDeliveryInfo = new responseType().ToNoDeliveryInfoError(i_soapMethodType, "FirmDeliveryInfo data is not exist");
                    s_logger.Error("{0:X}:FirmDelivery data not exist.", noDeliveryInfo.resultCode);
                    return noDeliveryInfo;
                }
            }
            catch (Exception ex)
            {
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.GetFirmDelivery interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            return new responseType().ToSucceed(i_soapMethodType);
        }

        /// <summary>
        /// ファーム配布情報更新
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_firmDelivery">ファーム配布情報</param>
        /// <returns>通信結果</returns>
        public static responseType UpdateFirmDelivery(uint i_soapMethodType, CdsServiceProvider i_provider, FirmDelivery i_firmDelivery)
        {
            s_logger.Trace("start.");

            try
            {
                // As with the base update, a null result is the only failure signal besides an
                // exception.
                if (i_provider.SetFirmDelivery(i_firmDelivery) == null)
                {
                    responseType systemError = new responseType().ToSystemError(i_soapMethodType, "invalid result at update FirmDeliveryInfo");
                    s_logger.Error("{0:X}:Invalid result at update FirmDelivery", systemError.resultCode);
                    return systemError;
                }
            }
            catch (Exception ex)
            {
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.SetFirmDelivery interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            return new responseType().ToSucceed(i_soapMethodType);
        }

        /// <summary>
        /// 選択済み追加ファームセット情報取得
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_deliveryId">配布ID</param>
        /// <param name="o_selectedAdditionalSets">選択済み追加ファームセット情報</param>
        /// <returns>通信結果</returns>
        public static responseType GetSelectedAdditionalSets(uint i_soapMethodType, CdsServiceProvider i_provider, long i_deliveryId, out IEnumerable<SelectedAdditionalSet> o_selectedAdditionalSets)
        {
            s_logger.Trace("start.");

            o_selectedAdditionalSets = null;

            try
            {
                // There is no null or empty check here. An empty collection, or whatever the
                // provider returns, is passed through with a success result, unlike the
                // single-record getters that treat absence as an error.
                o_selectedAdditionalSets = i_provider.GetSelectedAdditionalSets(i_deliveryId);
            }
            catch (Exception ex)
            {
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.GetSelectedAdditionalSets interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            return new responseType().ToSucceed(i_soapMethodType);
        }

        /// <summary>
        /// 更新方法情報取得
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_deliveryId">配布ID</param>
        /// <param name="o_updateWays">更新方法情報</param>
        /// <returns>通信結果</returns>
        public static responseType GetUpdateWays(uint i_soapMethodType, CdsServiceProvider i_provider, long i_deliveryId, out IEnumerable<UpdateWay> o_updateWays)
        {
            s_logger.Trace("start.");

            o_updateWays = null;

            try
            {
                // Like the additional-set getter, any result, including an empty one, counts as
                // success; only an exception turns into an error.
                o_updateWays = i_provider.GetUpdateWays(i_deliveryId);
            }
            catch (Exception ex)
            {
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.GetUpdateWays interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            return new responseType().ToSucceed(i_soapMethodType);
        }

        /// <summary>
        /// コンポーネント種別ごとのファームバージョン情報取得
        /// </summary>
        /// <param name="i_soapMethodType">メソッド種別</param>
        /// <param name="i_provider">CDSサービスのDBアクセスクラス</param>
        /// <param name="i_deliveryId">配布ID</param>
        /// <param name="o_firmDeliveryComponents">コンポーネント種別ごとのファームバージョン情報</param>
        /// <returns>通信結果</returns>
        public static responseType GetDlFirmDeliveryComponents(uint i_soapMethodType, CdsServiceProvider i_provider, long i_deliveryId, out IEnumerable<FirmDeliveryComponent> o_firmDeliveryComponents)
        {
            s_logger.Trace("start.");

            o_firmDeliveryComponents = null;

            try
            {
                // This is the only getter that passes an extra argument (true) to the provider.
                // Any returned collection, empty or not, yields success.
                o_firmDeliveryComponents = i_provider.GetFirmDeliveryComponents(i_deliveryId, true);
            }
            catch (Exception ex)
            {
                responseType dbError = new responseType().ToDbError(i_soapMethodType, ex);
                s_logger.Error("CdsServiceProvider.GetFirmDeliveryComponents interrupted. ResultCode:{0:X}", dbError.resultCode);
                s_logger.Error(ex);
                return dbError;
            }

            return new responseType().ToSucceed(i_soapMethodType);
        }
    }
}
