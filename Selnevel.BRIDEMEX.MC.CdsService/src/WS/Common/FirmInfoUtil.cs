/*
 * Supports the service's firmware handling for a device. The methods replace the device's stored
 * firmware components, turn incoming firmware entries into entities, append a firm-group row, look
 * up the device product, filter out excluded firm types, and work out which base set's group name
 * and version match the reported versions. Most methods catch database exceptions and return them
 * as a DB-error response, so callers check IsSucceed before they use any out value. Out parameters
 * are set to null or to an empty list before any work is done, so they hold a defined value on
 * every early return. ConvertFirmComponents throws a CdsException instead of returning a response.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.Model;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS.Common
{
    /// <summary>
    /// General process of Firmware information
    /// </summary>
    public static class FirmInfoUtil
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Update CurrentFirmComponent
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethodType Code</param>
        /// <param name="i_provider">Database access control instance</param>
        /// <param name="i_serialNumber">Device serial number</param>
        /// <param name="i_currentFirmComponents">List of entities Firmware information</param>
        /// <returns>Response message</returns>
        public static responseType UpdateCurrentFirmComponents(uint i_soapMethodType, CdsServiceProvider i_provider,
            string i_serialNumber, IList<CurrentFirmComponent> i_currentFirmComponents)
        {
            s_logger.Trace("start.");

            // Database access error control
            try
            {
                // Deleting before inserting means components the device no longer reports do not
                // remain stored. If either call throws, the same DB-error response is returned.
                i_provider.DeleteCurrentFirmComponent(new string[] { i_serialNumber });

                i_provider.SetCurrentFirmComponents(i_currentFirmComponents);
            }
            catch (Exception dbex)
            {
                responseType response = ResponseTypeExtension.ToDbError(new responseType(),
                                                                        i_soapMethodType,
                                                                        dbex);

                s_logger.Error("CdsServiceProvider.SetCurrentFirmComponents interrupted. ResultCode:{0:X}", response.resultCode);
                s_logger.Error(dbex);

                return response;
            }

            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// Convert CurrentFirmComponents
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethodType Code</param>
        /// <param name="i_serialNumber">Device serial number</param>
        /// <param name="i_currentFirmComponentTypes">current firmware information to convert</param>
        /// <returns>Result of conversion</returns>
        public static IEnumerable<CurrentFirmComponent> ConvertFirmComponents(uint i_soapMethodType, 
            string i_serialNumber, IList<firmComponentType> i_currentFirmComponentTypes)
        {
            s_logger.Trace("start.");

            try
            {
                // ToList runs the projection inside the try, so a failure surfaces here rather
                // than when the caller enumerates the result. A null input list throws from Select
                // and is rethrown as a CdsException. FirmName is set to empty, and only the type
                // and version come from the request.
                return i_currentFirmComponentTypes.Select(c => new CurrentFirmComponent()
                {
                    SerialNumber = i_serialNumber,
                    FirmType = c.firmType,
                    FirmName = "",
                    FirmVersion = c.firmVersion,
                }).ToList();
            }
            catch (Exception e)
            {
                s_logger.Error(e);

                throw new CdsException("E", 0x04000000L, "List operation error", e);
            }
        }

        /// <summary>
        /// Get BaseSetGroupName and BaseSetGroupVersion
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethodType Code</param>
        /// <param name="i_provider">Database access control instance</param>
        /// <param name="i_deviceProductCode">Product Code</param>
        /// <param name="i_currentFirmComponents">List of entities of Firmware information</param>
        /// <param name="o_baseSetGroupName">BaseSetGroupName</param>
        /// <param name="o_baseSetGroupVersion">BaseSetGroupVersio</param>
        public static responseType GetBaseSetGroupNameAndVersion(uint i_soapMethodType,
            CdsServiceProvider i_provider, string i_deviceProductCode, IList<CurrentFirmComponent> i_currentFirmComponents,
            out string o_baseSetGroupName, out string o_baseSetGroupVersion)
        {

            s_logger.Trace("start.");

            o_baseSetGroupName = null;
            o_baseSetGroupVersion = null;
            // The response starts as success and is returned unchanged when no base set exists and
            // after a completed match search. Only the two catch blocks replace it.
            responseType response = ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
            List<BaseSetInfo> baseSetInfos = null;
            List<List<FirmComponent>> fullSetComponents = null;

            // Database access error control
            try
            {
                // get BaseSetInfo
                baseSetInfos = i_provider.GetBaseSetInfos(i_deviceProductCode).
                                    OrderByDescending(b => b.FirmGroupVersion, Comparer<string>.Create((x, y) => FirmUtil.CompareGroupVer(x, y))).
                                    ThenBy(b => b.FirmLabel).
                                    ToList();

                // With no base sets the call still succeeds, and both outputs stay null. This
                // differs from N/A, which means base sets exist but none of them matches.
                if (!baseSetInfos.Any())
                {
                    s_logger.Error("BaseSetInfo not exist.");

                    return response;
                }

                // get FirmComponent type and version
                fullSetComponents = new List<List<FirmComponent>>();

                // fullSetComponents is filled in the same order as baseSetInfos, one entry per
                // base set, and GetBaseSetData pairs the two lists by index.
                foreach (BaseSetInfo baseSetInfo in baseSetInfos)
                {
                    // A full set is the base set plus all of its additional sets. Their ids are
                    // gathered into one list so that GetFirmComponents fetches every component in
                    // a single call.
                    List<long> baseSetComps = new List<long>() { baseSetInfo.BaseSetId };

                    baseSetComps.AddRange(i_provider.GetAdditionalSets(baseSetInfo.BaseSetId).
                        Select(a => a.AdditionalSetId).ToList());

                    List<FirmComponent> baseSetFirmComponents = i_provider.GetFirmComponents(baseSetComps).ToList();

                    fullSetComponents.Add(baseSetFirmComponents);
                }
            }
            catch (Exception dbex)
            {
                responseType dbResponse = ResponseTypeExtension.ToDbError(new responseType(),
                                                                            i_soapMethodType,
                                                                            dbex);

                s_logger.Error("GetBaseSetInfo process interrupted. ResultCode:{0:X}", dbResponse.resultCode);
                s_logger.Error(dbex);

                return dbResponse;
            }

            // Compare between firmGroup version and latest firm version
            try
            {
                // no version match, return N/A
                GetBaseSetData(baseSetInfos, fullSetComponents, i_currentFirmComponents,
                                        out o_baseSetGroupName, out o_baseSetGroupVersion);
            }
            catch (Exception e)
            {
                // A failure while matching becomes a system error that carries only the exception
                // message, which keeps it apart from the DB error returned above.
                responseType serverResponse = ResponseTypeExtension.ToSystemError(new responseType(),
                                                                        i_soapMethodType,
                                                                        e.Message);

                s_logger.Error("GetBaseSetInfo process interrupted. ResultCode:{0:X}", serverResponse.resultCode);
                s_logger.Error(e);

                return serverResponse;
            }

            return response;
        }

        /// <summary>
        /// Add firmGroup information to CurrentFirmComponent
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethodType Code</param>
        /// <param name="i_firmGroupName">FirmGroupName</param>
        /// <param name="i_firmGroupVersion">FirmGroupVersion</param>
        /// <param name="i_currentFirmComponentsWithout">List of entities of Firmware information</param>
        /// <param name="o_currentFirmComponentsWith">List of entities of adding Firmware information</param>
        /// <returns>Response message</returns>
        public static responseType AppendFirmGroupInfoToCurrentFirmComponent(uint i_soapMethodType,
            string i_firmGroupName, string i_firmGroupVersion,
            IList<CurrentFirmComponent> i_currentFirmComponentsWithout,
            out IList<CurrentFirmComponent> o_currentFirmComponentsWith)
        {
            s_logger.Trace("start.");

            o_currentFirmComponentsWith = null;

            // Parameter checking
            if (i_currentFirmComponentsWithout == null || !i_currentFirmComponentsWithout.Any())
            {
                responseType response = ResponseTypeExtension.ToBusinessError(new responseType(),
                                                                                i_soapMethodType,
                                                                                0,
                                                                                "Invalid CurrentFirmComponentList");
                s_logger.Error("{0:X}:Stop:Invalid CurrentFirmComponents", response.resultCode);

                return response;
            }

            // The result is a new list that holds the same component objects followed by one
            // FIRM-GROUP row; the input list is not changed. For example, three components plus
            // group G version 1.2 give four entries, and the last one has type FIRM-GROUP, name G
            // and version 1.2.
            o_currentFirmComponentsWith = new List<CurrentFirmComponent>(i_currentFirmComponentsWithout)
            {
                new CurrentFirmComponent
                {
                    SerialNumber = i_currentFirmComponentsWithout.First().SerialNumber,
                    FirmType = "FIRM-GROUP",
                    FirmName = i_firmGroupName,
                    FirmVersion = i_firmGroupVersion
                }
            };

            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// Get DeviceProduct
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethodType Code</param>
        /// <param name="i_provider">Database access control instance</param>
        /// <param name="i_serialNumber">Device serial number</param>
        /// <param name="o_deviceProduct">Product information</param>
        /// <returns>Response message</returns>
        public static responseType GetDeviceProduct(uint i_soapMethodType, CdsServiceProvider i_provider, string i_serialNumber,
            out DeviceProduct o_deviceProduct)
        {
            s_logger.Trace("start.");

            o_deviceProduct = null;

            // Database access error control
            try
            {
                o_deviceProduct = i_provider.GetDeviceProductInBand(i_serialNumber);
            }
            catch (Exception dbex)
            {
                responseType response = ResponseTypeExtension.ToDbError(new responseType(),
                                                                        i_soapMethodType,
                                                                        dbex);

                s_logger.Error("CdsServiceProvider.GetDeviceProductInBand interrupted. ResultCode:{0:X}", response.resultCode);
                s_logger.Error(dbex);

                return response;
            }

            // A query that succeeds but finds no product is reported as a no-firm-info error, so
            // o_deviceProduct is not null when this method returns success.
            if (o_deviceProduct == null)
            {
                responseType response = ResponseTypeExtension.ToNoFirmInfoError(new responseType(),
                                                                       i_soapMethodType,
                                                                       "no device product info");
                s_logger.Error("{0:X}:No device product info", response.resultCode);
                
                return response;
            }

            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// Get ComparisionFirmType.
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethodType Code</param>
        /// <param name="i_provider">Database access control instance</param>
        /// <param name="i_deviceProductCode">Product Code</param>
        /// <param name="i_currentFirmComponentsWith">List of entities of additional Firmware information</param>
        /// <param name="o_currentFirmComponentsWithout">Information on the firmware that result of the exclusion</param>
        /// <returns>Response message</returns>
        public static responseType GetExcludedCurrentFirmComponents(uint i_soapMethodType,
            CdsServiceProvider i_provider, string i_deviceProductCode,
            IList<CurrentFirmComponent> i_currentFirmComponentsWith,
            out IList<CurrentFirmComponent> o_currentFirmComponentsWithout)
        {
            s_logger.Trace("start.");

            o_currentFirmComponentsWithout = null;

            // Get Exclude firm type
            IList<string> excludeFirmTypes;

            // The data-band exclusion kind takes precedence, and the general kind is used only
            // when the product has no data-band rows.
            var response = GetExcludeFirmTypes(i_soapMethodType, i_provider, i_deviceProductCode,
                ComparisionFirmTypeKind.OutTypeDataBand, ComparisionFirmTypeKind.OutType, out excludeFirmTypes);

            if (!response.IsSucceed())
                return response;

            // If excludeFirmTypes is empty, Use current Firmware information
            if (!excludeFirmTypes.Any())
            {
                s_logger.Info("Excluded firm not exist. (no outFirmType record)");

                o_currentFirmComponentsWithout = i_currentFirmComponentsWith;

                return response;
            }

            s_logger.Info("DeviceProductCode,ExcludeFirmType");

            foreach (string outFirmType in excludeFirmTypes)
            {
                // Each excluded type is written as one comma-separated line that matches the
                // header logged just above.
                s_logger.Info("$$$,{0},{1}",i_deviceProductCode, outFirmType);
            }

            List<CurrentFirmComponent> currentFirmComponentsWithout = new List<CurrentFirmComponent>();

            s_logger.Info("DeviceProductCode,ExcludedFirmType,FirmVersion");

            foreach (CurrentFirmComponent component in i_currentFirmComponentsWith)
            {
                // Matching uses exact, case-sensitive equality of FirmType strings.
                if (!(excludeFirmTypes.Any(p => p == component.FirmType)))
                {
                    currentFirmComponentsWithout.Add(component);
                }
                else
                {
                    s_logger.Info("$$$,{0},{1},{2}",
                                    i_deviceProductCode,
                                    component.FirmType,
                                    component.FirmVersion);
                }
            }

            // Excluding every component is a system error and leaves the output null, because no
            // firmware would remain to compare.
            if (!currentFirmComponentsWithout.Any())
            {
                responseType serverResponse = ResponseTypeExtension.ToSystemError(new responseType(),
                                                                        i_soapMethodType,
                                                                        "all firm excluded erorr.");

                s_logger.Error("{0:X}{1}", serverResponse.resultCode, serverResponse.details);

                return serverResponse;
            }
            else if (i_currentFirmComponentsWith.Count == currentFirmComponentsWithout.Count)
            {
                s_logger.Info("Excluded firm not exist. (matched firm not exist)");
            }
            
            o_currentFirmComponentsWithout = currentFirmComponentsWithout;

            return response;
        }

        /// <summary>
        /// Get ExcludeFirmType
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethodType Code</param>
        /// <param name="i_provider">Database access control instance</param>
        /// <param name="i_deviceProductCode">Product Code</param>
        /// <param name="i_excludeDataBand">Type of data to use for comparison</param>
        /// <param name="i_excludeAll">Type of data to use for comparison</param>
        /// <param name="o_excludeFirmTypes">FirmType List that will be excluded</param>
        /// <returns>Response message</returns>
        public static responseType GetExcludeFirmTypes(uint i_soapMethodType,
            CdsServiceProvider i_provider,
            string i_deviceProductCode,
            ComparisionFirmTypeKind i_excludeDataBand,
            ComparisionFirmTypeKind i_excludeAll,
            out IList<string> o_excludeFirmTypes)
        {
            // The output starts as an empty list, so it is not null even when the query throws.
            o_excludeFirmTypes = new List<string>();
            List<ComparisonFirmTypeOption> comparisonFirmTypeOptions;

            try
            {
                comparisonFirmTypeOptions = i_provider.GetComparisonFirmTypeOptions(i_deviceProductCode).ToList();
            }
            catch (Exception dbex)
            {
                responseType response = ResponseTypeExtension.ToDbError(new responseType(),
                                                                        i_soapMethodType,
                                                                        dbex);

                s_logger.Warn("CdsServiceProvider.GetComparisonFirmTypeOptions interrupted. ResultCode:{0:X}", response.resultCode);
                s_logger.Warn(dbex);

                return response;
            }

            // get exclude FirmType
            o_excludeFirmTypes = comparisonFirmTypeOptions.Where(o => o.FirmTypeKind == i_excludeDataBand)
                                                         .Select(o => o.FirmType).ToList();

            if (o_excludeFirmTypes.Any())
            {
                return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
            }

            o_excludeFirmTypes = comparisonFirmTypeOptions.Where(o => o.FirmTypeKind == i_excludeAll)
                                                         .Select(o => o.FirmType).ToList();

            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// Get FirmGroup and version of current product
        /// </summary>
        /// <param name="i_baseSetInfos">The current product's baseSetInfo</param>
        /// <param name="i_fullSetComponents">The current product's firmInfo</param>
        /// <param name="i_currentFirmComponents">The deivce's firmInfo</param>
        /// <param name="o_groupName">GroupName</param>
        /// <param name="o_groupVersion">FirmGroupVersion</param>
        private static void GetBaseSetData(List<BaseSetInfo> i_baseSetInfos,
            List<List<FirmComponent>> i_fullSetComponents,
            IList<CurrentFirmComponent> i_currentFirmComponents,
            out string o_groupName,
            out string o_groupVersion)
        {
            o_groupName = null;
            o_groupVersion = null;

            // throw exception, if argument is illegal
            if (i_baseSetInfos == null || i_fullSetComponents == null || i_currentFirmComponents == null)
            {
                CdsException exception = new CdsException("W", 0x01040002L, "");
                s_logger.Error(exception.Message);
                throw exception;
            }

            // The base sets are tried in the caller's sort order, sets with Stop status are
            // skipped, and the first one whose components match supplies both outputs.
            for (int i = 0; i < i_baseSetInfos.Count; i++)
            {
                if (i_baseSetInfos[i].Status == BaseStatus.Stop)
                    continue;

                // The index i is used for both lists, so they must be the same length and in the
                // same order.
                if (IsSameVersion(i_fullSetComponents[i], i_currentFirmComponents))
                {
                    o_groupName = i_baseSetInfos[i].FirmGroupName;
                    o_groupVersion = i_baseSetInfos[i].FirmGroupVersion;

                    return;
                }
            }

            // N/A means base sets exist but none of the active ones matches the device's versions.
            o_groupName = "N/A";
            o_groupVersion = "N/A";
        }

        /// <summary>
        /// Comparison of firmware information
        /// </summary>
        /// <param name="i_fullSetFirmComponents">FirmInfo of baseSet's cap</param>
        /// <param name="i_currentFirmComponents">FirmInfo of EPP device</param>
        /// <returns>If versions are same, return true</returns>
        private static bool IsSameVersion(IList<FirmComponent> i_fullSetFirmComponents,
            IList<CurrentFirmComponent> i_currentFirmComponents)
        {
            // Every reported component must find an entry of the same type with an equal version.
            // Types in the set that the device did not report are ignored, and an empty reported
            // list matches any set.
            foreach (CurrentFirmComponent currentComponent in i_currentFirmComponents)
            {
                // A type that is missing from the set gives null through ?., which fails the
                // comparison unless the reported version is also null. When the set holds
                // duplicate types, only the first entry is compared.
                if (i_fullSetFirmComponents.Where(p => p.FirmType == currentComponent.FirmType).
                    FirstOrDefault()?.FirmVersion != currentComponent.FirmVersion)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
