/*
 * Decides, for one device serial number, whether a firmware delivery should be created, and
 * records the outcome in the delivery tables. Execute checks the serial number and then hands
 * MainProcess to WsCommonUtil.RunMainProcess, which supplies the CdsServiceProvider. MainProcess
 * runs a fixed chain of steps: settle earlier pending deliveries, read the device's current
 * components, apply product-specific exclusions, load rule files, walk the public base sets from
 * newest group version down, block version-down updates, flag which components need delivery or
 * download, and insert the delivery rows. Each step returns a responseType, and the chain stops at
 * the first failure, usually after writing a PreDeliveryError record through
 * CreateAndSaveNonexecDeliInfo. Per-request results are kept in the fields m_deliveryId,
 * m_deliveryInfo and m_bImpossibleDeliveryDecision, and CreateResponse copies the first two into
 * the reply only when the final result succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using Selnevel.BRIDEMEX.MC.DTO;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    /// <summary>
    /// GetDeliveryInfo
    /// </summary>
    public class GetDeliveryInfo
    {
        /// <summary>
        /// m_logger
        /// </summary>
        private readonly CdsLogger m_logger;

        /// <summary>
        /// UPDATE_POSSIBLE_STATUS_UNIDENTIFIED
        /// </summary>
        private const int UPDATE_POSSIBLE_STATUS_UNIDENTIFIED = 0;

        /// <summary>
        /// UPDATE_POSSIBLE_STATUS_UNNECESSARY
        /// </summary>
        private const int UPDATE_POSSIBLE_STATUS_UNNECESSARY = 1;

        /// <summary>
        /// UPDATE_POSSIBLE_STATUS_NECESSARY
        /// </summary>
        private const int UPDATE_POSSIBLE_STATUS_NECESSARY = 2;

        /// <summary>
        /// Config key - AllowNAUpdate
        /// </summary>
        private const string ConfigKeyAllowNAUpdate = "AllowNAUpdate";

        /// <summary>
        /// Config value - on
        /// </summary>
        private const string ConfigValueAllowNAUpdateOn = "on";

        /// <summary>
        /// Soapmethod type
        /// </summary>
        private static uint s_soapMethodType = 196608u;

        /// <summary>
        /// serialNumber
        /// </summary>
        private readonly string m_serialNumber;

        /// <summary>
        /// deliveryId
        /// </summary>
        private long m_deliveryId;

        /// <summary>
        /// deliveryInfo
        /// </summary>
        private deliveryType m_deliveryInfo;

        /// <summary>
        /// impossible delivery decision
        /// </summary>
        private bool m_bImpossibleDeliveryDecision;

        /// <summary>
        /// CFirmData
        /// </summary>
        private class CFirmData
        {
            /// <summary>
            /// base information
            /// </summary>
            public BaseSetInfo BaseSetInfo { get; set; }

            /// <summary>
            /// additional information
            /// </summary>
            public List<AdditionalSet> AdditionalSetList { get; } = new List<AdditionalSet>();

            /// <summary>
            /// firmware component information
            /// </summary>
            public List<CFirmComponentInfo> FirmComponentInfoList { get; } = new List<CFirmComponentInfo>();

            /// <summary>
            /// diff
            /// </summary>
            public int CompatibilityInfoDiff { get; set; } = 1;
        }

        /// <summary>
        /// CFirmComponentInfo
        /// </summary>
        private class CFirmComponentInfo
        {
            /// <summary>
            /// firmComponent
            /// </summary>
            public FirmComponent FirmComponent { get; set; }

            /// <summary>
            /// downloadFlag
            /// </summary>
            public bool DownloadFlag { get; set; }

            /// <summary>
            /// requiredDelivery
            /// </summary>
            public bool DeliveryFlag { get; set; }

            /// <summary>
            /// currentFirmVer
            /// </summary>
            public string CurrentFirmVersion { get; set; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="i_serialNumber">Serial Number</param>
        public GetDeliveryInfo(string i_serialNumber)
        {
            // The serial number is fixed for the life of the instance and is used as the key for
            // every provider query and every row this class writes.
            this.m_serialNumber = i_serialNumber;
            this.m_logger = new CdsLogger(i_serialNumber);
        }

        /// <summary>
        /// Execute GetDelivery Executing processing.
        /// </summary>
        /// <returns>GetDeliveryInfo Response</returns>
        public deliveryInfoResponseType Execute()
        {
            // The serial number is logged before it is validated, so a rejected request still
            // leaves a record of what was asked for.
            LogParameter();

            //Check Serial Number
            var ret = Common.WsCommonUtil.CheckSerialNumber(s_soapMethodType, this.m_serialNumber);
            // An invalid serial number is answered straight away without running MainProcess, so
            // no delivery record of any kind is written for it.
            if (!ret.IsSucceed())
            {
                // The result code is written in hex, matching the other result-code log lines in
                // this class.
                m_logger.Error("{0:X}:stop:InvalidSerialNumber", ret.resultCode);
                return CreateResponse(ret);
            }

            //Main Process
            return CreateResponse(WsCommonUtil.RunMainProcess(provider => MainProcess(provider), s_soapMethodType,
                "GetDeliveryInfo").PressTimeStamp());
        }

        /// <summary>
        /// CreateResponse
        /// </summary>
        /// <param name="i_response">responseType</param>
        /// <returns>deliveryInfoResponseType</returns>
        private deliveryInfoResponseType CreateResponse(responseType i_response)
        {
            var response = new deliveryInfoResponseType();
            // The timestamp is set on the passed-in result object itself just before it is
            // wrapped; DateTime.Now.ToUniversalTime gives the same instant as DateTime.UtcNow.
            i_response.timestamp = DateTime.Now.ToUniversalTime();
            response.result = i_response;
            // deliveryId and deliveryInfo are copied only on success. On the update-unnecessary
            // path MainProcess sets them to 0 and null, so a successful reply then carries
            // deliveryId 0 and no delivery info.
            if (i_response.IsSucceed())
            {
                response.deliveryId = this.m_deliveryId;
                response.deliveryInfo = this.m_deliveryInfo;
            }

            return response;
        }

        /// <summary>
        /// MainProcess
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <returns>responseType</returns>
        private responseType MainProcess(CdsServiceProvider i_provider)
        {
            // The steps below must run in this order: each one consumes outputs of the previous
            // ones (component list, product code, rule files, chosen base set), and any failure
            // returns at once without running later steps.
            m_logger.Info("getDeliveryInfo");

            // 01
            m_logger.Trace("check exists Delivery/Version info");

            //[Inputs]:deliveryBases,serialNumber
            //[Outputs]:currentFirmComponent,Result(ret),Result(curFirmComponentList)
            List<CurrentFirmComponent> curFirmComponentList;
            // Besides reading the device's components, this step settles earlier pending
            // deliveries for the serial number: timed-out ones are marked Error, and one still
            // inside its timeout makes the whole request fail with business error 15.
            responseType ret = CheckDeliveryInfoAndVersion(i_provider, out curFirmComponentList);
            if (!ret.IsSucceed())
            {
                m_logger.Info("checkDeliveryInfoAndVersion interrupted");
                // The outcome of writing the PreDeliveryError record is discarded here, so the
                // caller always gets the original failure; when that failure is a DB error no
                // record is written at all.
                CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, ret);
                return ret;
            }

            //SpecificProductCode
            m_logger.Info("Specific DeviceProduct");

            //[Inputs]:serialNumber
            //[Outputs]:deviceProduct,Result(ret)
            DeviceProduct deviceProduct;
            // The product code found here drives the component exclusion, the public base-set
            // lookup and the version-down check further down.
            ret = FirmInfoUtil.GetDeviceProduct(s_soapMethodType, i_provider, this.m_serialNumber, out deviceProduct);
            if (!ret.IsSucceed())
            {
                m_logger.Info("FirmInfoUtil.GetDeviceProduct interrupted");
                CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, ret);
                return ret;
            }

            //Get Device Firm info
            string strDevGrpVer;
            int xptKind;
            List<CurrentFirmComponent> curFirmComponents;
            // Splits the raw list: the FIRM-GROUP row supplies the device's group version, every
            // other row becomes a component, and a CONTENTS_LIST_VER row also switches xptKind to
            // list exchange. The unsplit list is not used after this call.
            GetDeviceFirmInfo(curFirmComponentList, out curFirmComponents, out strDevGrpVer, out xptKind);

            // 02
            IList<CurrentFirmComponent> excludedCurrentFirmComponents;
            // From here on only the component list returned by FirmInfoUtil for this product code
            // is used for applicability checks, the version-down check and component flagging.
            ret = FirmInfoUtil.GetExcludedCurrentFirmComponents(s_soapMethodType, i_provider,
                deviceProduct.DeviceProductCode, curFirmComponents, out excludedCurrentFirmComponents);
            if (!ret.IsSucceed())
            {
                m_logger.Info("FirmInfoUtil.GetExcludedCurrentFirmComponents interrupted");
                CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, ret);
                return ret;
            }

            //03
            m_logger.Info("Get AttributeAllUpdate");

            //[Inputs]:none
            //[Outputs]:ruleFile,Result(ret),Result(rulefile)
            List<RuleFile> rulefile;
            // Rule files are read once and shared: both GetUpdateFirmData and GetEnableFirmUpFlag
            // look up the single rule file of a base set in this list.
            ret = GetRulefile(i_provider, out rulefile);
            if (!ret.IsSucceed())
            {
                m_logger.Info("GetRulefile interrupted");
                CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, ret);
                return ret;
            }

            // 04
            m_logger.Info("Get UpdateFirmData");

            //[Inputs]:strProductCode, strDevGrpVer, excludedCurFirmComponents, rulefile
            //[Outputs]:FirmData, Result(ret), need
            bool need;
            CFirmData firmData;
            // On success either need is false and firmData is null (newest applicable base set is
            // not newer than the device), or need is true and firmData describes the chosen base
            // set; every other outcome arrives as a failed response.
            ret = GetUpdateFirmData(i_provider, deviceProduct.DeviceProductCode, strDevGrpVer, excludedCurrentFirmComponents, rulefile, out firmData, out need);
            if (!ret.IsSucceed())
            {
                m_logger.Info("GetUpdateFirmData interrupted");
                CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, ret);
                return ret;
            }

            // 06
            if (!need)
            {
                // No update is needed, so the reply carries no delivery. An UpdateUnnecessary
                // record is written with a success code, and the write result becomes the call
                // result, so a failed write turns this otherwise successful request into a DB
                // error.
                this.m_deliveryId = 0;
                this.m_deliveryInfo = null;
                ret = CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.UpdateUnnecessary, new responseType().ToSucceed(s_soapMethodType));
                return ret;
            }

            // 05-2
            bool enableFirmUpFlag;
            // The flag can only become false when the chosen base set's rule file is of the Update
            // kind; for any other rule kind it stays true.
            ret = GetEnableFirmUpFlag(i_provider, deviceProduct.DeviceProductCode, firmData, excludedCurrentFirmComponents, rulefile, out enableFirmUpFlag);
            if (!ret.IsSucceed())
            {
                m_logger.Info("GetEnableFirmUpFlag");
                CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, ret);
                return ret;
            }

            // 05-3
            if (!enableFirmUpFlag)
            {
                // The update would lower at least one compared component version, so the request
                // is refused with business error 20. That code is recorded as PreDeliveryError; if
                // recording fails, the recording error is returned instead of error 20.
                this.m_deliveryId = 0;
                this.m_deliveryInfo = null;

                var versionDownResponse = new responseType().ToBusinessError(s_soapMethodType, 20u, "");
                ret = CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, versionDownResponse);
                if (ret.IsSucceed())
                {
                    return versionDownResponse;
                }
                else
                {
                    return ret;
                }
            }

            // firmData is a class instance and the method only sets its fields
            // (CompatibilityInfoDiff and the per-component flags and current versions); it does
            // not replace the object.
            ret = SetUpdateFirmComponent(i_provider, ref firmData, excludedCurrentFirmComponents, xptKind);
            if (!ret.IsSucceed())
            {
                m_logger.Info("setUpdateFirmComponent interrupted");
                CreateAndSaveNonexecDeliInfo(i_provider, DeliveryStatus.PreDeliveryError, ret);
                return ret;
            }

            // 06  createAndRegisterDeliInfo
            ret = CreateAndSaveDeliveryInfo(i_provider, deviceProduct, strDevGrpVer, firmData);
            if (!ret.IsSucceed())
            {
                m_logger.Info("CreateAndSaveDeliveryInfo interrupted");
                return ret;
            }

            // Logged only after all delivery rows were written, so this line marks a delivery that
            // now exists with status New.
            m_logger.Info("deliveryId = {0}, firmGroupName = {1}, firmGroupVersion = {2}", this.m_deliveryId, firmData.BaseSetInfo.FirmGroupName, firmData.BaseSetInfo.FirmGroupVersion);

            // Complete
            return ret;
        }

        /// <summary>
        /// Check firm returning information and device version information.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="o_curFirmComponentList"> device FirmComponent List and Group version</param>
        /// <returns>responseType</returns>
        private responseType CheckDeliveryInfoAndVersion(CdsServiceProvider i_provider, out List<CurrentFirmComponent> o_curFirmComponentList)
        {
            // The out list starts as null and is assigned only after a successful read, so every
            // early return leaves the caller with null.
            o_curFirmComponentList = null;
            List<FirmDeliveryBase> deliveryBases = null;

            //Get deliveryBases
            try
            {
                // Reads all delivery bases for this serial number, whatever their status;
                // CheckDeliveryStatus then picks out the pending ones.
                deliveryBases = i_provider.GetFirmDeliveryBases(new[] { this.m_serialNumber }).ToList();
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("GetFirmDeliveryBases interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            // Runs before the component read so that an active earlier delivery stops the request
            // before any further database work.
            var ret = CheckDeliveryStatus(i_provider, deliveryBases);
            if (!ret.IsSucceed())
            {
                return ret;
            }

            //Get device FirmComponent List and Group version
            try
            {
                // The result holds the FIRM-GROUP row together with the component rows;
                // GetDeviceFirmInfo separates them later.
                o_curFirmComponentList = i_provider.GetCurrentFirmComponents(this.m_serialNumber).ToList();
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("GetCurrentFirmComponents interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            // A device with no version rows at all is refused with business error 17, so the later
            // steps never work from an empty list.
            if (!o_curFirmComponentList.Any())
            {
                responseType response = new responseType().ToBusinessError(s_soapMethodType, 17u, "no version info");
                m_logger.Error("{0:X}:no version info", response.resultCode);
                return response;
            }

            // Success here means no pending delivery blocks the request and at least one version
            // row exists.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Check delivery status.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_firmDeliveryBases">Firm delivery information</param>
        /// <returns>responseType</returns>
        private responseType CheckDeliveryStatus(CdsServiceProvider i_provider, IEnumerable<FirmDeliveryBase> i_firmDeliveryBases)
        {
            //get to valid delivery info.
            if (i_firmDeliveryBases == null)
            {
                // A null sequence is treated as having no pending deliveries.
                return new responseType().ToSucceed(s_soapMethodType);
            }

            // Only deliveries in these four states count as pending and are subject to the timeout
            // check; records in any other state, including the PreDeliveryError and
            // UpdateUnnecessary records this class writes, are never looked at again here.
            var checkTimeoutStatus = new List<DeliveryStatus>() {
                DeliveryStatus.New,
                DeliveryStatus.Receiving,
                DeliveryStatus.DeliveryWait,
                DeliveryStatus.WaitCom,
            };
            // Each pending delivery is handled fully, timeout check and status update, before
            // moving to the next.
            foreach (var targetDelivery in i_firmDeliveryBases.Where(d => checkTimeoutStatus.Contains(d.Status)))
            {
                FirmDelivery firmDelivery = null;
                try
                {
                    // The detail row is needed because it holds DeliveryStartTime, which
                    // CheckDeliveryTimeout prefers over the base row's scheduled time.
                    firmDelivery = i_provider.GetFirmDelivery(targetDelivery.DeliveryId);
                }
                catch (Exception e)
                {
                    responseType response = new responseType().ToDbError(s_soapMethodType, e);
                    m_logger.Warn("GetFirmDelivery interrupted. " + "ResultCode:{0:X}", response.resultCode);
                    m_logger.Warn(e);
                    return response;
                }

                // A pending base row without its detail row is reported as a DB error and stops
                // the whole request.
                if (firmDelivery == null)
                {
                    responseType response = new responseType().ToDbError(s_soapMethodType, "firm delivery info is null");
                    m_logger.Error("{0:X}:GetFirmDelivery: firm delivery info is null", response.resultCode);
                    return response;
                }

                // Get DeliveryTimeout
                long timeout;
                // The timeout is re-read from configuration for each pending delivery inside the
                // loop.
                var ret = GetConfigDeliveryTimeout(out timeout);
                if (!ret.IsSucceed())
                {
                    m_logger.Info("GetConfigDeliveryTimeout interrupted");
                    return ret;
                }

                // Check
                ret = CheckDeliveryTimeout(targetDelivery, firmDelivery, timeout);
                // A pending delivery still inside its timeout fails the request with business
                // error 15. Pending deliveries handled earlier in this loop have already been
                // saved as Error and stay that way.
                if (!ret.IsSucceed())
                {
                    m_logger.Info("CheckDeliveryTimeout interrupted");
                    return ret;
                }

                // Set status
                var resultCode = 0x80000000u |
                                 s_soapMethodType |
                                 0x01000000u |
                                 0x0000F000u |
                                 18u;
                // The stored code is built by OR-ing s_soapMethodType and 18 into fixed bit masks.
                // Because the top bit is set, the cast to int stores a negative value; the log
                // line shows the unsigned value in hex.
                targetDelivery.Status = DeliveryStatus.Error;
                targetDelivery.ResultCode = (int)resultCode;
                m_logger.Info("{0:X}:delivery timeout", resultCode);

                try
                {
                    // The Error status is saved at once for this delivery, before the next pending
                    // delivery is examined.
                    i_provider.SetFirmDeliveryBase(targetDelivery);
                }
                catch (Exception e2)
                {
                    responseType response = new responseType().ToDbError(s_soapMethodType, e2);
                    m_logger.Warn("SetFirmDeliveryBase interrupted. " + "ResultCode:{0:X}", response.resultCode);
                    m_logger.Warn(e2);
                    return response;
                }
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Reads the delivery timeout in minutes from the cdsService section of the local
        /// configuration. Any exception, including a value long.Parse cannot read, is turned into a
        /// system error and the out value stays 0.
        /// </summary>
        private responseType GetConfigDeliveryTimeout(out long o_timeout)
        {
            o_timeout = 0;

            try
            {
                using (var config = new LocalConfigProvider())
                {
                    // A missing, empty or whitespace-only value gives the default of 120 minutes;
                    // otherwise the text must parse as a long, so "30" gives 30 and "30m" throws.
                    var configVal = config.GetConfig("cdsService", "DeliveryTimeoutMinutes");

                    // Check if value is null or empty
                    o_timeout = string.IsNullOrWhiteSpace(configVal) ? 120 : long.Parse(configVal);
                }
            }
            catch (Exception e)
            {
                var response = new responseType().ToSystemError(s_soapMethodType, e.Message);
                m_logger.Error(e, "get DeliveryTimeout from config file failed. ResultCode:{0:X}", response.resultCode);
                m_logger.Error(e);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Succeeds only when the delivery has timed out. Example with a 120-minute timeout at
        /// 12:00 UTC: the cutoff is 10:00, so a delivery started at 10:30 is still active and gets
        /// business error 15, while one started at 09:50 passes and is then marked Error by the
        /// caller.
        /// </summary>
        private responseType CheckDeliveryTimeout(FirmDeliveryBase i_deliveryBase, FirmDelivery i_delivery, long i_timeout)
        {
            var targettime = DateTime.UtcNow;
            try
            {
                // AddMinutes throws ArgumentOutOfRangeException when the result falls outside
                // DateTime's range, for example with a very large timeout; that case becomes a
                // system error. A negative timeout moves the cutoff into the future.
                targettime = targettime.AddMinutes(-i_timeout);
            }
            catch (ArgumentOutOfRangeException e)
            {
                var response = new responseType().ToSystemError(s_soapMethodType, e.Message);
                m_logger.Error(e, "get timeout time failed. ResultCode:{0:X}", response.resultCode);
                m_logger.Error(e);
                return response;
            }

            // DeliveryStartTime stays null until the device connects, so a delivery that never
            // started is judged by its scheduled DeliveryTime instead.
            if (i_delivery.DeliveryStartTime != null)
            {
                if (i_delivery.DeliveryStartTime > targettime)
                {
                    var response = new responseType().ToBusinessError(
                        s_soapMethodType,
                        15u,
                        "invalid delivery status");
                    m_logger.Error("{0:X}:invalid delivery status[{1}]", response.resultCode, i_deliveryBase.Status);
                    return response;
                }
            }
            else if (i_deliveryBase.DeliveryTime > targettime)
            {
                var response = new responseType().ToBusinessError(
                    s_soapMethodType,
                    15u,
                    "invalid delivery status");
                m_logger.Error("{0:X}:invalid delivery status[{1}]", response.resultCode, i_deliveryBase.Status);
                return response;
            }

            // Reaching here means the start time, or the scheduled time when there is none, is at
            // or before the cutoff.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Get device Firmware information.
        /// </summary>
        /// <param name="i_crntFirmCompAndGrpVerList">Firmware component information and group version</param>
        /// <param name="o_crntFirmCompList">Firmware component information</param>
        /// <param name="o_grpVer">group version</param>
        /// <param name="o_xptKind">ExpansionType kind</param>
        private void GetDeviceFirmInfo(IEnumerable<CurrentFirmComponent> i_crntFirmCompAndGrpVerList, out List<CurrentFirmComponent> o_crntFirmCompList, out string o_grpVer,
            out int o_xptKind)
        {
            // If the input has no FIRM-GROUP row, the group version stays empty, and if it has no
            // CONTENTS_LIST_VER row the expansion kind stays XPT_NONE.
            o_crntFirmCompList = null;
            o_grpVer = "";
            o_xptKind = (int)UpdateTypeXptKind.XPT_NONE;

            // The component list is built separately and assigned to the out parameter only at the
            // end, after the whole input has been read.
            var tmpCrntFirmCompList = new List<CurrentFirmComponent>();
            foreach (var info in i_crntFirmCompAndGrpVerList)
            {
                // If several FIRM-GROUP rows appear, the last one read supplies the group version.
                if (info.FirmType == "FIRM-GROUP")
                {
                    o_grpVer = info.FirmVersion;
                }
                else
                {
                    // Every non-group row, including CONTENTS_LIST_VER, is kept as a component.
                    tmpCrntFirmCompList.Add(info);
                }

                // Expansion type = ListExchange
                if (info.FirmType == "CONTENTS_LIST_VER")
                {
                    // A CONTENTS_LIST_VER row only sets the list-exchange kind;
                    // SetUpdateFirmComponent then marks every component that is on the device for
                    // download.
                    o_xptKind = (int)UpdateTypeXptKind.XPT_LIST;
                }
            }
            // The out list never includes the FIRM-GROUP row, so later matching by FirmType only
            // sees real components.
            o_crntFirmCompList = tmpCrntFirmCompList;
        }

        /// <summary>
        /// Get Rulefile.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="o_rulefile">Rule File Information</param>
        /// <returns>responseType</returns>
        private responseType GetRulefile(CdsServiceProvider i_provider, out List<RuleFile> o_rulefile)
        {
            // Stays null if the read throws, and every rule-file lookup then depends on the caller
            // having stopped on the failed response.
            o_rulefile = null;
            try
            {
                // All rule files are read, not only those for this device; filtering by base set
                // happens later in GetAttributeAllUpdate.
                o_rulefile = i_provider.GetRuleFiles().ToList();
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("GetRuleFiles interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Get update firm data.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_dpc">DeviceProduct code</param>
        /// <param name="i_crntGroupVer">Current group version</param>
        /// <param name="i_excludedCrntFirmCompList">Excluded Current firmware component list</param>
        /// <param name="i_rulefile">Rule file</param>
        /// <param name="o_updateFirmData">Update firm data</param>
        /// <param name="o_needUpdate">need update</param>
        /// <returns>responseType</returns>
        private responseType GetUpdateFirmData(CdsServiceProvider i_provider, string i_dpc, string i_crntGroupVer, IEnumerable<CurrentFirmComponent> i_excludedCrntFirmCompList,
            IEnumerable<RuleFile> i_rulefile, out CFirmData o_updateFirmData, out bool o_needUpdate)
        {
            // Defaults mean "no data, no update"; they are returned unchanged on every failure and
            // on the update-unnecessary path.
            o_updateFirmData = null;
            o_needUpdate = false;
            var response = new responseType().ToSucceed(s_soapMethodType);

            // 04-1
            List<BaseSetInfo> baseSetInfos;
            // Only base sets in Public status for this product code are candidates; none at all
            // ends the request with a no-firm-info error.
            response = GetBasesetInfoView(i_provider, i_dpc, out baseSetInfos);
            if (!response.IsSucceed())
            {
                m_logger.Info("getBasesetInfoView interrupted");
                return response;
            }

            // 04-2
            //[Inputs]:dataBand
            //[Outputs]:dataBand,Result(ret),versionDown
            bool versionDown;
            // The flag comes from the AllowNAUpdate setting and is used only when the device
            // reports the group version "N/A".
            response = GetVersionDownPermitFlag(out versionDown);
            if (!response.IsSucceed())
            {
                m_logger.Info("getVersionDownPermitFlag interrupted");
                return response;
            }

            //Descending group version.
            List<BaseSetInfo> sortedBaseSetInfos;
            try
            {
                // Candidates are ordered newest group version first using
                // FirmUtil.CompareGroupVer. ToList forces the sort inside the try block, so an
                // exception thrown by the comparer is caught here and reported as a system error.
                sortedBaseSetInfos = baseSetInfos.OrderByDescending(b => b.FirmGroupVersion, Comparer<string>.Create((x, y) => FirmUtil.CompareGroupVer(x, y))).ToList();
            }
            catch (Exception e)
            {
                response = new responseType().ToSystemError(s_soapMethodType, e.Message);
                m_logger.Warn("compareGroupVer interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            // The first base set that gives a decision ends the search; inapplicable or skipped
            // rows leave the status unidentified and the next older base set is tried.
            foreach (var baseSetInfo in sortedBaseSetInfos)
            {
                // Reset on every row so that a decision from one base set cannot carry over to the
                // next.
                int updateStatus = UPDATE_POSSIBLE_STATUS_UNIDENTIFIED;

                // 04-3
                //[Inputs]:basesetId
                //[Outputs]:ruleFile,Result(ret),addFirmCompFlag,attributeAllUpdate
                int? attributeAllUpdate;
                // A base set without exactly one rule file aborts the whole search with a DB error
                // rather than skipping to the next base set.
                response = GetAttributeAllUpdate(baseSetInfo.BaseSetId, i_rulefile, out attributeAllUpdate);
                if (!response.IsSucceed())
                {
                    m_logger.Info("getAttributeAllUpdate interrupted");
                    return response;
                }

                // 04-4
                response = CheckBasesetViewRow(i_provider, baseSetInfo, i_crntGroupVer, i_excludedCrntFirmCompList, versionDown, attributeAllUpdate, out o_updateFirmData,
                    out updateStatus);
                if (!response.IsSucceed())
                {
                    m_logger.Info("checkBasesetViewRow interrupted");
                    return response;
                }

                // The newest applicable base set is not newer than the device, so the search stops
                // with success, need left false and no firm data.
                if (updateStatus == UPDATE_POSSIBLE_STATUS_UNNECESSARY)
                {
                    // Finish
                    m_logger.Info("Unneccessary Update");
                    return response;
                }
                else if (updateStatus == UPDATE_POSSIBLE_STATUS_NECESSARY)
                {
                    // Finish
                    m_logger.Info("Neccessary Update");
                    // The row produced firm data, so the loop stops here and o_updateFirmData
                    // holds the chosen base set.
                    o_needUpdate = true;
                    break;
                }
            }

            // Null here means no row gave a decision. If any row was rejected because the device
            // reports "N/A" and updating from N/A is not permitted, business error 19 is returned;
            // otherwise the request fails with a no-firm-info error.
            if (o_updateFirmData == null)
            {
                if (m_bImpossibleDeliveryDecision)
                {
                    //GroupVersion is N/A
                    response = new responseType().ToBusinessError(s_soapMethodType, 19u, "GroupVersion is N/A");
                    m_logger.Error("{0:X}:GroupVersion is N/A", response.resultCode);
                    return response;
                }

                response =
                    new responseType().ToNoFirmInfoError(s_soapMethodType, "applicable firm information is not exist");
                m_logger.Error("{0:X}:applicable firm information is not exist", response.resultCode);
                return response;
            }

            // Only reached after the loop broke on a necessary update, so response holds the
            // successful result of that row.
            return response;
        }

        /// <summary>
        /// Get BasesetInfoView rows from BasesetInfoView table.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_strDpc">the DeviceProductCode</param>
        /// <param name="o_baseSetInfos">base set information List</param>
        /// <returns>responseType</returns>
        private responseType GetBasesetInfoView(CdsServiceProvider i_provider, string i_strDpc, out List<BaseSetInfo> o_baseSetInfos)
        {
            // Left null when the read throws, so callers must stop on the failed response.
            o_baseSetInfos = null;
            try
            {
                // Only base sets with Public status are read; other statuses never become delivery
                // candidates.
                o_baseSetInfos = i_provider.GetBaseSetInfos(i_strDpc, BaseStatus.Public).ToList();
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("GetBaseSetInfos interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            // An empty result is reported as a no-firm-info error, which differs from the DB error
            // used when the read itself throws.
            if (!o_baseSetInfos.Any())
            {
                responseType response =
                    new responseType().ToNoFirmInfoError(s_soapMethodType, "firm not exist for dataBand and publicStatus");
                m_logger.Error("{0:X}: firm not exist for dataBand and publicStatus", response.resultCode);
                return response;
            }
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Get VersionDownPermitFlag.
        /// </summary>
        /// <param name="o_versionDownPermit">OperatorTypeCan flag</param>
        /// <returns>responseType</returns>
        private responseType GetVersionDownPermitFlag(out bool o_versionDownPermit)
        {
            // Defaults to false, so update from "N/A" is blocked unless the setting is read
            // successfully and turned on.
            o_versionDownPermit = false;
            try
            {
                // Only a CdsException is caught here; AllowNAUpdate wraps any exception from
                // reading settings into that type.
                o_versionDownPermit = AllowNAUpdate();
            }
            catch (CdsException e)
            {
                // The CdsException's ErrDetail becomes the message of the system error.
                responseType response = new responseType().ToSystemError(s_soapMethodType, e.ErrDetail);
                m_logger.Warn("getConfig interrupted." + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// AllowNAUpdate
        /// </summary>
        /// <returns>True is N/A, otherwise false</returns>
        private bool AllowNAUpdate()
        {
            try
            {
                // Reads the appSettings entry of the application configuration; a missing key
                // gives null.
                var value = ConfigurationManager.AppSettings.Get(ConfigKeyAllowNAUpdate);

                // The comparison ignores case, so "on", "ON" and "On" all enable it, while null,
                // "off" or " on" with surrounding spaces give false.
                return value?.ToLowerInvariant() == ConfigValueAllowNAUpdateOn;
            }
            catch (Exception e)
            {
                m_logger.Error(e, "error. ConfigurationManager.AppSettings[{0}]", ConfigKeyAllowNAUpdate);
                m_logger.Error(e);
                // Any failure is logged and rethrown as a CdsException wrapping the original
                // exception, which GetVersionDownPermitFlag turns into a system error.
                throw new CdsException("E",
                    0x01010002L,
                    e);
            }
        }

        /// <summary>
        /// Get AttributeAllUpdate.
        /// </summary>
        /// <param name="i_baseSetId">BaseSetId</param>
        /// <param name="i_rulefiles">Rule File</param>
        /// <param name="o_attributeAllUpdate">AttributeAllUpdate</param>
        /// <returns>responseType</returns>
        private responseType GetAttributeAllUpdate(long i_baseSetId, IEnumerable<RuleFile> i_rulefiles, out int? o_attributeAllUpdate)
        {
            // Left null on failure; on success it may still be null, because AllUpdate itself is
            // nullable.
            o_attributeAllUpdate = null;
            // The rule files are matched by base set id; the check below requires exactly one
            // match.
            var baseSetIdRuleFiles = i_rulefiles.Where(r => r.BaseSetId == i_baseSetId).ToList();
            // Zero matches and duplicate matches are both reported as a DB error with an empty
            // message.
            if (baseSetIdRuleFiles.Count != 1)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, "");
                m_logger.Warn("record is not exist. " + "ResultCode:{0:X}", response.resultCode);
                return response;
            }

            // The AllUpdate value is compared with RuleFileKind.Update by callers; null or any
            // other value counts as not Update.
            o_attributeAllUpdate = baseSetIdRuleFiles[0].AllUpdate;
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Check BasesetViewRow.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_basSetInfo">Base Set Info</param>
        /// <param name="i_crntGroupVer">Current group version</param>
        /// <param name="i_excludedCrntFirmCompList">Excluded Current firmware component info</param>
        /// <param name="i_versionDown">version down</param>
        /// <param name="i_attributeAllUpdate">AttributeAllUpdate</param>
        /// <param name="o_updateFirmData">Update firm data</param>
        /// <param name="o_updatePossibleStatus">update possible status</param>
        /// <returns>responseType</returns>
        private responseType CheckBasesetViewRow(CdsServiceProvider i_provider, BaseSetInfo i_basSetInfo, string i_crntGroupVer,
            IEnumerable<CurrentFirmComponent> i_excludedCrntFirmCompList, bool i_versionDown, int? i_attributeAllUpdate, out CFirmData o_updateFirmData, out int o_updatePossibleStatus)
        {
            // Defaults mean this row gives no decision and no firm data; several early returns
            // keep them.
            o_updateFirmData = null;
            o_updatePossibleStatus = UPDATE_POSSIBLE_STATUS_UNIDENTIFIED;

            //get firmwareComp
            List<FirmComponent> firmComps;
            List<AdditionalSet> additionalSets;
            // Reads the base set's additional sets and the components of the base set together
            // with all of its additional sets.
            responseType ret = GetFirmComponentAndAdditionalSet(i_provider, i_basSetInfo.BaseSetId, out firmComps, out additionalSets);
            if (!ret.IsSucceed())
            {
                m_logger.Info("GetFirmComponentAndAdditionalSet interrupted");
                return ret;
            }

            // 04-5
            Hashtable outAddSetIdList = null;
            try
            {
                // IsApplicable compares the base set's components with the device's components and
                // outputs the ids of the additional sets to include. A base set that does not
                // apply returns success with the status still unidentified, so the caller moves on
                // to the next older base set.
                if (!FirmUtil.IsApplicable(i_basSetInfo.BaseSetId, firmComps, i_excludedCrntFirmCompList, out outAddSetIdList))
                {
                    //if no hit, check next row of table.
                    return new responseType().ToSucceed(s_soapMethodType);
                }
            }
            catch (CdsException e)
            {
                // Only a CdsException from IsApplicable is caught; its ErrDetail becomes the
                // system-error message.
                responseType response = new responseType().ToSystemError(s_soapMethodType, e.ErrDetail);
                m_logger.Warn("isApplicable interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            // 04-5-2
            bool matchFirmGrpVer;
            bool checkFinish;
            // CheckNeedUpdate decides whether this row ends the search: checkFinish true means the
            // row is done, either as a failure, as update unnecessary, or as a skip.
            ret = CheckNeedUpdate(i_provider, i_basSetInfo, i_crntGroupVer, i_attributeAllUpdate, i_versionDown, out o_updatePossibleStatus, out matchFirmGrpVer, out checkFinish);
            if (checkFinish)
            {
                // When the check finished successfully, success is returned whether or not the
                // group version matched; a mismatch just leaves the status unidentified so the
                // next row is tried. A failed check is passed on as it is.
                if (ret.IsSucceed() && matchFirmGrpVer)
                {
                    return new responseType().ToSucceed(s_soapMethodType);
                }

                return ret;
            }

            // Set before building the firm data; if SetUpdateFirmData fails, the caller returns on
            // the failed response before looking at this status.
            o_updatePossibleStatus = UPDATE_POSSIBLE_STATUS_NECESSARY;

            // 04-5-3
            ret = SetUpdateFirmData(i_basSetInfo, outAddSetIdList, firmComps, additionalSets, i_basSetInfo.BaseSetId, out o_updateFirmData);
            if (!ret.IsSucceed())
            {
                m_logger.Warn("setUpdateFirmData interrupted.");
            }
            // The failed or successful result of building the firm data is what the caller acts
            // on.
            return ret;
        }

        /// <summary>
        /// Check need to update.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_basSetInfo">Base Set Info</param>
        /// <param name="i_crntGroupVer">Current group version</param>
        /// <param name="i_attributeAllUpdate">AttributeAllUpdate</param>
        /// <param name="i_versionDown">version down</param>
        /// <param name="o_updateStatus">Update Possible Status</param>
        /// <param name="o_matchFirmGrpVer">match firm group version</param>
        /// <param name="o_checkFinish">true:finish</param>
        /// <returns>responseType</returns>
        private responseType CheckNeedUpdate(CdsServiceProvider i_provider, BaseSetInfo i_basSetInfo, string i_crntGroupVer, int? i_attributeAllUpdate, bool i_versionDown, out int o_updateStatus,
            out bool o_matchFirmGrpVer, out bool o_checkFinish)
        {
            // The defaults describe a finished row with a matching version and no decision; only
            // the final fall-through clears checkFinish.
            o_matchFirmGrpVer = true;
            o_updateStatus = UPDATE_POSSIBLE_STATUS_UNIDENTIFIED;
            o_checkFinish = true;

            // 04-5-2-1
            if (i_crntGroupVer == "N/A")
            {
                // Check Enable Rule
                if ((i_attributeAllUpdate != (int)RuleFileKind.Update) && !i_versionDown)
                {
                    //imporsible delivery decision
                    m_bImpossibleDeliveryDecision = true;

                    // A device reporting "N/A" can only use a base set whose rule is Update or
                    // when AllowNAUpdate is on. Otherwise the row is skipped and the flag is set;
                    // the flag is never cleared, so if no later row yields an update,
                    // GetUpdateFirmData returns business error 19. When allowed, no version
                    // comparison is made and the row counts as an update.
                    return new responseType().ToSucceed(s_soapMethodType);
                }
            }
            else
            {
                // Check Update Rule
                if (i_attributeAllUpdate != (int)RuleFileKind.Update)
                {
                    responseType checkUpdateResponse;
                    bool bMatchFirmGrpVer;
                    // For a non-Update rule the device's current group version must equal the
                    // group version of one of this base set's update rules.
                    checkUpdateResponse = CheckUpdateRuleInfo(i_provider, i_basSetInfo.BaseSetId, i_crntGroupVer, out bMatchFirmGrpVer);
                    // A base set with no update rules also returns a non-match, so the row is
                    // skipped; a lookup failure is returned with the non-match flag as well.
                    if (!checkUpdateResponse.IsSucceed() || !bMatchFirmGrpVer)
                    {
                        m_logger.Info("if ( !checkUpdateResponse.IsSucceed() || !bMatchFirmGrpVer ) interrupted");
                        o_matchFirmGrpVer = bMatchFirmGrpVer;
                        return checkUpdateResponse;
                    }
                }
                try
                {
                    // A candidate that is not newer than the device, comparison result zero or
                    // less, means no update is needed; since candidates are tried newest first,
                    // the search ends here.
                    if (FirmUtil.CompareGroupVer(i_basSetInfo.FirmGroupVersion, i_crntGroupVer) <= 0)
                    {
                        o_updateStatus = UPDATE_POSSIBLE_STATUS_UNNECESSARY;
                        m_logger.Info("do not need update firm");
                        return new responseType().ToSucceed(s_soapMethodType);
                    }
                }
                catch (CdsException e)
                {
                    // A CdsException from the version comparison is reported as a system error
                    // with its ErrDetail.
                    responseType response = new responseType().ToSystemError(s_soapMethodType, e.ErrDetail);
                    m_logger.Warn("compareGroupVer interrupted. " + "ResultCode:{0:X}", response.resultCode);
                    m_logger.Warn(e);
                    return response;
                }
            }

            // Only reached when the row permits an update, so the caller marks the status
            // necessary and builds the firm data.
            o_checkFinish = false;
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Get FirmComponent and AdditionalSet information.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_basesetId">the BaseSetId</param>
        /// <param name="o_firmComps">firmwareComp List</param>
        /// <param name="o_additionalSets">AdditionalSet List</param>
        /// <returns>responseType</returns>
        private responseType GetFirmComponentAndAdditionalSet(CdsServiceProvider i_provider, long i_basesetId, out List<FirmComponent> o_firmComps,
            out List<AdditionalSet> o_additionalSets)
        {
            // Both outputs stay null on failure, and the caller stops on the failed response.
            o_firmComps = null;
            o_additionalSets = null;

            //Get AdditionalSet 
            List<long> setIds;
            try
            {
                // The additional sets are read first because their ids are needed for the
                // component query.
                o_additionalSets = i_provider.GetAdditionalSets(i_basesetId).ToList();
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Error("GetAdditionalSets interrupted. " + "ResultCode:{0:X}" + response.resultCode.ToString());
                m_logger.Error(e);
                return response;
            }

            // The id list holds the base set id first, then every additional set id. For example,
            // base set 10 with additional sets 11 and 12 gives {10, 11, 12}.
            setIds = new List<long> {i_basesetId};
            // Components of all additional sets are fetched here; SetUpdateFirmData later keeps
            // only those of the selected sets.
            setIds.AddRange(o_additionalSets.Select(a => a.AdditionalSetId));
            try
            {
                //Get fimwareComp 
                o_firmComps = i_provider.GetFirmComponents(setIds).ToList();
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Error("GetFirmComponents interrupted. " + "ResultCode:{0:X}" + response.resultCode.ToString());
                m_logger.Error(e);
                return response;
            }

            // A base set that resolves to no components is reported as a DB error and aborts the
            // search.
            if (!o_firmComps.Any())
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, "no firm component information");
                m_logger.Error(response.resultCode.ToString() + "{0:X}:no firm component information");
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Check Update rule information.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_basesetId">BaseSetId</param>
        /// <param name="i_crntGroupVer">Current group version</param>
        /// <param name="o_matchFirmGrpVer">match firm group version</param>
        /// <returns>responseType</returns>
        private responseType CheckUpdateRuleInfo(CdsServiceProvider i_provider, long i_basesetId, string i_crntGroupVer, out bool o_matchFirmGrpVer)
        {
            // Null until the query succeeds; the non-match default of the out flag is what the
            // caller sees on every early return.
            List<UpdateRule> updateRules = null;
            // Starts as a non-match, so both "no rules" and a failed lookup leave the caller
            // treating the row as skipped or failed.
            o_matchFirmGrpVer = false;

            try
            {
                // Get UpdateRule Information
                updateRules = i_provider.GetUpdateRules().Where(r => r.BaseSetId == i_basesetId).ToList();
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("GetUpdateRules interrupted. " + "ResultCode:{0:X}" + response.resultCode.ToString());
                m_logger.Warn(e);
                return response;
            }

            // No update rules for this base set returns success with no match, which
            // CheckNeedUpdate treats as skipping this base set.
            if (!updateRules.Any())
            {
                //no udpate information
                return new responseType().ToSucceed(s_soapMethodType);
            }

            //check group version
            foreach (var row in updateRules)
            {
                try
                {
                    // The first rule whose group version compares equal to the device's current
                    // group version ends the search.
                    if (FirmUtil.CompareGroupVer(row.FirmGroupVersion, i_crntGroupVer) == 0)
                    {
                        o_matchFirmGrpVer = true;
                        break;
                    }
                }
                catch (CdsException e)
                {
                    // A comparison failure on any rule stops the check with a system error, even
                    // if a later rule would have matched.
                    responseType response = new responseType().ToSystemError(s_soapMethodType, e.ErrDetail);
                    m_logger.Warn("GetUpdateRules interrupted. " + "ResultCode:{0:X}" + response.resultCode.ToString());
                    m_logger.Warn(e);
                    return response;
                }
            }

            // Success is returned for both match and non-match; the caller reads the out flag to
            // tell them apart.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Set update firm data.
        /// </summary>
        /// <param name="i_basSetInfo">base information</param>
        /// <param name="i_addSetIdList">Required additional set information</param>
        /// <param name="i_firmComps">Firmware composition information</param>
        /// <param name="i_additionalSets">addition set information</param>
        /// <param name="i_basesetId">basesetId</param>
        /// <param name="o_updateFirmData">Update firm data</param>
        /// <returns></returns>
        private responseType SetUpdateFirmData(BaseSetInfo i_basSetInfo, Hashtable i_addSetIdList, IEnumerable<FirmComponent> i_firmComps, IEnumerable<AdditionalSet> i_additionalSets,
            long i_basesetId,
            out CFirmData o_updateFirmData)
        {
            // The object is created before anything else, so the out value is non-null even when
            // building the component list fails.
            o_updateFirmData = new CFirmData {BaseSetInfo = i_basSetInfo};

            // Additional package information
            if (i_addSetIdList != null && i_addSetIdList.Count > 0)
            {
                // Only additional sets whose id is a key in the Hashtable from IsApplicable are
                // kept, and each is copied into a new AdditionalSet carrying id, info and label;
                // AddRange runs the lazy query.
                var addSetList = i_additionalSets.Where(a => i_addSetIdList.ContainsKey(a.AdditionalSetId)).Select(a => new AdditionalSet
                {
                    AdditionalSetId = a.AdditionalSetId,
                    FirmInfo = a.FirmInfo,
                    FirmLabel = a.FirmLabel,
                });

                o_updateFirmData.AdditionalSetList.AddRange(addSetList);
            }

            // Components are then limited to the base set and the selected additional sets. For
            // example, with base set 10, available additional sets 11 and 12, and only 11
            // selected, components with SetId 10 or 11 are kept and those of 12 are dropped.
            var setIds = new List<long> {i_basesetId};
            setIds.AddRange(o_updateFirmData.AdditionalSetList.Select(a => a.AdditionalSetId));

            // Each kept component is copied into a new FirmComponent; the download, delivery and
            // current-version fields stay at their defaults until SetUpdateFirmComponent sets
            // them.
            try
            {
                // Firm package information
                var fwInfoList = i_firmComps.Where(c => setIds.Contains(c.SetId)).Select(
                    c => new CFirmComponentInfo
                    {
                        FirmComponent = new FirmComponent()
                        {
                            SetId = c.SetId,
                            FirmType = c.FirmType,
                            FirmVersion = c.FirmVersion,
                            NoDlFlag = c.NoDlFlag,
                        },
                    }).ToList();

                o_updateFirmData.FirmComponentInfoList.AddRange(fwInfoList);
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToSystemError(s_soapMethodType, e.Message);
                m_logger.Error(e, "create firmComponenent error.");
                m_logger.Error(e);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Get enable firm up flag.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_deviceProductCode">DeviceProduct code</param>
        /// <param name="i_updateFirmData">Update firm data</param>
        /// <param name="i_excludeCrntFirmCompList">Excluded Current firmware component information</param>
        /// <param name="i_rulefile">rule file information</param>
        /// <param name="o_firmUpFlag">Enable firm up flag</param>
        /// <returns>responseType</returns>
        private responseType GetEnableFirmUpFlag(
            CdsServiceProvider i_provider,
            string i_deviceProductCode,
            CFirmData i_updateFirmData,
            IEnumerable<CurrentFirmComponent> i_excludeCrntFirmCompList,
            IEnumerable<RuleFile> i_rulefile,
            out bool o_firmUpFlag)
        {
            // Defaults to true, so any rule kind other than Update permits the update without a
            // version-down check.
            o_firmUpFlag = true;

            // Get AttributeAllUpdate
            int? attributeAllUpdate;
            // The rule file is looked up again for the base set finally chosen in
            // GetUpdateFirmData.
            responseType ret = GetAttributeAllUpdate(i_updateFirmData.BaseSetInfo.BaseSetId, i_rulefile, out attributeAllUpdate);
            if (!ret.IsSucceed())
            {
                m_logger.Info("getAttributeAllUpdate interrupted");
                return ret;
            }

            // Only an Update rule, which installs the whole set, triggers the check that no device
            // component would move to an older version.
            if (attributeAllUpdate == (int)RuleFileKind.Update)
            {
                // The check compares against every component of the chosen base set and selected
                // additional sets, whatever their delivery flags.
                var updateFCList = i_updateFirmData.FirmComponentInfoList.Select(c => c.FirmComponent).ToList();
                ret = GetEnableAllUpdateFlag(i_provider, i_deviceProductCode, updateFCList, i_excludeCrntFirmCompList, out o_firmUpFlag);
            }

            return ret;
        }

        /// <summary>
        /// Get enable all update flag.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_deviceProductCode">DeviceProduct code</param>
        /// <param name="i_updateFCList">Update firmware  information</param>
        /// <param name="i_FCInfoList">Current firmware component information</param>
        /// <param name="o_enableAllUpdateFlag">Enable all update flag</param>
        /// <returns>responseType</returns>
        private responseType GetEnableAllUpdateFlag(
            CdsServiceProvider i_provider,
            string i_deviceProductCode,
            IEnumerable<FirmComponent> i_updateFCList,
            IEnumerable<CurrentFirmComponent> i_FCInfoList,
            out bool o_enableAllUpdateFlag)
        {
            // Stays true unless a compared device component turns out newer than the package's
            // version of the same type.
            o_enableAllUpdateFlag = true;

            // 05-2-1
            // Get FC Version Check target
            IList<CurrentFirmComponent> versionCheckTargetFCs;
            // The compared components are the device's components minus those whose FirmType is
            // configured to be excluded from comparison for this product.
            responseType ret = GetVersionCheckTargetFirm(i_provider, i_deviceProductCode, i_FCInfoList, out versionCheckTargetFCs);
            if (!ret.IsSucceed())
            {
                return ret;
            }

            // 05-2-2
            // Compare the FC versions of the connected device and Update firmware information.
            foreach (var oVersionCheckTargetFC in versionCheckTargetFCs)
            {
                // The first package component with the same FirmType supplies the target version;
                // when the package has none of that type, an empty string is compared instead.
                var firmVersion = i_updateFCList.FirstOrDefault(c => c.FirmType == oVersionCheckTargetFC.FirmType)?.FirmVersion ?? "";
                // A device version greater than the package version means the update would be a
                // version down, so the flag turns false and the search stops; MainProcess then
                // refuses the request with business error 20.
                if (FirmUtil.CompareFirmComponentVersion(oVersionCheckTargetFC.FirmVersion, firmVersion) > 0)
                {
                    o_enableAllUpdateFlag = false;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        ///  Get FC Version Check target.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_deviceProductCode">Device product code</param>
        /// <param name="i_FCInfoList">Current firmware component information</param>
        /// <param name="o_versionCheckTargetFCList">FC Version Check target.</param>
        /// <returns>responseType</returns>
        private responseType GetVersionCheckTargetFirm(
            CdsServiceProvider i_provider,
            string i_deviceProductCode,
            IEnumerable<CurrentFirmComponent> i_FCInfoList,
            out IList<CurrentFirmComponent> o_versionCheckTargetFCList)
        {
            // Left null when the exclusion lookup fails, so the caller must stop on the failed
            // response.
            o_versionCheckTargetFCList = null;

            // FirmType you do not want to include the firmware compare with other.
            IList<string> excludeFirmTypes;
            // Exclusions of both kinds, per product code and general, are gathered into one list
            // of FirmType names.
            responseType ret = FirmInfoUtil.GetExcludeFirmTypes(s_soapMethodType, i_provider, i_deviceProductCode,
                ComparisionFirmTypeKind.ExcludeCompareDataBand, ComparisionFirmTypeKind.ExcludeCompare,
                out excludeFirmTypes);
            if (!ret.IsSucceed())
            {
                m_logger.Info("FirmInfoUtil.GetExcludeFirmTypes interrupted");
                return ret;
            }

            // No exclusions means every device component is compared.
            if (!excludeFirmTypes.Any())
            {
                // Zero is the following process
                m_logger.Info("exclude firm is not exist. (no outFirmType record)");
                // ToArray gives an array, which satisfies the IList out parameter.
                o_versionCheckTargetFCList = i_FCInfoList.ToArray();
                return new responseType().ToSucceed(s_soapMethodType);
            }

            // Exclude excludeFirmTypes
            o_versionCheckTargetFCList = i_FCInfoList.Where(c => !excludeFirmTypes.Contains(c.FirmType)).ToArray();
            // Components whose FirmType appears in the exclusion list are left out of the version
            // comparison.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Set update firm component.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="o_updateFirmData">Update firm data</param>
        /// <param name="i_curFirmComponentList">Firmware version information of the device</param>
        /// <param name="i_xptKind">ExpansionType kind</param>
        /// <returns>responseType</returns>
        private responseType SetUpdateFirmComponent(CdsServiceProvider i_provider, ref CFirmData o_updateFirmData, IEnumerable<CurrentFirmComponent> i_curFirmComponentList,
            int i_xptKind)
        {
            // Get CompatibilityInfo
            try
            {
                // The Diff entry of the base set's compatibility info decides whether every
                // component on the device must be downloaded again; a missing entry is a DB error.
                CompatibilityInfo compatInfo = i_provider.GetCompatibilityInfo(o_updateFirmData.BaseSetInfo.BaseSetId, CompatibilityId.Diff);
                if (compatInfo == null)
                {
                    responseType resp = new responseType().ToDbError(s_soapMethodType, "no compatibility information");
                    m_logger.Error("{0:X}:no compatibility information", resp.resultCode);
                    return resp;
                }

                // The value is also written into the delivery as the XptKind update type by
                // CreateAndSaveDeliveryInfo.
                o_updateFirmData.CompatibilityInfoDiff = (int)compatInfo.Value;
            }
            catch (Exception e)
            {
                responseType resp = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("GetCompatibilityInfo interrupted. " + "ResultCode:{0:X}" + resp.resultCode.ToString());
                m_logger.Warn(e);
                return resp;
            }

            // Only components already selected in SetUpdateFirmData are flagged here; components
            // on the device that are not in the package get no row.
            foreach (var fwInfo in o_updateFirmData.FirmComponentInfoList)
            {
                var firmComp = fwInfo.FirmComponent;
                // Reset to empty so a component not present on the device is stored with an empty
                // current version.
                fwInfo.CurrentFirmVersion = "";

                // Get Target Firm Version
                CurrentFirmComponent targetFirmComp = i_curFirmComponentList.FirstOrDefault(c => c.FirmType == firmComp.FirmType);
                // A component already on the device is always delivered. It is downloaded when the
                // diff is OverwriteInstall, when the device uses list exchange, or when the
                // versions differ; for example, an equal version with another diff and XPT_NONE is
                // delivered but not downloaded.
                if (targetFirmComp != null)
                {
                    fwInfo.CurrentFirmVersion = targetFirmComp.FirmVersion;

                    // Need Delivery
                    fwInfo.DeliveryFlag = true;

                    // Need the download?
                    if (o_updateFirmData.CompatibilityInfoDiff == (int)CompatibilityDiff.OverwriteInstall ||
                        i_xptKind == (int)UpdateTypeXptKind.XPT_LIST ||
                        FirmUtil.CompareFirmVer(firmComp.FirmVersion, targetFirmComp.FirmVersion) != 0)
                    {
                        fwInfo.DownloadFlag = true;
                    }
                }
                else
                {
                    // A component new to the device is delivered and downloaded unless its
                    // NoDlFlag is set, in which case both flags stay false.
                    if (!firmComp.NoDlFlag)
                    {
                        // Need Delivery
                        fwInfo.DeliveryFlag = true;
                        // Need the download.
                        fwInfo.DownloadFlag = true;
                    }
                }
            }

            // Success here means every component's flags and current version are set and the
            // compatibility diff is stored on the firm data.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Create delivery information and save database.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_deviceProduct">device product information</param>
        /// <param name="i_crntGroupVer">Current group version</param>
        /// <param name="i_updateFirmData">Update firm data</param>
        /// <returns>responseType</returns>
        private responseType CreateAndSaveDeliveryInfo(CdsServiceProvider i_provider, DeviceProduct i_deviceProduct, string i_crntGroupVer, CFirmData i_updateFirmData)
        {
            // Gene deliveryId
            m_deliveryId = CommonUtil.GetUniqueKey();

            // Create DeliveryInfo
            var deliveryTime = DateTime.Now.ToUniversalTime();

            // The delivery description is kept in the field so CreateResponse can return it. It
            // uses immediate time setting with the current and delivery time set to the same
            // instant, marks every selected additional set as required, and lists two update
            // types: update method overwrite and XptKind carrying the compatibility diff.
            m_deliveryInfo = new deliveryType
            {
                installSetInfo =
                    new installSetType
                    {
                        baseSetInfo =
                            new baseSetType
                            {
                                baseSetId = i_updateFirmData.BaseSetInfo.BaseSetId,
                                firmGroupVersion = i_updateFirmData.BaseSetInfo.FirmGroupVersion,
                                firmLabel = i_updateFirmData.BaseSetInfo.FirmLabel,
                            },
                        selectedAdditionalSetInfoList = i_updateFirmData.AdditionalSetList.Select(a =>
                            new additionalSetType
                            {
                                additionalSetId = a.AdditionalSetId,
                                firmLabel = a.FirmLabel,
                                requiredInstallation = true,
                            }).ToArray(),
                    },
                deliveryTime =
                    new deliveryTimeType
                    {
                        timeSettingType = (byte)TimeSettingsType.Immediate,
                        currentTime = deliveryTime,
                        deliveryTime = deliveryTime,
                    },
                updateTypeList = new[] { new updateType { id = (int)UpdateTypeKinds.UpdateMethod, value = (int)UpdateTypeUpdMthd.OVER_WRITE }, new updateType{ id = (int)UpdateTypeKinds.XptKind, value = i_updateFirmData.CompatibilityInfoDiff }, },
                operatorType = (byte)OperatorType.Cds,
            };

            // Rows are written in this order: delivery base, delivery detail, selected additional
            // sets, update ways, the FIRM-GROUP row, then one row per component. The base row gets
            // status New, so on the next request for this serial it counts as pending, and with
            // DeliveryStartTime null its timeout is measured from DeliveryTime. This method does
            // not itself remove rows already written when a later write throws.
            try
            {
                // Create "db.FirmDeliveryBase" instance.
                FirmDeliveryBase deliBase = new FirmDeliveryBase
                {
                    DeliveryId = m_deliveryId,
                    SerialNumber = this.m_serialNumber,
                    FirmGroupName = i_updateFirmData.BaseSetInfo.FirmGroupName,
                    BaseSetId = i_updateFirmData.BaseSetInfo.BaseSetId,
                    FirmInfo = i_updateFirmData.BaseSetInfo.FirmInfo,
                    FirmLabel = i_updateFirmData.BaseSetInfo.FirmLabel,
                    TimeSettingsType = (TimeSettingsType)this.m_deliveryInfo.deliveryTime.timeSettingType,
                    DeliveryTime = this.m_deliveryInfo.deliveryTime.deliveryTime,
                    DeliveryDeviceTime = null,
                    OperatorTypeRsv = (OperatorType)this.m_deliveryInfo.operatorType,
                    OperatorTypeCan = null,
                    Status = DeliveryStatus.New,
                    ResultCode = 0,
                };

                // Create delvery DB
                i_provider.SetFirmDeliveryBase(deliBase);

                // Create "db.FirmDelivery" instance.
                FirmDelivery firmDeli = new FirmDelivery()
                {
                    DeliveryId = m_deliveryId,
                    DeviceProductCode = i_deviceProduct.DeviceProductCode,
                    ResultDetail = string.Empty,
                    DeliveryStartTime = null, // The device has not connected.
                    UpdateStartTime = null, // The device has not connected.
                    DeliveryEndTime = null,
                    DeliveryEndDeviceTime = null,
                };

                // Create "FirmDelivery" DB
                i_provider.SetFirmDelivery(firmDeli);

                // Create "db.SelectedAdditionalSets"
                var selAdditionalSet = i_updateFirmData.AdditionalSetList.Select(a =>
                    new SelectedAdditionalSet
                    {
                        DeliveryId = m_deliveryId,
                        AdditionalSetId = a.AdditionalSetId,
                        FirmInfo = a.FirmInfo,
                        FirmLabel = a.FirmLabel,
                    }).ToList();

                // Create "SelectedAdditionalSet" DB
                i_provider.AddSelectedAdditionalSets(selAdditionalSet);

                // Create "db.UpdateWay"
                var updateWays = m_deliveryInfo.updateTypeList.Select(u => new UpdateWay
                {
                    DeliveryId = m_deliveryId,
                    UpdateId = u.id,
                    Value = u.value,
                }).ToList();

                // Create "UpdateWay" DB
                i_provider.AddUpdateWays(updateWays);

                // Create "db.FirmDeliveryComponent"
                FirmDeliveryComponent firmGrp = new FirmDeliveryComponent
                {
                    DeliveryId = m_deliveryId,
                    FirmType = "FIRM-GROUP",
                    SetId = i_updateFirmData.BaseSetInfo.BaseSetId,
                    FirmVersionCur = i_crntGroupVer,
                    FirmVersionRsv = this.m_deliveryInfo.installSetInfo.baseSetInfo.firmGroupVersion,
                    FirmVersionUpd = string.Empty,
                    IsDownloadTarget = false,
                    IsValidFirmComponent = false,
                    NoDlFlag = true,
                };

                // Create FirmDeliveryComponents
                i_provider.SetFirmDeliveryComponent(firmGrp);

                // Each component row records the device's current version, the version to install,
                // and the download and delivery flags set by SetUpdateFirmComponent; the
                // FIRM-GROUP row written before it holds the current and target group versions.
                foreach (var fwInfo in i_updateFirmData.FirmComponentInfoList)
                {
                    var firmComp = fwInfo.FirmComponent;

                    FirmDeliveryComponent firmComponentDeli = new FirmDeliveryComponent
                    {
                        DeliveryId = m_deliveryId,
                        FirmType = firmComp.FirmType,
                        SetId = firmComp.SetId,
                        FirmVersionCur = fwInfo.CurrentFirmVersion,
                        FirmVersionRsv = firmComp.FirmVersion,
                        FirmVersionUpd = string.Empty,
                        IsDownloadTarget = fwInfo.DownloadFlag,
                        IsValidFirmComponent = fwInfo.DeliveryFlag,
                        NoDlFlag = firmComp.NoDlFlag,
                    };

                    // Create FirmDeliveryComponents
                    i_provider.SetFirmDeliveryComponent(firmComponentDeli);
                }
            }
            catch (Exception e)
            {
                // Any exception from the row construction or from the writes is reported as a DB
                // error, and the reply then carries no delivery.
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("DeliveryInfo data insert interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            // Success is returned only after every row has been written.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Create and save when not beeing the object of the delivery, The information of the connection is generated and it registers into the database.
        /// </summary>
        /// <param name="i_provider">provider</param>
        /// <param name="i_status">DeliveryStatus</param>
        /// <param name="i_resultResponse">result response</param>
        /// <returns>responseType</returns>
        private responseType CreateAndSaveNonexecDeliInfo(CdsServiceProvider i_provider, DeliveryStatus i_status, responseType i_resultResponse)
        {
            // When the failure being recorded is itself a DB error, nothing is written and success
            // is returned, so callers that ignore this result are unaffected.
            if (i_resultResponse.IsDbError())
            {
                m_logger.Error("DB error. Can't create previous delivery error info.");
                return new responseType().ToSucceed(s_soapMethodType);
            }

            // Gene deliveryId
            long deliveryId = 0;
            try
            {
                // Each record gets its own new id, which is never stored in m_deliveryId, so it
                // does not appear in the reply.
                deliveryId = CommonUtil.GetUniqueKey();
            }
            catch (CdsException e)
            {
                responseType response = new responseType().ToSystemError(s_soapMethodType, e.ErrDetail);
                m_logger.Warn("GetUniqueKey interrupted. " + "ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            // Create "db.FirmDeliveryBase" instance.
            FirmDeliveryBase deliBase = new FirmDeliveryBase
            {
                DeliveryId = deliveryId,
                SerialNumber = this.m_serialNumber,
                FirmGroupName = "",
                BaseSetId = 0,
                FirmInfo = "",
                FirmLabel = "",
                TimeSettingsType = TimeSettingsType.Immediate,
                DeliveryTime = DateTime.UtcNow,
                DeliveryDeviceTime = null,
                OperatorTypeRsv = OperatorType.Cds,
                OperatorTypeCan = null,
                Status = i_status,
                ResultCode = i_resultResponse.resultCode,
            };

            // The record has no firm data: empty names, BaseSetId 0, the current UTC time, the
            // given status and the result code of the failure or success being recorded.
            // PreDeliveryError and UpdateUnnecessary are not pending states, so
            // CheckDeliveryStatus never revisits these records.
            try
            {
                // Create FirmDeliveryBase
                i_provider.SetFirmDeliveryBase(deliBase);
            }
            catch (Exception e)
            {
                responseType response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("FirmDeliveryBase set interrupted. " + "ResultCode:{0:X}" + response.resultCode.ToString());
                m_logger.Warn(e);
                return response;
            }

            // Success here only means the record was saved; the outcome being recorded was passed
            // in separately.
            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// It outputs to a parameter log.
        /// </summary>
        private void LogParameter()
        {
            // Start of a log output of a parameter.
            m_logger.Info("serialNumber = {0}", this.m_serialNumber);
        }
    }
}
