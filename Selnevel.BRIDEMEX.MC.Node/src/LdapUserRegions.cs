/*
 * Saves the regions a user may access, dropping empty Guid ids before passing the list to
 * NodeProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public class LdapUserRegions : ILdapUserRegions
    {
        public void SetUserRegions(Guid userId, IEnumerable<Guid> regionIds)
        {
            // ToList runs the filter at once, so the provider receives a finished list. A null
            // regionIds throws here.
            var validRegions = regionIds.Where(r=>r!= Guid.Empty).ToList();
            using (var nodeProvider = new NodeProvider())
            {
                nodeProvider.SetUserRegions(userId, validRegions);
            }

        }
    }
}
