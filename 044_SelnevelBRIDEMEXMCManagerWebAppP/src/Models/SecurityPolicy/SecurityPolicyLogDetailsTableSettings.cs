using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.SecurityPolicy
{
    public class SecurityPolicyLogDetailsTableSettings : TableSettings<SecurityPolicyLogDetails>
    {
        /// <summary>
        /// The logId argument is accepted but never used here, and no data source is set.
        /// </summary>
        public SecurityPolicyLogDetailsTableSettings(string Language, Guid logId)
            : base(Language, "dcm")
        {
            Table(
                Column(path: SecurityPolicyLogDetails => SecurityPolicyLogDetails.ItemTitle, title: X("dcm-sp.component.details.itemTitle"), searchable: false, sortable: true),
                Column(path: SecurityPolicyLogDetails => SecurityPolicyLogDetails.Actual, title: X("dcm-sp.component.details.status"), searchable: false, sortable: true, fieldName: "status"),
                Column(path: SecurityPolicyLogDetails => SecurityPolicyLogDetails.Desired, title: X("dcm-sp.component.details.desired"), searchable: false, sortable: true),
                Column(path: SecurityPolicyLogDetails => SecurityPolicyLogDetails.Actual, title: X("dcm-sp.component.details.actual"), searchable: false, sortable: true)
            );
        }
    }
}
