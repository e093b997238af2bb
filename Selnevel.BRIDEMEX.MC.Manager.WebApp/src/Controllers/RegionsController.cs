/*
 * Serves the region endpoints under api/v1/region, which read, create, update and delete regions.
 * Each action opens its own NodeProvider and disposes it when the call ends. Create, update and
 * delete each write an audit entry through that same provider after the change. Create and delete
 * always send the device-update notification. Update sends it only when the address list or the
 * FQDN list actually changes, which the two order-insensitive comparison helpers decide. Bad input
 * and missing regions are thrown as McWebApiException carrying 400 or 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security.Principal;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Region;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("api/v1/region")]
    public class RegionsController : ApiController
    {
        /// <summary>
        /// Resolves the region info for the authenticated caller by passing the identity name to
        /// the provider.
        /// </summary>
        [Route("me")]
        [HttpGet]
        [Authorize(Roles = "Admin, Manager, User")]
        public UserRegionDto GetUserRegions()
        {
            using (NodeProvider provider = new NodeProvider())
            {
                return provider.GetUserRegionInfo(User.Identity.Name);
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("")]
        public ICollection<Region> GetRegions()
        {
            using (NodeProvider provider = new NodeProvider())
            {
                // ToList enumerates the regions while the provider is still open, before the using
                // block disposes it.
                return provider.GetRegions().ToList();
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API, CCA")]
        [HttpGet]
        [Route("{regionId}")]
        public Region GetRegion(Guid regionId)
        {
            using (NodeProvider provider = new NodeProvider())
            {
                // When the provider returns null, the throw expression turns the lookup into a 404
                // instead of returning an empty body.
                return provider.GetRegion(regionId)
                    ?? throw new McWebApiException(HttpStatusCode.NotFound, "");
            }
        }


        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("")]
        public Region CreateNewRegion([FromBody] NewRegionDTO region)
        {
            // A missing or unparsable body arrives as null and is rejected with 400 before any
            // provider is created.
            if (region != null)
            {
                Region origRegion = new Region(region.Name, region.IPv4Addresses, region.IPv4AddressRanges, region.FQDNs);
                using (NodeProvider provider = new NodeProvider())
                {
                    // The audit below uses the id of the region returned by AddRegion, not the
                    // input object.
                    Region r = provider.AddRegion(origRegion);
                    // notify
                    Helper.SendOnUpdateDevicesNotifications();

                    // audit
                    Helper.AddAudit(Helper.GetClientAddress(Request), provider, User, "Region", "CreateNewRegion", "base", "audit.region.create", new List<string>() { r.RegionId.ToString() });

                    return r;
                }
            }
            else
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }
        }


        [Authorize(Roles = "Admin, API")]
        [HttpPost]
        [Route("{regionId}")]
        public Region UpdateRegion(Guid regionId, [FromBody] Region region)
        {
            if (region == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            // The route id must match the id in the body, so one region's URL cannot be used to
            // write another.
            if (regionId != region.RegionId)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            using (NodeProvider provider = new NodeProvider())
            {
                Region dbRegion = provider.GetRegion(regionId);
                if (dbRegion == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                // Computed before the fields are copied, because afterwards dbRegion holds the new
                // values and both comparisons would always match. Only IPv4Addresses and FQDNs
                // take part, so changing just Name or IPv4AddressRanges saves the region but sends
                // no notification.
                bool notifyEmail = !IsSameAddrs(dbRegion.IPv4Addresses, region.IPv4Addresses) || !IsSameFQDNs(dbRegion.FQDNs, region.FQDNs);

                // for refreshing information
                dbRegion.Name = region.Name;
                // Only these four fields are copied onto the stored entity; any other values in
                // the request body are not saved.
                dbRegion.IPv4Addresses = region.IPv4Addresses;
                dbRegion.IPv4AddressRanges = region.IPv4AddressRanges;
                dbRegion.FQDNs = region.FQDNs;
                Region result = provider.UpdateRegion(dbRegion);

                if (notifyEmail)
                {
                    // notify
                    Helper.SendOnUpdateDevicesNotifications();
                }

                // audit
                Helper.AddAudit(Helper.GetClientAddress(Request), provider, User, "Region", "UpdateRegion", "base", "audit.region.update", new List<string>() {
                        dbRegion.RegionId.ToString()
                    });

                return result;
            }
        }

        [Authorize(Roles = "Admin, API")]
        [HttpDelete]
        [Route("{regionId}")]
        public HttpResponseMessage DeleteRegion(Guid regionId)
        {
            using (NodeProvider provider = new NodeProvider())
            {
                Region dbRegion = provider.GetRegion(regionId);
                if (dbRegion == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                // Existence is checked first so that a missing id gives 404 rather than whatever
                // DeleteRegion would do.
                provider.DeleteRegion(regionId);

                // notify
                Helper.SendOnUpdateDevicesNotifications();

                // audit
                Helper.AddAudit(Helper.GetClientAddress(Request), provider, User, "Region", "DeleteRegion", "base", "audit.region.delete", new List<string>() {
                        dbRegion.RegionId.ToString()
                    });

                // The loaded region's id is audited, and the response is an empty 200.
                return new HttpResponseMessage(HttpStatusCode.OK);
            }
        }

        #region Private Methods
        private bool IsSameAddrs(ICollection<long> r, ICollection<long> l)
        {
            // A null list counts as empty. Both lists are sorted and compared position by
            // position, so order is ignored but repeat counts are not. For example, {3,1} vs {1,3}
            // gives [1,3] and [1,3], which is true, while {1,1,2} vs {1,2,2} is false.
            var _r = (r ?? Array.Empty<long>()).OrderBy(i => i).ToList();
            var _l = (l ?? Array.Empty<long>()).OrderBy(i => i).ToList();
            return _l.Count == _r.Count && Enumerable.Range(0, _l.Count).All(i => _r[i] == _l[i]);
        }

        private bool IsSameFQDNs(ICollection<string> r, ICollection<string> l)
        {
            var _r = (r ?? Array.Empty<string>()).OrderBy(i => i).ToList();
            var _l = (l ?? Array.Empty<string>()).OrderBy(i => i).ToList();
            // Same sorted comparison as for addresses. Because == on strings is ordinal, "Node1"
            // and "node1" count as different.
            return _l.Count == _r.Count && Enumerable.Range(0, _l.Count).All(i => _r[i] == _l[i]);
        }
        #endregion
    }
}
