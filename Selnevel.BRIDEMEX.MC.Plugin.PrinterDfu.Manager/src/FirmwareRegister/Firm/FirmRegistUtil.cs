/*
 * Writes firmware master data through a CdsServiceHolder and removes it again by group and base
 * set ID. The data covers a firmware group, its base set with device-product links, compatibility
 * values and update rules, firmware components, firmware files and additional sets. Callers
 * register the group first, then call RegistBasesetData or RegistBasesetDataNoDataBand, which run
 * the private steps in a fixed order and then descend into each additional set. Firmware file rows
 * are cached per instance by file name. Static helpers take the holder as an argument and update
 * device products, rule files, comparison firmware type options and family kinds without instance
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Holder;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// Firmware registration utility
    /// </summary>
    public class FirmRegistUtil
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// holder
        /// </summary>
        private readonly CdsServiceHolder m_holder;

        /// <summary>
        /// Gets or sets RegistPath.
        /// </summary>
        private string RegistPath { get; set; }

        /// <summary>
        /// No Dl Flag On
        /// </summary>
        private const string NO_DL_FLAG_ON = "1";

        /// <summary>
        /// m_oRegistFileTable 
        /// </summary>
        private readonly Hashtable m_oRegistFileTable;

        /// <summary>
        /// Initializes a new instance of the FirmRegistUtil class.
        /// </summary>
        /// <param name="i_holder">holder</param>
        /// <param name="i_strRegistPath">path</param>
        public FirmRegistUtil(CdsServiceHolder i_holder, string i_strRegistPath)
        {
            // The holder is the only channel to storage; every read, insert and delete in this
            // class goes through it.
            this.m_holder = i_holder;
            // Kept as the registration directory and written as FileDir of each group registered
            // by this instance.
            this.RegistPath = i_strRegistPath;
            // Starts empty for each instance, so file de-duplication in RegistFirmComponents spans
            // only calls on this instance; a second instance would call RegistFirmFile again for a
            // file name the first one already registered.
            this.m_oRegistFileTable = new Hashtable();
        }

        /// <summary>
        /// Group information registration process
        /// </summary>
        /// <param name="i_groupInfo">Group member</param>
        /// <param name="i_isFileExist">Use master file flag</param>
        public void RegistFirmGroupData(FirmGroup i_groupInfo, bool i_isFileExist)
        {
            // A null group is rejected before its fields are logged or the holder is called, so
            // nothing is written.
            if (i_groupInfo == null)
            {
                s_logger.Error("Error : i_groupInfo is null.");
                throw new CdsException("E", 50331648L, "groupinfo is null");
            }

            s_logger.Info("regist Group [GroupId] : {0} [GroupName] : {1} [Version] : {2}", i_groupInfo.FirmGroupId, i_groupInfo.FirmGroupName, i_groupInfo.FirmGroupVersion);

            // Copies the group into the service model, adding RegistPath as FileDir and the
            // caller's flag as FileExists; the group ID is taken unchanged and is the key later
            // passed to DeleteFirmGroup.
            var oFirmGroup = new Selnevel.BRIDEMEX.MC.CdsService.Model.FirmGroup()
            {
                FirmGroupId = i_groupInfo.FirmGroupId,
                FirmGroupName = i_groupInfo.FirmGroupName,
                FirmGroupVersion = i_groupInfo.FirmGroupVersion,
                FileDir = this.RegistPath,
                FileExists = i_isFileExist
            };

            try
            {
                this.m_holder.SetFirmGroup(oFirmGroup);
            }
            catch (Exception)
            {
                // Any holder failure is logged with the group ID and rethrown unchanged, so the
                // success line runs only after SetFirmGroup returns.
                s_logger.Error("Regist M_FirmGroup interrupted: DB error [GroupId] : {0}", i_groupInfo.FirmGroupId);
                throw;
            }

            s_logger.Info("FrimGroup insert Success [GroupId] : {0}", i_groupInfo.FirmGroupId);
        }

        /// <summary>
        /// Baseset domain information registration process
        /// </summary>
        /// <param name="i_groupId">Group ID</param>
        /// <param name="i_basesetInfo">base set domain</param>
        /// <param name="i_nDiff">Diff Flag</param>
        /// <param name="i_isTarget">Target/Not target</param>
        /// <param name="i_newFirmFilePathList">List of file paths for newly registered firm files</param>
        public void RegistBasesetData(Guid i_groupId, BaseSet i_basesetInfo, CompatibilityValue i_nDiff, bool i_isTarget, IEnumerable<string> i_newFirmFilePathList)
        {
            // A null base set throws before any holder call, so no partial rows exist for this
            // case.
            if (i_basesetInfo == null)
            {
                s_logger.Error("Error : i_basesetInfo is null.");
                throw new CdsException("E", 50331648L, "i_basesetInfo is null.");
            }

            // Order matters: the base set row is written first, then rows referencing its
            // BaseSetId, and additional sets last, so their components can reuse firmware files
            // cached while the base set's own components were registered.
            try
            {
                this.RegistBaseset(i_groupId, i_basesetInfo, i_isTarget);
                // Device-product links come from the base set's own DeviceProductInfoList here;
                // the NoDataBand variant takes codes from the caller instead.
                this.RegistDeviceBasesetRel(i_basesetInfo.BaseSetId, i_basesetInfo.DeviceProductInfoList);
                // i_nDiff is stored as the AutoUp compatibility value, while the Diff entry is
                // always written as Off.
                this.RegistCompatibilityInfo(i_basesetInfo.BaseSetId, i_nDiff);

                // Update rules are written only for target base sets; a non-target set gets none.
                if (i_isTarget)
                {
                    this.RegistUpdateRule(i_basesetInfo.BaseSetId, i_basesetInfo.RuleInfoList);
                }

                s_logger.Info("*** [Start] Regist FirmComponent [SetId] : {0}", i_basesetInfo.BaseSetId);

                // For a non-target set, components are still registered, but no firmware files or
                // component-file links are created.
                this.RegistFirmComponents(i_groupId, i_basesetInfo.BaseSetId, i_basesetInfo.FirmInfoList, i_basesetInfo.FirmFilePath, i_isTarget, i_newFirmFilePathList);
                s_logger.Info("*** [End] Regist FirmComponent");

                this.RegistAddset(i_groupId, i_basesetInfo.BaseSetId, i_basesetInfo.AdditionaSetList.ToArray(), i_isTarget, i_newFirmFilePathList);
            }
            catch (CdsException)
            {
                // Any exception propagates to the caller; this method issues no deletes for the
                // steps it already completed.
                throw;
            }
        }

        /// <summary>
        /// [Compatible with non-DataBand] Master update registration processing
        /// </summary>
        /// <param name="i_groupId">Group ID</param>
        /// <param name="i_basesetInfo">Base set domain</param>
        /// <param name="i_diff">Diff Flag</param>
        /// <param name="i_isTarget">Target/Not target</param>
        /// <param name="i_newFirmFilePathList">List of file paths for newly registered firm files</param>
        /// <param name="i_existentDeviceProductCodeList">Existent device product code</param>
        public void RegistBasesetDataNoDataBand(Guid i_groupId, BaseSet i_basesetInfo, CompatibilityValue i_diff, bool i_isTarget, IEnumerable<string> i_newFirmFilePathList, IEnumerable<string> i_existentDeviceProductCodeList)
        {
            if (i_basesetInfo == null)
            {
                s_logger.Error("Error : i_basesetInfo is null.");
                throw new CdsException("E", 50331648L, "i_basesetInfo is null.");
            }

            try
            {
                this.RegistBaseset(i_groupId, i_basesetInfo, i_isTarget);
                // This is the one difference from RegistBasesetData: links are built from
                // i_existentDeviceProductCodeList rather than the base set's
                // DeviceProductInfoList. Every other step and its order are the same.
                this.RegistDeviceBasesetRel(i_basesetInfo.BaseSetId, i_existentDeviceProductCodeList);
                this.RegistCompatibilityInfo(i_basesetInfo.BaseSetId, i_diff);

                if (i_isTarget)
                {
                    this.RegistUpdateRule(i_basesetInfo.BaseSetId, i_basesetInfo.RuleInfoList);
                }

                s_logger.Info("*** [Start] Regist FirmComponent [SetId] : {0}", i_basesetInfo.BaseSetId);
                this.RegistFirmComponents(i_groupId, i_basesetInfo.BaseSetId, i_basesetInfo.FirmInfoList, i_basesetInfo.FirmFilePath, i_isTarget, i_newFirmFilePathList);
                s_logger.Info("*** [End] Regist FirmComponent");

                this.RegistAddset(i_groupId, i_basesetInfo.BaseSetId, i_basesetInfo.AdditionaSetList.ToArray(), i_isTarget, i_newFirmFilePathList);
            }
            catch (CdsException)
            {
                throw;
            }
        }

        /// <summary>
        /// Data band relationship registration process
        /// </summary>
        /// <param name="i_baseSetId">Baseset ID</param>
        /// <param name="i_dataBandList">Data band list</param>
        public void RegistDeviceBasesetRel(long i_baseSetId, List<DeviceProduct> i_dataBandList)
        {
            // A null list throws, but an empty list passes through and SetDeviceProductBaseSets
            // receives an empty list.
            if (i_dataBandList == null)
            {
                s_logger.Error("Error : i_dataBandList is null.");
                throw new CdsException("E", 50331648L, "i_dataBandList is null.");
            }

            // One link row per device product, each pairing the same base set ID with that
            // product's code; duplicate codes in the input yield duplicate rows in the list given
            // to the holder.
            var oDSet = i_dataBandList.Select(p => new DeviceProductBaseSet { BaseSetId = i_baseSetId, DeviceProductCode = p.DeviceProductCode }).ToList();

            try
            {
                this.m_holder.SetDeviceProductBaseSets(oDSet);
            }
            catch (Exception)
            {
                s_logger.Error("Regist DeviceproductBaseSet interrupted : DB error [BaseSetId] : {0}", i_baseSetId);
                throw;
            }

            s_logger.Info("DeviceproductBaseSet insert Success [BaseSetId] : {0}", i_baseSetId);
        }

        /// <summary>
        /// Data band relationship registration process [Compatible with non-DataBand]
        /// </summary>
        /// <param name="i_baseSetId">Baseset ID</param>
        /// <param name="i_deviceProductCodeList">Device product code list</param>
        public void RegistDeviceBasesetRel(long i_baseSetId, IEnumerable<string> i_deviceProductCodeList)
        {
            // Same checks and rows as the DeviceProduct overload, but taking raw codes; a null
            // sequence throws, an empty one yields an empty list.
            if (i_deviceProductCodeList == null)
            {
                s_logger.Error("Error : i_dataBandList is null.");
                throw new CdsException("E", 50331648L, "i_dataBandList is null.");
            }

            // ToList forces the projection before the try, so a failure while enumerating the
            // caller's sequence is not caught by the DB-error handler below.
            var oDSet = i_deviceProductCodeList.Select(c => new DeviceProductBaseSet { BaseSetId = i_baseSetId, DeviceProductCode = c }).ToList();

            try
            {
                this.m_holder.SetDeviceProductBaseSets(oDSet);
            }
            catch (Exception)
            {
                s_logger.Error("Regist DeviceproductBaseSet interrupted : DB error [BaseSetId] : {0}", i_baseSetId);
                throw;
            }

            s_logger.Info("DeviceproductBaseSet insert Success [BaseSetId] : {0}", i_baseSetId);
        }

        /// <summary>
        /// Delete processing of firm information
        /// </summary>
        /// <param name="i_groupId">Group ID</param>
        /// <param name="i_baseSetId">Baseset ID</param>
        public void DeleteFirmInfo(Guid i_groupId, long i_baseSetId)
        {
            try
            {
                // Components and component-file links are stored per set, so they must be deleted
                // for the base set and every additional set. Example: base set 10 with additional
                // sets 11 and 12 gives [10, 11, 12].
                var baseSetIds = new List<long> { i_baseSetId };

                // Read before any delete runs, so the lookup sees the additional sets as
                // registered; a null result leaves just the base set ID in the list.
                var additionalSets = this.m_holder.GetAdditionalSets(i_baseSetId);
                if (additionalSets != null)
                {
                    baseSetIds.AddRange(additionalSets.Select(a => a.AdditionalSetId));
                }

                // Deletes are issued one by one with no rollback here. Firmware files are removed
                // by group ID, so every file of the group goes, whichever set used it.
                this.m_holder.DeleteFirmGroup(i_groupId);
                this.m_holder.DeleteBaseSet(i_baseSetId);
                this.m_holder.DeleteAdditionalSet(i_baseSetId);
                this.m_holder.DeleteCompatibilityInfos(i_baseSetId);
                this.m_holder.DeleteUpdateRules(i_baseSetId);
                this.m_holder.DeleteFirmFamilyKind(i_baseSetId);
                this.m_holder.DeleteFirmComponents(baseSetIds);
                this.m_holder.DeleteFirmFiles(i_groupId);
                this.m_holder.DeleteFirmComponentFirmFiles(baseSetIds);
                // Also drops the device-product links; this is the one step
                // DeleteFirmInfoNoDataBand leaves out.
                this.DeleteDeviceBasesetRel(i_baseSetId);
            }
            catch (CdsException)
            {
                // Holder errors of type CdsException are logged with the base set ID and rethrown
                // as is.
                s_logger.Error("Delete FirmInfo interrupted : DB error [BaseSetID] : {0}", i_baseSetId);
                throw;
            }
            catch (Exception eException)
            {
                // Any other exception, for example from the LINQ selection over additional sets,
                // is logged and wrapped in a CdsException that keeps it as the inner exception.
                s_logger.Error(eException, "Error : Delete Firm info error [BaseSetID] : {0}", i_baseSetId);
                throw new CdsException("E", 50331648L, "ArrayList operation error", eException);
            }
        }

        /// <summary>
        /// Delete processing of firm information [Compatible with non-DataBand]
        /// </summary>
        /// <param name="i_groupId">정보 그룹 ID</param>
        /// <param name="i_baseSetId">Baseset ID</param>
        public void DeleteFirmInfoNoDataBand(Guid i_groupId, long i_baseSetId)
        {
            try
            {
                // Same ID collection as DeleteFirmInfo: the base set plus all its additional sets,
                // so per-set component rows are found for each.
                var baseSetIds = new List<long> { i_baseSetId };

                var additionalSets = this.m_holder.GetAdditionalSets(i_baseSetId);
                if (additionalSets != null)
                {
                    baseSetIds.AddRange(additionalSets.Select(a => a.AdditionalSetId));
                }

                // Identical delete sequence to DeleteFirmInfo, except that the
                // DeviceProductBaseSet links for this base set are left in place.
                this.m_holder.DeleteFirmGroup(i_groupId);
                this.m_holder.DeleteBaseSet(i_baseSetId);
                this.m_holder.DeleteAdditionalSet(i_baseSetId);
                this.m_holder.DeleteCompatibilityInfos(i_baseSetId);
                this.m_holder.DeleteUpdateRules(i_baseSetId);
                this.m_holder.DeleteFirmFamilyKind(i_baseSetId);
                this.m_holder.DeleteFirmComponents(baseSetIds);
                this.m_holder.DeleteFirmFiles(i_groupId);
                this.m_holder.DeleteFirmComponentFirmFiles(baseSetIds);
            }
            catch (CdsException)
            {
                // Error handling matches DeleteFirmInfo: CdsException is logged and rethrown,
                // anything else is wrapped.
                s_logger.Error("Delete FirmInfo(No DataBand) interrupted : DB error [BaseSetID] : {0}", i_baseSetId);
                throw;
            }
            catch (Exception eException)
            {
                s_logger.Error(eException, "Error : Delete Firm Info error [BaseSetID] : {0}", i_baseSetId);
                throw new CdsException("E", 50331648L, "ArrayList operation error", eException);
            }
        }

        /// <summary>
        /// Delete processing of baseset domain device band information
        /// </summary>
        /// <param name="i_baseSetId">Baseset ID</param>
        public void DeleteDeviceBasesetRel(long i_baseSetId)
        {
            try
            {
                // Only CdsException is logged here; other exception types propagate with no log
                // line.
                this.m_holder.DeleteDeviceProductBaseSet(i_baseSetId);
            }
            catch (CdsException)
            {
                s_logger.Error("Delete DeviceProductBaseSet interrupted : DB error [BaseSetID] : {0}", i_baseSetId);
                throw;
            }
        }

        /// <summary>
        /// Update DeviceProduct
        /// </summary>
        /// <param name="i_holder">holder</param>
        /// <param name="i_deviceProductInfoList">Device product list</param>
        public static void UpdateDeviceProduct(CdsServiceHolder i_holder, DeviceProduct[] i_deviceProductInfoList)
        {
            // Null and empty arrays are treated alike: logged at Info level and returned without
            // touching the holder.
            if (i_deviceProductInfoList == null || i_deviceProductInfoList.Length == 0)
            {
                s_logger.Info("No Out DeviceProduct data to Update.");
                return;
            }

            try
            {
                // The whole array goes to the holder in a single call; a failure is logged without
                // detail and rethrown.
                i_holder.SetDeviceProducts(i_deviceProductInfoList);
            }
            catch (Exception)
            {
                s_logger.Error("Update DeviceProduct interrupted : DB error");
                throw;
            }
        }

        /// <summary>
        /// Update DeviceProductRegistInfo
        /// </summary>
        /// <param name="i_holder">holder</param>
        /// <param name="i_deviceProductRegistInfoList">Device product configuration information</param>
        public static void UpdateDeviceProductRegistInfo(CdsServiceHolder i_holder, IEnumerable<DeviceProductRegistInfo> i_deviceProductRegistInfoList)
        {
            // Unlike UpdateDeviceProduct, a null sequence is an error here, while an empty one
            // just loops zero times.
            if (i_deviceProductRegistInfoList == null)
            {
                string message = "i_deviceProductRegistInfoList is null.";
                s_logger.Error(message);
                throw new CdsException("E", 50331648L, message);
            }

            // Count() enumerates the sequence once for this log line and the loop enumerates it
            // again, so a lazily built sequence is evaluated twice.
            s_logger.Info("i_deviceProductRegistInfoList.Count  is : {0}", i_deviceProductRegistInfoList.Count());

            foreach (var deviceProductRegistInfo in i_deviceProductRegistInfoList)
            {
                var deviceProduct = deviceProductRegistInfo.DeviceProductInfo;

                // A device product with no target and no non-target firmware is removed together
                // with its comparison firmware type options, and continue skips the insert branch.
                // Example: counts 0 and 0 delete the product, while 0 and 2 fall through.
                if (deviceProductRegistInfo.TargetFirmCount + deviceProductRegistInfo.NotTargetFirmCount == 0)
                {
                    var deleteKeys = new string[] { deviceProduct.DeviceProductCode };
                    try
                    {
                        i_holder.DeleteDeviceProducts(deleteKeys);
                        i_holder.DeleteComparisonFirmTypeOptions(deviceProduct.DeviceProductCode);
                        continue;
                    }
                    catch (CdsException)
                    {
                        s_logger.Error("Update DeviceProduct interrupted : DB error(delete) [DeviceProductCode] : {0}", deviceProduct.DeviceProductCode);
                        throw;
                    }
                }

                // Only products not yet registered are written; with RegistFlag true and a nonzero
                // count, the product is left untouched.
                if (deviceProductRegistInfo.RegistFlag == false)
                {
                    try
                    {
                        // The version is set on the caller's DeviceProductInfo object itself
                        // before saving, so the caller's object carries the change afterwards.
                        deviceProduct.RuleFileFormatVersion = "1.0";

                        i_holder.SetDeviceProduct(deviceProduct);
                    }
                    catch (Exception eException)
                    {
                        // In this branch any exception is logged with its details and the product
                        // code, whereas the delete branch logs only CdsException.
                        s_logger.Error(eException, "Update DeviceProductRegistInfo interrupted : DB error(insert) [DeviceProductCode] : {0}", deviceProduct.DeviceProductCode);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Rule file registration processing
        /// </summary>
        /// <param name="i_holder">holder</param>
        /// <param name="i_ruleFileList">Rule file list</param>
        public static void RegistRulefileInfo(CdsServiceHolder i_holder, List<RuleFile> i_ruleFileList)
        {
            // Select is lazy, so the base set IDs are produced only when the holder enumerates
            // them; a base set with several rule files appears that many times.
            var baseSetIds = i_ruleFileList.Select(rule => rule.BaseSetId);
            try
            {
                // Existing rule files for every affected base set are deleted first, so
                // SetRuleFiles replaces them instead of adding to them; a holder failure between
                // the two calls leaves them deleted.
                i_holder.DeleteRuleFiles(baseSetIds);
                i_holder.SetRuleFiles(i_ruleFileList.ToArray());
            }
            catch (CdsException)
            {
                s_logger.Error("Regist RuleFile interrupted : DB error");
                throw;
            }
        }

        /// <summary>
        /// Out firmware type information registration process
        /// </summary>
        /// <param name="i_holder">holder</param>
        /// <param name="i_comparisonFirmTypeList">firmware type option comparison list</param>
        /// <param name="i_firmTypeKindListForDelete">firmware type for delete</param>
        public static void RegistOutFirmTypeInfo(CdsServiceHolder i_holder, List<ComparisonFirmTypeOption> i_comparisonFirmTypeList, ComparisionFirmTypeKind[] i_firmTypeKindListForDelete)
        {
            // An empty list returns before any delete, so existing options stay untouched when
            // nothing new is supplied.
            if (i_comparisonFirmTypeList.Any() == false)
            {
                return;
            }

            // addedKeys makes the delete run once per distinct device product code, even when
            // several options share it. Example: codes X, Y, X delete for X and Y once each, then
            // all three options are inserted.
            var addedKeys = new List<string>();
            foreach (var cftOption in i_comparisonFirmTypeList)
            {
                var key = cftOption.DeviceProductCode;
                if (addedKeys.Contains(key) == false)
                {
                    // All deletes finish before any insert, and only the kinds in
                    // i_firmTypeKindListForDelete are removed for each product; options of other
                    // kinds remain.
                    DeleteOutFirmTypeByDpcFtkList(i_holder, cftOption.DeviceProductCode, i_firmTypeKindListForDelete);
                    addedKeys.Add(key);
                }
            }

            try
            {
                // All options, duplicates included, go to the holder in one call.
                i_holder.SetComparisonFirmTypeOptions(i_comparisonFirmTypeList.ToArray());
            }
            catch (Exception)
            {
                s_logger.Error("Regist ComparisonFirmTypeOption interrupted : DB error");
                throw;
            }
        }

        /// <summary>
        /// The user registers the determination firmware type information.
        /// </summary>
        /// <param name="i_holder">holder</param>
        /// <param name="i_firmFamilyKind">Judgment firmware type information</param>
        public static void RegistFirmFamilyKind(CdsServiceHolder i_holder, FirmFamilyKind i_firmFamilyKind)
        {
            try
            {
                // The family kind is passed to the holder as given, without checks; a failure is
                // logged without an ID and rethrown.
                i_holder.SetFirmFamilyKind(i_firmFamilyKind);
            }
            catch (Exception)
            {
                s_logger.Error("Regist FirmFamilyKind interrupted : DB error");
                throw;
            }
        }

        /// <summary>
        /// Base Set Regist
        /// </summary>
        /// <param name="i_groupId">Group ID</param>
        /// <param name="i_baseSetInfo">Baseset domain</param>
        /// <param name="i_isTarget">Target/Not target</param>
        private void RegistBaseset(Guid i_groupId, BaseSet i_baseSetInfo, bool i_isTarget)
        {
            // Protocol is always Http and Status always Public for every base set written here,
            // whatever the input. The ID, firmware info, label and both update counts are copied
            // from the input, and the group ID links the set to its group.
            var baseSetInfo = new Selnevel.BRIDEMEX.MC.CdsService.Model.BaseSet
            {
                BaseSetId = i_baseSetInfo.BaseSetId,
                FirmGroupId = i_groupId,
                FirmInfo = i_baseSetInfo.FirmInfo,
                FirmLabel = i_baseSetInfo.FirmLabel,
                Protocol = Selnevel.BRIDEMEX.MC.CdsService.Model.Protocol.Http,
                Status = BaseStatus.Public,
                UpdateCount = i_baseSetInfo.UpdateCount,
                UpdateCountDataBand = i_baseSetInfo.UpdateCountDataBand
            };

            try
            {
                this.m_holder.SetBaseSet(baseSetInfo);
            }
            catch (Exception)
            {
                // Logged with the base set ID and rethrown, so RegistBasesetData stops before any
                // dependent rows are written.
                s_logger.Error("Regist BaseSet interrupted : DB error [BaseSetId] : {0}", i_baseSetInfo.BaseSetId);
                throw;
            }

            s_logger.Info("BaseSet insert Success [BaseSetId] : {0}", i_baseSetInfo.BaseSetId);
        }

        /// <summary>
        /// CompatibilityInfo Regist
        /// </summary>
        /// <param name="i_baseSetId">Baseset ID</param>
        /// <param name="i_diff">Diff Flag</param>
        private void RegistCompatibilityInfo(long i_baseSetId, CompatibilityValue i_diff)
        {
            // Always two rows per base set. Example: whatever i_diff holds, the Diff row stores
            // Off and the AutoUp row stores i_diff.
            var oCpt = new[]
                           {
                               new CompatibilityInfo
                                   {
                                       BaseSetId = i_baseSetId,
                                       Id = CompatibilityId.Diff,
                                       Value = CompatibilityValue.Off
                                   },
                               new CompatibilityInfo
                                   {
                                       BaseSetId = i_baseSetId,
                                       Id = CompatibilityId.AutoUp,
                                       Value = i_diff
                                   }
                           };

            try
            {
                // Both rows go to the holder in one call; the success log carries no base set ID.
                this.m_holder.SetCompatibilityInfos(oCpt);
            }
            catch (Exception)
            {
                s_logger.Error("CompatibilityInfo interrupted : DB error [BaseSetID] : {0}", i_baseSetId);
                throw;
            }

            s_logger.Info("CompatibilityInfo insert Success.");
        }

        /// <summary>
        /// Additional set registration process
        /// </summary>
        /// <param name="i_groupId">Group ID</param>
        /// <param name="i_baseSetId">Baseset ID</param>
        /// <param name="i_addSetList">Add set list</param>
        /// <param name="i_isTarget">Target/Not target</param>
        /// <param name="i_newFirmFilePathList">List of file paths for new firm files</param>
        private void RegistAddset(Guid i_groupId, long i_baseSetId, AdditionalSet[] i_addSetList, bool i_isTarget, IEnumerable<string> i_newFirmFilePathList)
        {
            // return if additional set does not exist.
            if (i_addSetList == null)
            {
                return;
            }

            // Each additional set is written before its components, so component rows reference an
            // existing set ID. A failure stops the loop and leaves earlier additional sets
            // registered.
            foreach (var addSet in i_addSetList)
            {
                // Tied to the base set through BaseSetId, the same ID DeleteFirmInfo later passes
                // to GetAdditionalSets and DeleteAdditionalSet.
                var additionalSet = new Selnevel.BRIDEMEX.MC.CdsService.Model.AdditionalSet
                {
                    AdditionalSetId = addSet.AdditionalSetId,
                    BaseSetId = i_baseSetId,
                    FirmInfo = addSet.FirmInfo,
                    FirmLabel = addSet.FirmLabel
                };

                try
                {
                    this.m_holder.SetAdditionalSet(additionalSet);
                }
                catch (Exception)
                {
                    s_logger.Error("AdditionalSet interrupted : DB error [AddSetID] : {0}", addSet.AdditionalSetId);
                    throw;
                }

                s_logger.Info("AdditionalSet insert Success [AddSetId] : {0}", addSet.AdditionalSetId);
                s_logger.Info("*** [Start] Regist FirmComponent [SetId] : {0}", addSet.AdditionalSetId);

                // Components use the additional set's own ID and FirmFilePath but the base set's
                // group ID, target flag, new file path list and the shared file cache.
                this.RegistFirmComponents(i_groupId, addSet.AdditionalSetId, addSet.FirmInfoList, addSet.FirmFilePath, i_isTarget, i_newFirmFilePathList);
                s_logger.Info("*** [End] Regist FirmComponent");
            }
        }

        /// <summary>
        /// FirmComponent Regist
        /// </summary>
        /// <param name="i_groupId">Group ID</param>
        /// <param name="i_regSetId">Regist set ID</param>
        /// <param name="i_firmList">Firm list</param>
        /// <param name="i_filePath">File path</param>
        /// <param name="i_isTarget">Target/Not target</param>
        /// <param name="i_newFirmFilePathList">List of file paths for newly registered firm files</param>
        private void RegistFirmComponents(Guid i_groupId, long i_regSetId, FirmVersionInfoData[] i_firmList, string i_filePath, bool i_isTarget, IEnumerable<string> i_newFirmFilePathList)
        {
            try
            {
                // Holds the component of the current FirmType run; every entry in that run links
                // its file to this ID.
                Guid oFirmComponentId = Guid.Empty;
                var oList = new List<FirmComponentFirmFile>();
                // Sorting a copy by FirmType groups equal types together, so comparing with the
                // previous type yields one component per distinct type. Example: types B, A, A
                // sort to A, A, B, giving two components, and both A entries link to the first.
                var oOrderfirmInfolist = i_firmList.ToList();
                oOrderfirmInfolist.Sort((x, y) => x.FirmType.CompareTo(y.FirmType));
                // Compared against each entry's FirmType to detect the start of a new type run.
                string strOldFirmType = string.Empty;
                foreach (var firmInfoData in oOrderfirmInfolist)
                {
                    // Registration of Firm Component
                    if (strOldFirmType != firmInfoData.FirmType)
                    {
                        strOldFirmType = firmInfoData.FirmType;

                        // Only the new component's ID is kept, and it is reused for the following
                        // entries of the same type.
                        oFirmComponentId = this.RegistFirmComponent(i_regSetId, firmInfoData).FirmComponentId;
                    }

                    // In the case of target (processing only at the time of 1st registration)
                    if (i_isTarget)
                    {
                        // Check if the firm field exists
                        var oFirmFile = (FirmFile)this.m_oRegistFileTable[firmInfoData.FileName];

                        // Determine whether the same name field is set in the hash. If not, register the file.
                        if (oFirmFile == null)
                        {
                            // The stored path is the first entry of i_newFirmFilePathList whose
                            // text contains the file name as a substring. If none does, First
                            // throws InvalidOperationException, which the CdsException handler
                            // below does not catch.
                            var firmFilePath = i_newFirmFilePathList.Where(path => path.Contains(firmInfoData.FileName));

                            // RegistFirmFile checks and hashes the file under i_filePath, but
                            // records the matched path from the list as FilePath.
                            oFirmFile = this.RegistFirmFile(i_groupId, firmInfoData.FileName, i_filePath, firmFilePath.First());

                            // Add Hash with file name and path as key value
                            this.m_oRegistFileTable[firmInfoData.FileName] = oFirmFile;
                        }

                        // One link row per firmware entry, even when entries share a file or
                        // component; rows are collected and written together after the loop.
                        var oFwCupMapData = new FirmComponentFirmFile
                        {
                            FirmComponentId = oFirmComponentId,
                            FirmFileId = oFirmFile.FirmFileId,
                            SetId = i_regSetId
                        };

                        oList.Add(oFwCupMapData);
                    }
                }

                // Called for non-target sets too, where the list is empty and no holder call is
                // made.
                this.RegistFirmComponentFirmFiles(oList);
            }
            catch (CdsException)
            {
                throw;
            }
        }

        /// <summary>
        /// Firm Component Firm File Regist
        /// </summary>
        /// <param name="i_compoFileList">Component file list</param>
        private void RegistFirmComponentFirmFiles(List<FirmComponentFirmFile> i_compoFileList)
        {
            // An empty list skips the holder call entirely, which is always the case for a
            // non-target set.
            if (i_compoFileList.Any())
            {
                try
                {
                    this.m_holder.SetFirmComponentFirmFiles(i_compoFileList);
                }
                catch (Exception)
                {
                    s_logger.Error("Regist FirmComponentFirmFile interrupted : DB error");
                    throw;
                }
            }
        }

        /// <summary>
        /// FirmComponent Regist
        /// </summary>
        /// <param name="i_setId">Set ID</param>
        /// <param name="i_firmVerionInfoData">Firm version iformation</param>
        /// <returns>Firm component domain</returns>
        private FirmComponent RegistFirmComponent(long i_setId, FirmVersionInfoData i_firmVerionInfoData)
        {
            // Traced per component, before the row is built, so a failing insert still shows which
            // type and version was attempted.
            s_logger.Trace("Regist FirmComponent [SetId]:{0} [FirmType]:{1} [FirmVersion]:{2}", i_setId, i_firmVerionInfoData.FirmType, i_firmVerionInfoData.Version);

            // Each component gets a fresh GUID, so the same set and type registered twice produce
            // two rows. NoDlFlag is true only when the input string equals "1" exactly; "0", "01"
            // or null give false.
            var firmComponent = new FirmComponent
            {
                FirmComponentId = Guid.NewGuid(),
                SetId = i_setId,
                FirmType = i_firmVerionInfoData.FirmType,
                FirmVersion = i_firmVerionInfoData.Version,
                NoDlFlag = i_firmVerionInfoData.NoDlFlag == NO_DL_FLAG_ON
            };

            try
            {
                // Holder failures are logged with the set ID and rethrown, aborting the whole
                // component loop of the caller.
                this.m_holder.AddFirmComponent(firmComponent);
            }
            catch (Exception)
            {
                s_logger.Error("Regist FirmComponent interrupted : DB error [SetId] : {0}", i_setId);
                throw;
            }

            // Returned so RegistFirmComponents can reuse its FirmComponentId for the
            // component-file links.
            return firmComponent;
        }

        /// <summary>
        /// FirmFile Regist
        /// </summary>
        /// <param name="i_groupId">Group ID</param>
        /// <param name="i_fileName">File name</param>
        /// <param name="i_filePath">File path</param>
        /// <param name="i_registedFilePath">Regist File Path</param>
        /// <returns>Firm file domain</returns>
        private FirmFile RegistFirmFile(Guid i_groupId, string i_fileName, string i_filePath, string i_registedFilePath)
        {
            // Built in the first try and saved in the second, so file checks and the DB write have
            // separate error handling.
            FirmFile oFirmFileMember = null;

            try
            {
                // The physical file is looked up under the set's FirmFilePath joined with the
                // entry's file name.
                var strFilePath = System.IO.Path.Combine(i_filePath, i_fileName);

                // A missing file becomes a CdsException and is logged twice: here with the full
                // path, then by the CdsException handler with the file name.
                if (!System.IO.File.Exists(strFilePath))
                {
                    s_logger.Error("Error : FirmFile not exists : {0}", strFilePath);
                    throw new CdsException("E", 50331648L, "Firm file not exists");
                }

                var fileinfo = new System.IO.FileInfo(strFilePath);
                // Size and hash are read from the local file, while FilePath stores
                // i_registedFilePath, the path matched from the new file list.
                var hashCode = FirmFileUtil.GetHashCode(strFilePath);
                oFirmFileMember = new FirmFile()
                {
                    FirmFileId = Guid.NewGuid(),
                    FirmGroupId = i_groupId,
                    FilePath = i_registedFilePath,
                    FileSize = fileinfo.Length,
                    FileHashCode = hashCode
                };
            }
            catch (CdsException)
            {
                s_logger.Error("Regist FirmFile interrupted : System error [FileName] : {0}", i_fileName);
                throw;
            }
            catch (Exception eException)
            {
                // Other failures from path combining, file info or hashing are wrapped, so this
                // block only lets CdsException out.
                s_logger.Error(eException, "Error : Directory/string operation error.");
                throw new CdsException("E", 50331648L, "Directory/string operation error", eException);
            }

            try
            {
                // Insert happens only after all file checks have passed, so a missing or
                // unreadable file leaves no FirmFile row.
                this.m_holder.SetFirmFile(oFirmFileMember);
                    
                return oFirmFileMember;
            }
            catch (Exception)
            {
                // Holder failures are rethrown unwrapped, so their type is whatever the holder
                // throws.
                s_logger.Error("Regist FirmFile interrupted : DB Error [FileName] : {0}", i_fileName);
                throw;
            }
        }

        /// <summary>
        /// Update rule registration
        /// </summary>
        /// <param name="i_baseSetId">Baseset ID</param>
        /// <param name="i_ruleList">Up rule list</param>
        private void RegistUpdateRule(long i_baseSetId, IEnumerable<RuleInfoData> i_ruleList)
        {
            // A null rule list is logged at Info level and skipped rather than rejected.
            if (i_ruleList == null)
            {
                s_logger.Info("RuleInfo is non.");
                return;
            }

            try
            {
                // Only rules with UpdateFlag set become rows, each with a new GUID and this base
                // set ID. Example: three rules flagged true, false, true give two UpdateRule rows;
                // with none flagged, an empty list is still passed to SetUpdateRules.
                var rules = i_ruleList
                    .Where(r => r.UpdateFlag)
                    .Select(r => new UpdateRule { RuleId = Guid.NewGuid(), BaseSetId = i_baseSetId, FirmGroupVersion = r.FirmGroupVersion })
                    .ToList();

                this.m_holder.SetUpdateRules(rules);
            }
            catch (Exception)
            {
                s_logger.Error("Regist UpdateRule interrupted : DB error [BaseSetId] : {0}", i_baseSetId);
                throw;
            }
        }

        /// <summary>
        /// delete by DeviceProductCode and FirmtTypeKind from comparison firmware type list.
        /// </summary>
        /// <param name="i_holder">holder</param>
        /// <param name="i_dvcProCode">deviceProductCode</param>
        /// <param name="i_firmTypeKindListForDelete">firmTypeKind</param>
        private static void DeleteOutFirmTypeByDpcFtkList(CdsServiceHolder i_holder, string i_dvcProCode, ComparisionFirmTypeKind[] i_firmTypeKindListForDelete)
        {
            // One delete per firmware type kind for the given device product code. An empty kind
            // array deletes nothing, and a failure stops at that kind with the earlier deletes
            // already done.
            foreach (var firmTypeKind in i_firmTypeKindListForDelete)
            {
                try
                {
                    i_holder.DeleteComparisonFirmTypeOptions(i_dvcProCode, firmTypeKind);
                }
                catch (CdsException)
                {
                    s_logger.Error("Delete ComparisonFirmTypeOption interrupted : DB error");
                    throw;
                }
            }
        }
    }
}
