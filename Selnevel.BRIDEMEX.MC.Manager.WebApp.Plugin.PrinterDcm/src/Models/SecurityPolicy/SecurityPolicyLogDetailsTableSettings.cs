/*
 * Declares the columns of a security policy log details table over SecurityPolicyLogDetails rows.
 * Each column is bound by a key expression and a title from X, and every column has search off and
 * sort on.
 */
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
            // Only the second column sets an Id, status, and the others pass none; Actual is bound
            // twice, once under the status title and once under the actual title.
            Table(
                Column(Key: SecurityPolicyLogDetails => SecurityPolicyLogDetails.ItemTitle, Title: X("dcm-sp.component.details.itemTitle"), searchable: false, sortable: true),
                Column(Key: SecurityPolicyLogDetails => SecurityPolicyLogDetails.Actual, Title: X("dcm-sp.component.details.status"), searchable: false, sortable: true, Id: "status"),
                Column(Key: SecurityPolicyLogDetails => SecurityPolicyLogDetails.Desired, Title: X("dcm-sp.component.details.desired"), searchable: false, sortable: true),
                Column(Key: SecurityPolicyLogDetails => SecurityPolicyLogDetails.Actual, Title: X("dcm-sp.component.details.actual"), searchable: false, sortable: true)
            );
        }
    }
}
