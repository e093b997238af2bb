/*
 * Configures the audit-log report table. Each row comes from NodeProvider's audit query, either
 * unfiltered or narrowed to one category. Six columns map Audit fields for display to AuditEntity
 * fields for querying. Category values go through a lookup of audit categories built once per
 * process from the "app" group. Known categories are localized to the table's language, and
 * unknown values are shown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Audit
{
    public class AuditLogReportTableSettings : TableSettings<Node.Model.Audit, AuditEntity>
    {
        /// <summary>
        /// Filled once during type initialization and shared by all instances, so every table of
        /// this type sees the same map.
        /// </summary>
        private static IDictionary<string, string> s_categories = GetCategories();

        /// <summary>
        /// A category equal to Guid.Empty's string form selects all audits. Any other string is
        /// passed through as the category filter.
        /// </summary>
        public AuditLogReportTableSettings(string Language, string category)
            : base(Language, "base")
        {
            // Setting data source
            DataFrom<NodeProvider>((query, provider) =>
                category == Guid.Empty.ToString() ? provider.GetAudits(query) : provider.GetAudits(category, query));

            // Setting columns
            Table(Column(Audit => Audit.UserName, X("audit.log.table-columns.username"),
                    false, true, null, null, Query((AuditEntity entity) => entity.UserName)),
                Column(Audit => Audit.UserId, X("audit.log.table-columns.userid"),
                    false, true, null, null, Query((AuditEntity entity) => entity.UserId)),
                Column(Audit => Audit.Client, X("audit.log.table-columns.client"), false, true,
                    null, null, Query((AuditEntity entity) => entity.Client)),
                Column(Audit => Audit.Category, X("audit.log.table-columns.category"), false, true,
                    null, "category", Query((AuditEntity entity) => entity.Category),
                    cat => s_categories.ContainsKey(cat) ? L10N.X(s_categories[cat], Language) : cat),
                Column(Audit => Audit.Description, X("audit.log.table-columns.description"), false, true,
                    null, null, Query((AuditEntity entity) => entity.Description)),
                Column(Audit => Audit.At, X("audit.log.table-columns.at"), false, true,
                    null, "at", Query((AuditEntity entity) => entity.At)));
        }

        private static IDictionary<string, string> GetCategories()
        {
            // Without an "app" entry the map is empty, so every category cell shows its raw value.
            if (CommonsController.GetAuditCategories().TryGetValue("app", out var categories))
                return categories.Aggregate(new Dictionary<string, string>(), (dict, cat) =>
                {
                    // Maps each category name to its localization key. A repeated name makes Add
                    // throw during type initialization.
                    dict.Add(cat.Name, cat.L10n);
                    return dict;
                });
            return new Dictionary<string, string>();
        }
    }
}
