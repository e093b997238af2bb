/*
 * Handles a device's version-info post. It validates the serial number and request, converts the
 * reported firmware components, works out the device's base set group name and version, and stores
 * the components with that group info appended through FirmInfoUtil. Execute checks the serial,
 * then hands MainProcess to WsCommonUtil.RunMainProcess, which supplies the CdsServiceProvider.
 * Each step returns a responseType, and the first non-success ends the chain and is returned as
 * is. The only state is the serial number and request given to the constructor, which are
 * read-only afterwards.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    public class PostVersionInfo
    {
        private readonly CdsLogger m_logger;
        /// <summary>
        /// Passed to every responseType builder and utility call so that result codes are tagged
        /// with this operation.
        /// </summary>
        private const uint s_soapMethodType = 131072u;
        private readonly string m_serialNumber;
        private readonly versionInfoRequestType m_versionInfoRequest;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_serialNumber">シリアル番号</param>
        /// <param name="i_versionInfoRequest">現在のファームコンポーネントのファーム種別コードの種類の情報</param>
        public PostVersionInfo(string i_serialNumber, versionInfoRequestType i_versionInfoRequest)
        {
            m_serialNumber = i_serialNumber;
            m_versionInfoRequest = i_versionInfoRequest;
            m_logger = new CdsLogger(i_serialNumber);
        }

        public responseType Execute()
        {
            // Parameters are logged before any validation, so rejected requests still leave their
            // input in the log.
            LogParameter();

            // The serial number is checked before the main process; when it fails, RunMainProcess
            // is never called and no provider work happens.
            responseType result = Selnevel.BRIDEMEX.MC.CdsService.WS.Common.WsCommonUtil.CheckSerialNumber(s_soapMethodType, m_serialNumber);

            if (!result.IsSucceed())
            {
                m_logger.Error("{0:X}:stop:InvalidSerialNumber", result.resultCode);
                return CreateResponse(result);
            }
            // Both the main-process result and the invalid-serial result above pass through
            // CreateResponse, so every response from Execute carries a timestamp.
            return CreateResponse(Common.WsCommonUtil.RunMainProcess(MainProcess, s_soapMethodType, "PostVersionInfo").PressTimeStamp());
        }

        /// <summary>
        /// レスポンス作成
        /// </summary>
        /// <param name="i_response">レスポンス</param>
        /// <returns>作成したレスポンス</returns>
        protected responseType CreateResponse(responseType i_response)
        {
            // The same instance is stamped and returned, not a copy. The timestamp is the current
            // local time converted to UTC.
            responseType response = i_response;
            i_response.timestamp = DateTime.Now.ToUniversalTime();
            return response;
        }

        private responseType MainProcess(CdsServiceProvider i_provider)
        {
            m_logger.Info("Check Parameter");
            // The order matters. Parameters are checked before any database work, and the update
            // at the end runs only if conversion and group lookup succeeded, so a failing step
            // leaves the stored components untouched by this method.
            responseType response = CheckParameter();
            if (!response.IsSucceed())
            {
                m_logger.Warn("checkParameter interrupted");
                return response;
            }

            m_logger.Info("Setup Update CurrentFirmComponent");
            IList<CurrentFirmComponent> currentFirmComponentAndGroupVersionList;

            response = GetCurrentFirmComponentAndGroupVersions(i_provider, out currentFirmComponentAndGroupVersionList);
            if (!response.IsSucceed())
            {
                m_logger.Warn("getCrntFirmCompAndGrpVerList interrupted");
                return response;
            }

            m_logger.Info("Update CurrentFirmComponent");
            response = Common.FirmInfoUtil.UpdateCurrentFirmComponents(s_soapMethodType, i_provider, m_serialNumber, currentFirmComponentAndGroupVersionList);
            if (!response.IsSucceed())
            {
                m_logger.Warn("updateCurFirmCompoInfo interrupted");
                return response;
            }

            // The update's result is returned whether or not it succeeded; the check above only
            // adds a warning.
            return response;
        }

        private responseType CheckParameter()
        {
            // Rejects a null request, a null or empty component list, and a null or empty
            // areaCode. Null entries inside a non-empty list are not rejected here and go on to
            // conversion.
            if (m_versionInfoRequest == null ||
                m_versionInfoRequest.currentFirmComponentList == null ||
                m_versionInfoRequest.currentFirmComponentList.Length == 0 ||
                m_versionInfoRequest.areaCode == null ||
                m_versionInfoRequest.areaCode.Length == 0)
            {
                responseType parameterInvalidError = new responseType().ToParameterInvalidError(s_soapMethodType, "Invalid VersionInfoRequest");
                m_logger.Error("{0:X}:stop:Invalid VersionInfoRequest", parameterInvalidError.resultCode);
                return parameterInvalidError;
            }
            return new responseType().ToSucceed(s_soapMethodType);
        }

        private responseType GetCurrentFirmComponentAndGroupVersions(CdsServiceProvider i_provider, out IList<CurrentFirmComponent> o_currentFirmComponentAndGroupVersions)
        {
            o_currentFirmComponentAndGroupVersions = null;

            IList<CurrentFirmComponent> currentFirmComponentList = null;

            try
            {
                // The ?. leaves the list null if conversion returns null, and later steps then
                // receive null. A conversion exception becomes a system error carrying its
                // message, not a DB error.
                currentFirmComponentList = Common.FirmInfoUtil.ConvertFirmComponents(s_soapMethodType, m_serialNumber, m_versionInfoRequest.currentFirmComponentList)
                    ?.ToList();
            }
            catch (Exception ex)
            {
                responseType systemError = new responseType().ToSystemError(s_soapMethodType, ex.Message);
                m_logger.Warn("ConvertComponentInfo interrupted. ResultCode:{0:X}", systemError.resultCode);
                m_logger.Warn(ex);
                return systemError;
            }

            DeviceProduct deviceProduct;
            responseType response = Common.FirmInfoUtil.GetDeviceProduct(s_soapMethodType, i_provider, m_serialNumber, out deviceProduct);
            if (!response.IsSucceed())
            {
                // A no-firm-info error is tolerated. The device product is treated as unknown and
                // the group name and version stay at their defaults. Any other error aborts.
                if (!response.IsNoFirmInfoError())
                {
                    m_logger.Warn("getDeviceProduct interrupted");
                    return response;
                }
                deviceProduct = null;
            }
            // "N/A" remains the group name and version whenever no device product was found.
            string basisSetGroupName = "N/A";
            string basisSetGroupVersion = "N/A";
            if (deviceProduct != null)
            {
                IList<CurrentFirmComponent> excludeComponentList;
                // The base set lookup on the next step uses the list this call returns, not the
                // full converted list.
                response = Common.FirmInfoUtil.GetExcludedCurrentFirmComponents(s_soapMethodType, i_provider, deviceProduct.DeviceProductCode, currentFirmComponentList, out excludeComponentList);
                if (!response.IsSucceed())
                {
                    m_logger.Warn("getExcludeCrntFirmCompList interrupted");
                    return response;
                }

                response = Common.FirmInfoUtil.GetBaseSetGroupNameAndVersion(s_soapMethodType, i_provider, deviceProduct.DeviceProductCode, excludeComponentList, out basisSetGroupName, out basisSetGroupVersion);
                if (!response.IsSucceed())
                {
                    m_logger.Warn("getBaseSetInfo interrupted");
                    return response;
                }
            }

            // The full converted list is logged together with the resolved or default group name
            // and version.
            Common.WsCommonUtil.LogFirmInfo(m_serialNumber, basisSetGroupName, basisSetGroupVersion, currentFirmComponentList);

            // The out list is assigned only here, so on every earlier failure the caller receives
            // null.
            response = Common.FirmInfoUtil.AppendFirmGroupInfoToCurrentFirmComponent(s_soapMethodType, basisSetGroupName, basisSetGroupVersion, currentFirmComponentList, out o_currentFirmComponentAndGroupVersions);
            if (!response.IsSucceed())
            {
                m_logger.Warn("addFirmGroupComponent interrupted");
            }

            // The response is returned whether or not it succeeded; a failure above only adds a
            // warning.
            return response;
        }

        private void LogParameter()
        {
            m_logger.Info("[Param]serialNumber = " + m_serialNumber);
            if (m_versionInfoRequest == null)
            {
                m_logger.Info("[Param]versionInfoRequest is null");
                return;
            }

            m_logger.Info("[Param]versionInfoRequest.areaCode = {0}", m_versionInfoRequest.areaCode);

            if (m_versionInfoRequest.currentFirmComponentList == null)
            {
                m_logger.Info("[Param]versionInfoRequest.currentFirmComponentList is null");
                return;
            }
            m_logger.Info("[Param]versionInfoRequest.currentFirmComponentList cnt = {0}", m_versionInfoRequest.currentFirmComponentList.Length);

            m_logger.Info("[Param]firmType,firmVersion");
            // Each entry is logged by position. A null entry is shown with its index, e.g. a null
            // third entry logs "currentFirmComponentList[2] = null", while others log firmType and
            // firmVersion.
            for (int i = 0; i < m_versionInfoRequest.currentFirmComponentList.Length; i++)
            {
                if (m_versionInfoRequest.currentFirmComponentList[i] == null)
                {
                    m_logger.Info("[Param]versionInfoRequest.currentFirmComponentList[{0}] = null", i);
                }
                else
                {
                    m_logger.Info("[Param]{0},{1}", m_versionInfoRequest.currentFirmComponentList[i].firmType, m_versionInfoRequest.currentFirmComponentList[i].firmVersion);
                }
            }
        }
    }
}
