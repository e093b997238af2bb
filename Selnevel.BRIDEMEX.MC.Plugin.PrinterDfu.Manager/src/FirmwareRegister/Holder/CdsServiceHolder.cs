/*
 * Keeps an in-memory working copy of firmware registration records read from a CdsServiceProvider,
 * lets callers edit it, and writes it back. Load must run first, because every list is assigned
 * there. Lists are scoped by base set ids, set ids or firm group ids, while device products,
 * comparison options and device-product base-set links are read unfiltered. The Set methods upsert
 * by a per-type key, replacing a match in place or appending it, and the Delete methods remove
 * every entry that matches a parent id. Save passes the three id scopes to LocalDelete and then
 * hands each list back to the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Holder
{
    public class CdsServiceHolder
    {
        /// <summary>
        /// Additional sets for the loaded base sets. SetAdditionalSet matches them on
        /// AdditionalSetId, but they are looked up and removed by BaseSetId.
        /// </summary>
        private List<AdditionalSet> m_AdditionalSets;

        public IEnumerable<AdditionalSet> GetAdditionalSets(long baseSetId)
        {
            // FindAll builds a new list, so the caller gets a snapshot, and a base set with no
            // additional sets yields an empty list, not null.
            return m_AdditionalSets.FindAll(m => m.BaseSetId == baseSetId);
        }

        public void SetAdditionalSet(AdditionalSet model)
        {
            // FindIndex gives -1 when no cached entry has this AdditionalSetId. The model is then
            // appended; otherwise it replaces the old entry at the same position, so this method
            // never creates a second entry for one id.
            int findIndex = m_AdditionalSets.FindIndex(m => m.AdditionalSetId == model.AdditionalSetId);
            if (findIndex == -1)
            {
                m_AdditionalSets.Add(model);
            }
            else
            {
                m_AdditionalSets[findIndex] = model;
            }
        }

        public void DeleteAdditionalSet(long baseSetId)
        {
            // Removes every additional set belonging to the base set, not a single additional set
            // by its own id.
            m_AdditionalSets.RemoveAll(m => m.BaseSetId == baseSetId);
        }

        /// <summary>
        /// Base sets read in Load for the requested baseSetIds; upserted by BaseSetId.
        /// </summary>
        private List<BaseSet> m_baseSets;

        public void SetBaseSet(BaseSet model)
        {
            int findIndex = m_baseSets.FindIndex(m => m.BaseSetId == model.BaseSetId);
            if (findIndex == -1)
            {
                m_baseSets.Add(model);
            }
            else
            {
                m_baseSets[findIndex] = model;
            }
        }

        public void DeleteBaseSet(long id)
        {
            m_baseSets.RemoveAll(m => m.BaseSetId == id);
        }

        /// <summary>
        /// Source and sink for every list: Load reads through its LocalLoad calls and Save writes
        /// through LocalDelete and the LocalSave calls.
        /// </summary>
        private readonly CdsServiceProvider m_provider;

        /// <summary>
        /// Only stores the provider. All cached lists stay null until Load, so calling any other
        /// member first throws NullReferenceException.
        /// </summary>
        public CdsServiceHolder(CdsServiceProvider i_provider)
        {
            m_provider = i_provider;
        }

        private List<ComparisonFirmTypeOption> m_comparisonFirmTypeOption;
        private List<CompatibilityInfo> m_compatibilityInfo;
        private List<DeviceProduct> m_deviceProducts;
        private List<DeviceProductBaseSet> m_deviceProductBaseSet;
        private List<FirmComponent> m_firmComponents;
        private List<FirmComponentFirmFile> m_firmComponentFirmFiles;
        private List<FirmFamilyKind> m_firmFamilyKind;
        private List<FirmFile> m_firmFiles;
        private List<FirmGroup> m_firmGroups;
        private List<RuleFile> m_ruleFiles;
        private List<UpdateRule> m_updateRules;

        /// <summary>
        /// Replaces every list with a fresh copy, and ToList materialises each provider result so
        /// later edits change only this cache. Calling it again discards edits that were not saved.
        /// baseSetIds scopes six lists, setIds scopes firm components and their file links, and
        /// groupIds scopes firm files and groups.
        /// </summary>
        public void Load(IEnumerable<long> baseSetIds, IEnumerable<long> setIds, IEnumerable<Guid> groupIds)
        {
            m_deviceProducts = this.m_provider.LocalLoadDeviceProducts().ToList();
            m_comparisonFirmTypeOption = this.m_provider.LocalLoadComparisonFirmTypeOptions().ToList();
            m_deviceProductBaseSet = m_provider.LocalLoadDeviceProductBaseSets().ToList();
            m_baseSets = this.m_provider.LocalLoadBaseSets(baseSetIds).ToList();
            m_AdditionalSets = this.m_provider.LocalLoadAdditionalSets(baseSetIds).ToList();
            m_compatibilityInfo = this.m_provider.LocalLoadCompatibilityInfos(baseSetIds).ToList();
            m_firmFamilyKind = this.m_provider.LocalLoadFirmFamilyKinds(baseSetIds).ToList();
            m_ruleFiles = this.m_provider.LocalLoadRuleFiles(baseSetIds).ToList();
            m_updateRules = this.m_provider.LocalLoadUpdateRules(baseSetIds).ToList();
            m_firmComponents = this.m_provider.LocalLoadFirmComponents(setIds).ToList();
            m_firmComponentFirmFiles = this.m_provider.LocalLoadFirmComponentFirmFiles(setIds).ToList();
            m_firmFiles = this.m_provider.LocalLoadFirmFiles(groupIds).ToList();
            m_firmGroups = this.m_provider.LocalLoadFirmGroups(groupIds).ToList();
        }

        public void Save(IEnumerable<long> baseSetIds, IEnumerable<long> setIds, IEnumerable<Guid> groupIds)
        {
            // The delete for the three scopes runs before any save call. Each list is then written
            // whole, including the unscoped device products, comparison options and device-product
            // base-set links.
            m_provider.LocalDelete(baseSetIds, setIds, groupIds);
            m_provider.LocalSaveDeviceProducts(m_deviceProducts);
            m_provider.LocalSaveFirmGroups(m_firmGroups);
            m_provider.LocalSaveBaseSets(m_baseSets);
            m_provider.LocalSaveFirmComponents(m_firmComponents);
            m_provider.LocalSaveFirmFiles(m_firmFiles);
            m_provider.LocalSaveAdditionalSets(m_AdditionalSets);
            m_provider.LocalSaveComparisonFirmTypeOptions(m_comparisonFirmTypeOption);
            m_provider.LocalSaveCompatibilityInfos(m_compatibilityInfo);
            m_provider.LocalSaveFirmFamilyKinds(m_firmFamilyKind);
            m_provider.LocalSaveRuleFiles(m_ruleFiles);
            m_provider.LocalSaveUpdateRules(m_updateRules);
            m_provider.LocalSaveDeviceProductBaseSets(m_deviceProductBaseSet);
            m_provider.LocalSaveFirmComponentFirmFiles(m_firmComponentFirmFiles);
        }

        public IEnumerable<ComparisonFirmTypeOption> GetComparisonFirmTypeOptions(string code, ComparisionFirmTypeKind kind)
        {
            // Filters on product code and kind only, so options for every FirmType of that pair
            // come back together.
            return m_comparisonFirmTypeOption.FindAll(m => m.DeviceProductCode == code && m.FirmTypeKind == kind);
        }

        public void SetComparisonFirmTypeOptions(IEnumerable<ComparisonFirmTypeOption> models)
        {
            foreach (var model in models)
            {
                // The key is product code, FirmType and FirmTypeKind together. Example: with (A,
                // T1, K1) cached, saving (A, T1, K1) replaces it while (A, T2, K1) is appended. A
                // later model in the same input with an equal key overwrites the earlier one.
                int index = m_comparisonFirmTypeOption.FindIndex(m => 
                    m.DeviceProductCode == model.DeviceProductCode
                    && m.FirmType == model.FirmType
                    && m.FirmTypeKind == model.FirmTypeKind);

                if (index == -1)
                {
                    m_comparisonFirmTypeOption.Add(model);
                }
                else
                {
                    m_comparisonFirmTypeOption[index] = model;
                }
            }
        }

        public void DeleteComparisonFirmTypeOptions(string code)
        {
            // Removes options of every kind for the code; the overload below narrows this to one
            // kind.
            m_comparisonFirmTypeOption.RemoveAll(m => m.DeviceProductCode == code);
        }

        public void DeleteComparisonFirmTypeOptions(string code, ComparisionFirmTypeKind kind)
        {
            m_comparisonFirmTypeOption.RemoveAll(m => m.DeviceProductCode == code && m.FirmTypeKind == kind);
        }

        public void SetCompatibilityInfos(IEnumerable<CompatibilityInfo> models)
        {
            foreach (var model in models)
            {
                // Matches on BaseSetId together with Id, so the same Id under two base sets is
                // kept as two entries.
                int index = m_compatibilityInfo.FindIndex(m => m.BaseSetId == model.BaseSetId && m.Id == model.Id);

                if (index == -1)
                {
                    m_compatibilityInfo.Add(model);
                }
                else
                {
                    m_compatibilityInfo[index] = model;
                }
            }
        }

        public void DeleteCompatibilityInfos(long id)
        {
            m_compatibilityInfo.RemoveAll(m => m.BaseSetId == id);
        }

        public DeviceProduct GetDeviceProduct(string code)
        {
            // Returns default(DeviceProduct) when no product has the code.
            return m_deviceProducts.Find(m => m.DeviceProductCode == code);
        }

        public void SetDeviceProduct(DeviceProduct model)
        {
            int index = m_deviceProducts.FindIndex(m => m.DeviceProductCode == model.DeviceProductCode);

            if (index == -1)
            {
                m_deviceProducts.Add(model);
            }
            else
            {
                m_deviceProducts[index] = model;
            }
        }

        public void SetDeviceProducts(IEnumerable<DeviceProduct> models)
        {
            // Each model goes through SetDeviceProduct in input order, so when codes are
            // duplicated the last model stays.
            models.ToList().ForEach(model => SetDeviceProduct(model));
        }

        public void DeleteDeviceProducts(IEnumerable<string> codes)
        {
            // Each code removes all products carrying it; an unknown code removes nothing.
            codes.ToList().ForEach(code => m_deviceProducts.RemoveAll(m => m.DeviceProductCode == code));
        }

        public IEnumerable<DeviceProductBaseSet> GetDeviceProductBaseSets(long baseSetId)
        {
            return m_deviceProductBaseSet.FindAll(m => m.BaseSetId == baseSetId);
        }

        public void SetDeviceProductBaseSets(IEnumerable<DeviceProductBaseSet> models)
        {
            foreach (var model in models)
            {
                // Keeps one link per pair of base set and product code.
                int index = m_deviceProductBaseSet.FindIndex(m => m.BaseSetId == model.BaseSetId
                    && m.DeviceProductCode == model.DeviceProductCode);

                if (index == -1)
                {
                    m_deviceProductBaseSet.Add(model);
                }
                else
                {
                    m_deviceProductBaseSet[index] = model;
                }
            }
        }

        public void DeleteDeviceProductBaseSet(long id)
        {
            m_deviceProductBaseSet.RemoveAll(m => m.BaseSetId == id);
        }

        public void AddFirmComponent(FirmComponent model)
        {
            // Appends without looking for an existing entry, so adding the same component twice
            // keeps both copies.
            m_firmComponents.Add(model);
        }

        public void DeleteFirmComponents(IEnumerable<long> ids)
        {
            // Removes components by SetId, so each id clears all components of that set.
            ids.ToList().ForEach(id => m_firmComponents.RemoveAll(m => m.SetId == id));
        }

        public void SetFirmComponentFirmFiles(IEnumerable<FirmComponentFirmFile> models)
        {
            foreach (var model in models)
            {
                // Links are keyed on the pair of component id and file id, but
                // DeleteFirmComponentFirmFiles removes them by SetId.
                int index = m_firmComponentFirmFiles.FindIndex(m => m.FirmComponentId == model.FirmComponentId
                    && m.FirmFileId == model.FirmFileId);

                if (index == -1)
                {
                    m_firmComponentFirmFiles.Add(model);
                }
                else
                {
                    m_firmComponentFirmFiles[index] = model;
                }
            }
        }

        public void DeleteFirmComponentFirmFiles(IEnumerable<long> setIds)
        {
            setIds.ToList().ForEach(setId => m_firmComponentFirmFiles.RemoveAll(m => m.SetId == setId));
        }

        public void SetFirmFamilyKind(FirmFamilyKind model)
        {
            // Keyed only on BaseSetId, so this keeps one family kind per base set and replaces
            // whatever was stored for it.
            int index = m_firmFamilyKind.FindIndex(m => m.BaseSetId == model.BaseSetId);

            if (index == -1)
            {
                m_firmFamilyKind.Add(model);
            }
            else
            {
                m_firmFamilyKind[index] = model;
            }
        }

        public void DeleteFirmFamilyKind(long id)
        {
            m_firmFamilyKind.RemoveAll(m => m.BaseSetId == id);
        }

        public IEnumerable<FirmFile> GetFirmFiles(Guid groupId)
        {
            // Returns a new list of the files in the group, or an empty list when the group has
            // none.
            return m_firmFiles.FindAll(m => m.FirmGroupId == groupId);
        }

        public void SetFirmFile(FirmFile model)
        {
            int index = m_firmFiles.FindIndex(m => m.FirmFileId == model.FirmFileId);

            if (index == -1)
            {
                m_firmFiles.Add(model);
            }
            else
            {
                m_firmFiles[index] = model;
            }
        }

        public void DeleteFirmFiles(Guid groupId)
        {
            // Removes all files of the group; the group entry itself stays until DeleteFirmGroup.
            m_firmFiles.RemoveAll(m => m.FirmGroupId == groupId);
        }

        public void SetFirmGroup(FirmGroup model)
        {
            int index = m_firmGroups.FindIndex(m => m.FirmGroupId == model.FirmGroupId);

            if (index == -1)
            {
                m_firmGroups.Add(model);
            }
            else
            {
                m_firmGroups[index] = model;
            }
        }

        public void DeleteFirmGroup(Guid id)
        {
            m_firmGroups.RemoveAll(m => m.FirmGroupId == id);
        }

        public RuleFile GetRuleFile(long baseSetId)
        {
            // Returns the first rule file for the base set, or default(RuleFile) when there is
            // none.
            return m_ruleFiles.Find(m => m.BaseSetId == baseSetId);
        }

        public void SetRuleFiles(IEnumerable<RuleFile> models)
        {
            foreach (var model in models)
            {
                // Rule files are keyed on BaseSetId, which keeps one per base set.
                int index = m_ruleFiles.FindIndex(m => m.BaseSetId == model.BaseSetId);

                if (index == -1)
                {
                    m_ruleFiles.Add(model);
                }
                else
                {
                    m_ruleFiles[index] = model;
                }
            }
        }

        public void DeleteRuleFiles(IEnumerable<long> ids)
        {
            // Each id removes every rule file of that base set.
            ids.ToList().ForEach(id => m_ruleFiles.RemoveAll(m => m.BaseSetId == id));
        }

        public void SetUpdateRules(IEnumerable<UpdateRule> models)
        {
            foreach (var model in models)
            {
                // Update rules are upserted by RuleId but deleted by BaseSetId in
                // DeleteUpdateRules.
                int index = m_updateRules.FindIndex(m => m.RuleId == model.RuleId);

                if (index == -1)
                {
                    m_updateRules.Add(model);
                }
                else
                {
                    m_updateRules[index] = model;
                }
            }
        }

        public void DeleteUpdateRules(long baseSetId)
        {
            m_updateRules.RemoveAll(m => m.BaseSetId == baseSetId);
        }
    }
}
