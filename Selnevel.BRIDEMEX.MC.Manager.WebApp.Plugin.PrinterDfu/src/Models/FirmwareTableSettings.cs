/*
 * Builds the firmware table for the DFU plugin. The constructor registers a data source that loads
 * additional sets and update rules from CdsServiceProvider once, then turns each base set returned
 * for the query into a Firmware row through Convert and GetUpdateRule. It then declares the
 * table's columns, and some of them tie the row to BaseSetEntity fields through Query expressions.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.DbModel;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models
{
    public class FirmwareTableSettings : TableSettings<Firmware, BaseSetEntity>
    {
        /// <summary>
        /// Maps one base set row to the view model; the base set id becomes a string for the
        /// client.
        /// </summary>
        private Firmware Convert(BaseSetInfo info, IEnumerable<string> updateRule, bool addSetExists)
        {
            Firmware firmware = new Firmware();
            // Public is true only when the status is exactly Public, so Stop and any other status
            // give false.
            firmware.Public = info.Status == BaseStatus.Public;
            // Label and group name are packed into one two-element array that feeds the single
            // firmLabelGroupName column.
            firmware.FirmlabelGroupName = new[] { info.FirmLabel, info.FirmGroupName };
            firmware.FirmGroupVersion = info.FirmGroupVersion;
            firmware.FileExists = info.FileExists;
            // ToArray runs the lazy query from GetUpdateRule here, so each row holds a fixed list.
            firmware.UpdateRule = updateRule.ToArray();
            firmware.AddSetExists = addSetExists;
            firmware.FirmGroupId = info.FirmGroupId;
            firmware.BaseSetId = info.BaseSetId.ToString();
            return firmware;
        }

        /// <summary>
        /// Versions this base set can update from: rules whose version equals the group's own are
        /// skipped, newest first by plain string order, so "10.0" sorts before "9.0".
        /// </summary>
        private IEnumerable<string> GetUpdateRule(IEnumerable<UpdateRule> updateRules, long baseSetId, string firmGroupVersion)
        {
            // Each call scans every rule. For base set 5 with rules "9.0" and "10.0" and group
            // version "9.0", the result is ["10.0"] if CompareGroupVer returns 0 for the matching
            // pair.
            return updateRules
                .Where(r => r.BaseSetId == baseSetId && FirmUtil.CompareGroupVer(r.FirmGroupVersion, firmGroupVersion) != 0)
                .Select(r => r.FirmGroupVersion)
                .OrderByDescending(v => v);
        }

        public FirmwareTableSettings(string Language) : base(Language, "dfu")
        {
            DataFrom<CdsServiceProvider>((Query query, CdsServiceProvider provider) =>
            {
                // Both lookups are loaded once per request so each row is matched in memory, not
                // by one query per row.
                List<long> addSetExistsBaseSetIds = provider.GetAdditionalSets().Select(a => a.BaseSetId).Distinct().ToList();
                // Materialising the rules here stops GetUpdateRule from enumerating the provider
                // again for every row.
                List<UpdateRule> updateRules = provider.GetUpdateRules().ToList();
                // The add-set flag needs both an existing file and a matching id, so a base set
                // with an additional set but no file reports false.
                return provider
                        .GetBaseSetInfos(query)
                        .Select(b => Convert(b,
                                             GetUpdateRule(updateRules, b.BaseSetId, b.FirmGroupVersion),
                                             b.FileExists && addSetExistsBaseSetIds.Contains(b.BaseSetId)));
            });
            // UpdateRule, FileExists and AddSetExists have no Query and are filled only in memory.
            // The last two columns have empty labels and carry the ids the client needs.
            Table(
                Column(Firmware => Firmware.Public, X("firmware.public"), true, true, null, "publicToggle",
                       Query<byte>(BaseSetEntity => BaseSetEntity.Status, true, Filter(FilterSettings.FilterType.Selection, Param(X("baseSet.status.public"), BaseStatus.Public), Param(X("baseSet.status.stop"), BaseStatus.Stop))), null),
                Column(Firmware => Firmware.FirmlabelGroupName, X("firmware.firmLabelGroupName"), true, true, null, "firmLabelGroupName",
                       Query<string>(BaseSetEntity => BaseSetEntity.FirmLabel, true)),
                Column(Firmware => Firmware.FirmGroupVersion, X("firmware.firmGroupVersion"), false, true, null, "firmGroupVersion",
                       Query<string>(BaseSetEntity => BaseSetEntity.FirmGroup.FirmGroupVersion, true)),
                Column(Firmware => Firmware.UpdateRule, X("firmware.updateRule"), false, true, null, "updateRule"),
                Column(Firmware => Firmware.FileExists, X("firmware.fileExists"), false, true, null, "fileExists"),
                Column(Firmware => Firmware.AddSetExists, X("firmware.addSetExists"), false, true, null, "addSetExists"),
                Column(Firmware => Firmware.FirmGroupId, "", false, false, null, "firmGroupId"),
                Column(Firmware => Firmware.BaseSetId, "", false, false, null, "baseSetId")
                );
        }
    }
}
