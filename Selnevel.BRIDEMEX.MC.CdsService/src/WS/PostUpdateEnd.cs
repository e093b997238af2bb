/*
 * Records the end of a firmware update reported by a device. It validates the serial number and
 * the request, closes the matching delivery records, and refreshes the firmware component versions
 * stored for that serial number. Execute logs the input, checks the serial number, then passes
 * MainProcess to WsCommonUtil.RunMainProcess, which supplies the provider. MainProcess runs its
 * steps in a fixed order and stops at the first result that is not a success, returning that
 * result as it is. CreateCurrentFirmComponentList fills two lists: the excluded list feeds the
 * delivery update, and the full list feeds the final component update.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    public class PostUpdateEnd
    {
        private readonly CdsLogger m_logger;
        /// <summary>
        /// Method type code passed to every responseType builder and check in this class, so each
        /// result produced here carries the same value.
        /// </summary>
        private const uint s_soapMethodType = 0x000C0000u;
        private readonly string m_serialNumber;
        /// <summary>
        /// CheckParameter ensures currentFirmComponentList and result are non-null before
        /// MainProcess reads them. LogParameter runs earlier and handles the null cases itself.
        /// </summary>
        private readonly updateEndRequestType m_updateEndRequest;

        public PostUpdateEnd(string i_serialNumber, updateEndRequestType i_updateEndRequest)
        {
            this.m_serialNumber = i_serialNumber;
            this.m_updateEndRequest = i_updateEndRequest;
            // Only a timestamp with Local kind is converted; Utc and Unspecified values are kept
            // as given. The null-conditional chain lets a null request or null result through, so
            // CheckParameter can report them later instead of the constructor throwing.
            if (i_updateEndRequest?.result?.timestamp.Kind == DateTimeKind.Local)
            {
                // The UTC value is written back into the request's result, so both the log and
                // DeliveryEndDeviceTime later see the converted time.
                this.m_updateEndRequest.result.timestamp = i_updateEndRequest.result.timestamp.ToUniversalTime();
            }
            this.m_logger = new CdsLogger(i_serialNumber);
        }

        public responseType Execute()
        {
            // Logging comes first so the raw parameters are recorded even when the serial number
            // check rejects the call.
            this.LogParameter();
            responseType response = WsCommonUtil.CheckSerialNumber(s_soapMethodType, this.m_serialNumber);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Error("{0:X}:stop:InvalidSerialNumber", response.resultCode);
                return this.CreateResponse(response);
            }
            // RunMainProcess receives a lambda rather than a provider, so MainProcess only ever
            // runs with the provider handed to it. Its result goes through PressTimeStamp and then
            // CreateResponse.
            return this.CreateResponse(WsCommonUtil.RunMainProcess((provider) => this.MainProcess(provider), s_soapMethodType, "PostUpdateEnd").PressTimeStamp());
        }
        private responseType CreateResponse(responseType i_response)
        {
            // Every response returned by Execute, success or failure, gets the server's current
            // time in UTC.
            i_response.timestamp = DateTime.Now.ToUniversalTime();
            return i_response;
        }

        private responseType MainProcess(CdsServiceProvider i_provider)
        {
            this.m_logger.Info("Check Parameter");
            responseType response = this.CheckParameter();
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("CheckParameter interrupted");
                return response;
            }

            // Both lists start as null inside CreateCurrentFirmComponentList; the early return
            // below keeps them from being used if it fails before assigning them.
            IList<CurrentFirmComponent> excludedCurrentFirmComponentAndGroupVersions;
            IList<CurrentFirmComponent> currentFirmComponentAndGroupVersions;
            response = this.CreateCurrentFirmComponentList(i_provider, out excludedCurrentFirmComponentAndGroupVersions, out currentFirmComponentAndGroupVersions);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("CreateCurrentFirmComponentList interrupted");
                return response;
            }

            this.m_logger.Info("Update DeliveryInfo");
            // The excluded list is copied with ToList before being passed. A null list stays null,
            // which makes UpdateDeliveryInfo skip the per-component version update.
            response = this.UpdateDeliveryInfo(i_provider, excludedCurrentFirmComponentAndGroupVersions != null ? excludedCurrentFirmComponentAndGroupVersions.ToList() : null);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("UpdateDeliveryInfo interrupted");
                return response;
            }

            IList<CurrentFirmComponent> currentFirmComponents;
            // Reads the components already stored for this serial number after the delivery
            // update. The list only decides whether the component update below runs.
            response = this.GetCurrentFirmComponents(i_provider, out currentFirmComponents);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("GetCurrentFirmComp interrupted");
                return response;
            }

            this.m_logger.Info("Update Current Firm Components");
            // When nothing is stored (null or empty list), no update runs and the successful
            // result of GetCurrentFirmComponents is returned. Otherwise the update is called with
            // the request-derived list that carries the group entries, not with the list just
            // read.
            if (currentFirmComponents != null && currentFirmComponents.Any())
            {
                response = FirmInfoUtil.UpdateCurrentFirmComponents(s_soapMethodType, i_provider, this.m_serialNumber, currentFirmComponentAndGroupVersions);
                if (response.IsSucceed() == false)
                {
                    // The failure is only logged here; its result still reaches the return below.
                    this.m_logger.Warn("UpdateFirmComponent interrupted");
                }
            }

            return response;
        }

        private responseType CheckParameter()
        {
            // A null request, component list or result all map to the same parameter-invalid
            // error. An empty component list passes and is handled later as the "N/A" case.
            if (this.m_updateEndRequest == null || this.m_updateEndRequest.currentFirmComponentList == null || this.m_updateEndRequest.result == null)
            {
                responseType response = new responseType().ToParameterInvalidError(s_soapMethodType, "Invalid UpdateEndRequest");
                this.m_logger.Error("{0:X}:stop:Invalid UpdateEndRequest", response.resultCode);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        private responseType CreateCurrentFirmComponentList(CdsServiceProvider i_provider, out IList<CurrentFirmComponent> o_excludedCurrentFirmComponentAndGroupVersions, out IList<CurrentFirmComponent> o_currentFirmComponentAndGroupVersions)
        {
            o_excludedCurrentFirmComponentAndGroupVersions = null;
            o_currentFirmComponentAndGroupVersions = null;
            IList<CurrentFirmComponent> currentFirmComponents = null;
            try
            {
                // Converts the request's component array into the stored model type. Any exception
                // thrown by the conversion becomes a system error carrying the exception message
                // rather than a DB error.
                currentFirmComponents = FirmInfoUtil.ConvertFirmComponents(s_soapMethodType, this.m_serialNumber, this.m_updateEndRequest.currentFirmComponentList)?.ToList();
            }
            catch (Exception ex)
            {
                this.m_logger.Warn("ConvertComponentInfo interrupted.");
                this.m_logger.Warn(ex);
                return new responseType().ToSystemError(s_soapMethodType, ex.Message);
            }

            DeviceProduct deviceProduct;
            // A failed lookup is tolerated only when it is the no-firm-info error. The device
            // product is then treated as unknown, and the group name and version stay "N/A".
            responseType response = FirmInfoUtil.GetDeviceProduct(s_soapMethodType, i_provider, this.m_serialNumber, out deviceProduct);
            if (response.IsSucceed() == false)
            {
                if (response.IsNoFirmInfoError() == false)
                {
                    this.m_logger.Warn("getDeviceProduct interrupted");
                    return response;
                }
                else
                {
                    deviceProduct = null;
                }
            }

            string groupName = "N/A";
            string groupVersion = "N/A";
            IList<CurrentFirmComponent> excludedCurrentFirmGroupProductList = null;
            // The group lookup needs both a known device product and at least one component;
            // otherwise the excluded list stays null and the placeholders remain. Example: device
            // product known and three components reported → the excluded list is fetched, then the
            // group name and version are resolved from it.
            if (deviceProduct != null && currentFirmComponents.Any())
            {
                response = FirmInfoUtil.GetExcludedCurrentFirmComponents(s_soapMethodType, i_provider, deviceProduct.DeviceProductCode, currentFirmComponents, out excludedCurrentFirmGroupProductList);
                if (response.IsSucceed() == false)
                {
                    this.m_logger.Warn("getExcludeCurrentFirmComponentList interrupted.");
                    return response;
                }

                // The base-set group name and version are derived from the excluded list, not from
                // the full component list.
                response = FirmInfoUtil.GetBaseSetGroupNameAndVersion(s_soapMethodType, i_provider, deviceProduct.DeviceProductCode, excludedCurrentFirmGroupProductList, out groupName, out groupVersion);
                if (response.IsSucceed() == false)
                {
                    this.m_logger.Warn("getBaseSetInfo interrupted.");
                    return response;
                }
            }

            WsCommonUtil.LogFirmInfo(this.m_serialNumber, groupName, groupVersion, currentFirmComponents);

            // With no components reported, both outputs become a single FIRM-GROUP entry whose
            // name and version are "N/A", and the append steps below are skipped.
            if (!currentFirmComponents.Any())
            {
                this.m_logger.Info("Add \"N/A\". (Firm GroupName, GroupVersion)");
                // Two separate instances are built, so the two lists never share an entry object.
                o_excludedCurrentFirmComponentAndGroupVersions = new List<CurrentFirmComponent>() { new CurrentFirmComponent()
                {
                    SerialNumber = this.m_serialNumber,
                    FirmType = "FIRM-GROUP",
                    FirmName = "N/A",
                    FirmVersion = "N/A",
                } };

                o_currentFirmComponentAndGroupVersions = new List<CurrentFirmComponent>() { new CurrentFirmComponent()
                {
                    SerialNumber = this.m_serialNumber,
                    FirmType = "FIRM-GROUP",
                    FirmName = "N/A",
                    FirmVersion = "N/A",
                } };

                return response;
            }

            // The excluded list is null when the device product was unknown. The excluded output
            // then stays null, and UpdateDeliveryInfo skips the version update.
            if (excludedCurrentFirmGroupProductList != null)
            {
                response = FirmInfoUtil.AppendFirmGroupInfoToCurrentFirmComponent(s_soapMethodType, groupName, groupVersion, excludedCurrentFirmGroupProductList, out o_excludedCurrentFirmComponentAndGroupVersions);
                if (response.IsSucceed() == false)
                {
                    this.m_logger.Warn("addFirmGroupComponent(excluded) interrupted.");
                    return response;
                }
            }

            // Runs for every non-empty component list, passing groupName and groupVersion even
            // when both are still "N/A".
            response = FirmInfoUtil.AppendFirmGroupInfoToCurrentFirmComponent(s_soapMethodType, groupName, groupVersion, currentFirmComponents, out o_currentFirmComponentAndGroupVersions);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Warn("addFirmGroupComponent interrupted.");
                return response;
            }

            return response;
        }

        /// <summary>
        /// Updates the delivery's base record, then the delivery record, then the version field of
        /// each delivery component. Each step runs only if the previous one succeeded.
        /// </summary>
        private responseType UpdateDeliveryInfo(CdsServiceProvider i_provider, IList<CurrentFirmComponent> i_currentFirmComponents)
        {
            DTO.MA.FirmDeliveryBase firmDeliveryBase;
            responseType response = DeliveryInfoUtil.GetFirmDeliveryBase(s_soapMethodType, i_provider, this.m_serialNumber, this.m_updateEndRequest.deliveryId, out firmDeliveryBase);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Info("DeliveryInfoUtil.GetFirmDeliveryBase interrupted");
                return response;
            }

            FirmDelivery firmDelivery;
            response = DeliveryInfoUtil.GetFirmDelivery(s_soapMethodType, i_provider, this.m_updateEndRequest.deliveryId, out firmDelivery);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Info("DeliveryInfoUtil.GetFirmDelivery interrupted");
                return response;
            }

            // Only the top four bits of the device result code choose the status. Example:
            // 0x80000012 & 0xF0000000 = 0x80000000 → Error. 0x00000005 → 0 → Complete. 0x40000001
            // → 0x40000000 matches neither, so the status read from storage is kept.
            uint resultCode = (uint)(this.m_updateEndRequest.result.resultCode & 0xF0000000);
            if (resultCode == 0x00000000)
            {
                firmDeliveryBase.Status = DTO.MA.DeliveryStatus.Complete;
            }
            else if (resultCode == 0x80000000)
            {
                firmDeliveryBase.Status = DTO.MA.DeliveryStatus.Error;
            }

            // The full code, not the masked value, is stored whichever branch ran.
            firmDeliveryBase.ResultCode = this.m_updateEndRequest.result.resultCode;
            response = DeliveryInfoUtil.UpdateFirmDeliveryBase(s_soapMethodType, i_provider, firmDeliveryBase);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Info("DeliveryInfoUtil.UpdateFirmDeliveryBase interrupted");
                return response;
            }

            // A null detail text is stored as an empty string.
            firmDelivery.ResultDetail = this.m_updateEndRequest.result.details ?? string.Empty;
            // DeliveryEndTime is the server clock in UTC. DeliveryEndDeviceTime is the time the
            // device reported, converted to UTC in the constructor only if it was marked Local.
            firmDelivery.DeliveryEndTime = DateTime.UtcNow;
            firmDelivery.DeliveryEndDeviceTime = this.m_updateEndRequest.result.timestamp;
            response = DeliveryInfoUtil.UpdateFirmDelivery(s_soapMethodType, i_provider, firmDelivery);
            if (response.IsSucceed() == false)
            {
                this.m_logger.Info("DeliveryInfoUtil.UpdateFirmDelivery interrupted");
                return response;
            }

            // A null list comes from the unknown-device-product path. In that case the delivery
            // records are still updated, but no component versions are.
            if (i_currentFirmComponents != null)
            {
                response = this.UpdateCurrentFirmComponentVersion(i_provider, i_currentFirmComponents);
            }

            return response;
        }

        /// <summary>
        /// Loads the delivery's components once. For each reported component, it sets
        /// FirmVersionUpd on every delivery component with the same FirmType and saves each one
        /// separately. If two reported entries share a FirmType, the later one's version is written
        /// last. An exception becomes a DB error, and saves already made are not reverted by this
        /// method.
        /// </summary>
        private responseType UpdateCurrentFirmComponentVersion(CdsServiceProvider i_provider, IList<CurrentFirmComponent> i_currentFirmComponents)
        {
            try
            {
                var firmDeliveryComponents = i_provider.GetFirmDeliveryComponents(this.m_updateEndRequest.deliveryId);
                foreach (var currentFirmComponent in i_currentFirmComponents)
                {
                    // A reported type with no matching delivery component is skipped without
                    // error.
                    List<FirmDeliveryComponent> targetComponents = firmDeliveryComponents.Where(p => p.FirmType == currentFirmComponent.FirmType).ToList();

                    if (targetComponents.Any())
                    {
                        foreach (FirmDeliveryComponent firmDeliveryComponent in targetComponents)
                        {
                            firmDeliveryComponent.FirmVersionUpd = currentFirmComponent.FirmVersion;
                            i_provider.SetFirmDeliveryComponent(firmDeliveryComponent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, ex);
                this.m_logger.Warn("Update FirmCompVersion process interrupted. ResultCode:{0:X}", response.resultCode);
                this.m_logger.Warn(ex);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        private responseType GetCurrentFirmComponents(CdsServiceProvider i_provider, out IList<CurrentFirmComponent> o_currentFirmComponents)
        {
            this.m_logger.Trace("Get CurrentFirmComp");
            o_currentFirmComponents = null;

            try
            {
                var currentFirmComponents = i_provider.GetCurrentFirmComponents(this.m_serialNumber);
                // A null result from the provider leaves the out list null, which MainProcess
                // treats the same as an empty list.
                o_currentFirmComponents = currentFirmComponents?.ToList();
            }
            catch (Exception ex)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, ex);
                this.m_logger.Warn("CdsServiceProvider.GetCurrentFirmComponentsWithSerialStarts interrupted. ResultCode:{0:X}", response.resultCode);
                this.m_logger.Warn(ex);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Each section is null-checked separately because this runs before CheckParameter. A null
        /// request stops logging after the serial number, and a null result stops it after the
        /// component list.
        /// </summary>
        private void LogParameter()
        {
            this.m_logger.Info("serialNumber = {0}", this.m_serialNumber);
            if (this.m_updateEndRequest == null)
            {
                this.m_logger.Info("updateEndRequest is null");
                return;
            }

            this.m_logger.Info("updateEndRequest.deliveryId = {0}", this.m_updateEndRequest.deliveryId);

            if (this.m_updateEndRequest.currentFirmComponentList == null)
            {
                this.m_logger.Info("updateEndRequest.currentFirmComponentList is null");
            }
            else
            {
                this.m_logger.Info("[Param]updateEndRequest.currentFirmComponentList cnt = {0}", this.m_updateEndRequest.currentFirmComponentList.Length);
                this.m_logger.Info("[Param]firmType,firmVersion");
                // Null array entries are logged by index instead of being dereferenced.
                for (int index = 0; index < this.m_updateEndRequest.currentFirmComponentList.Length; index++)
                {
                    if (this.m_updateEndRequest.currentFirmComponentList[index] == null)
                    {
                        this.m_logger.Info("[Param]updateEndRequest.currentFirmComponentList[{0}] = null", index);
                    }
                    else
                    {
                        this.m_logger.Info("[Param]{0},{1}", this.m_updateEndRequest.currentFirmComponentList[index].firmType, this.m_updateEndRequest.currentFirmComponentList[index].firmVersion);
                    }
                }
            }

            if (this.m_updateEndRequest.result == null)
            {
                this.m_logger.Info("updateEndRequest.result is null");
                return;
            }

            this.m_logger.Info("updateEndRequest.result.details = {0}", this.m_updateEndRequest.result.details);
            this.m_logger.Info("updateEndRequest.result.resultCode = {0}", this.m_updateEndRequest.result.resultCode);
            this.m_logger.Info("updateEndRequest.result.timestamp = {0}", this.m_updateEndRequest.result.timestamp);
        }
    }
}
