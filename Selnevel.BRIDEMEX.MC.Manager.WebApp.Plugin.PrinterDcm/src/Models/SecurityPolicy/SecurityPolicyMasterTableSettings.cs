/*
 * Declares the columns of the security policy master table. Rows come from the provider's
 * GetSecurityPolicyMasters with the request query, and the name and last modified columns map to
 * fields of SecurityPolicyMasterEntity for sorting.
 */
using System;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.SecurityPolicy
{
    /// <summary>
    /// Table of security policy templates, read from the provider without any filter.
    /// </summary>
    public class SecurityPolicyMasterTableSettings : TableSettings<SecurityPolicyMaster, SecurityPolicyMasterEntity>
    {
        public SecurityPolicyMasterTableSettings(string Language)
            : base(Language, "dcm")
        {
            DataFrom<PrinterDcmProvider>((query, provider) => provider.GetSecurityPolicyMasters(query));
            // The three columns with empty titles carry MasterId twice and Version. Of these, only
            // the one with Id duplicate is searchable and sortable, and unlike displayName and
            // lastModified it has no Query mapping. For the lastModified title, X gets base as a
            // second argument.
            Table(
                Column(SecurityPolicyMaster => SecurityPolicyMaster.Name, X("spm.masters.component.table.column.name"), searchable: true, sortable: true, Id: "displayName",
                    Query: Query<string>(SecurityPolicyMasterEntity => SecurityPolicyMasterEntity.Name, Sortable: true)),
                Column(SecurityPolicyMaster => SecurityPolicyMaster.MasterId, "", searchable: true, sortable: true, Id: "duplicate"),
                Column(SecurityPolicyMaster => SecurityPolicyMaster.MasterId, "", searchable: false, sortable: false),
                Column(SecurityPolicyMaster => SecurityPolicyMaster.Version, "", searchable: false, sortable: false),
                Column(SecurityPolicyMaster => SecurityPolicyMaster.LastModified, X("common.label.lastModified", "base"), searchable: false, sortable: true, Id: "lastModified",
                    Query: Query<DateTime>(SecurityPolicyMasterEntity => SecurityPolicyMasterEntity.LastModified, Sortable: true))
            );
        }
    }
}
