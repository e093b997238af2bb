/*
 * Handles the printer plugin's web API. It starts device discovery through an agent, reads and
 * writes scanned device resources, and reports current supply levels and a 90-day daily supply
 * history. It also manages printer notification rules. Endpoints that list devices or supplies
 * first build a region filter from the caller's region info. Notification rule endpoints limit
 * what a region-restricted user sees or changes to rules whose existing device groups all belong
 * to that user. Every provider is created and disposed within a single call, and the class keeps
 * only constants and a logger between requests.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Dashboard.Model.ChartData;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.Notice;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;
using Selnevel.BRIDEMEX.MC.Scheduler;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using NLog;
using Newtonsoft.Json;



namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Controllers
{
    [RoutePrefix("api/v1/plugin/printers")]
    public class PrintersController : ApiController
    {
        /// <summary>
        /// Look-back window in days for the three daily-supply endpoints; each passes
        /// DateTime.UtcNow minus this value as the start of the range.
        /// </summary>
        private const int DaysGetDeviceDailyYeilds = 90;

        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        private const string FlagGdpr = "gdpr";

        /// <summary>
        /// Queues a printer discovery job on the agent responsible for the address and returns the
        /// subtask's InstanceId so the caller can follow it. Each failure is raised as BadRequest
        /// with a short code: invalid-address, out-of-region, no-agent or agent-error.
        /// </summary>
        [AcceptVerbs("POST")]
        [Authorize(Roles = "Admin, Manager, API")]
        [Route("discover")]
        public Guid Discover([FromBody] string address)
        {
            // GetHostAddress yields null when the text cannot be turned into an address, which is
            // reported as invalid-address.
            var realAddress = NetUtils.GetHostAddress(address.Trim());
            if (realAddress == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "invalid-address");
            }
            // The region check compares only IPv4 numbers and ranges; see
            // CanUserAccessDeviceWithIPAddress.
            if (!CanUserAccessDeviceWithIPAddress(User.Identity.Name, realAddress))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "out-of-region");
            }
            Agent agent;
            using (var provider = new NodeProvider())
            {
                // The agent lookup gets the resolved address text only when it is IPv4, otherwise
                // null, plus the address string as sent in the body. Guid.Empty means no agent was
                // found for it.
                var agentId = provider.GetAgentIdForDevice(realAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? realAddress.ToString() : null, address);
                if (agentId == Guid.Empty)
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, "no-agent");
                }
                agent = provider.GetAgent(agentId);
            }
            // A missing agent and a non-ACTIVE agent both give the same no-agent code.
            if (agent == null || agent.State != Selnevel.BRIDEMEX.MC.DTO.MA.AgentDTO.AgentState.ACTIVE)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "no-agent");
            }
            DirectSubtaskInstance subtask;
            using (var provider = new TaskControlProvider())
            {
                // The subtask is stored before the agent is notified, so it already exists when
                // the notification naming its InstanceId goes out. DeviceId is empty because no
                // device record is tied to a discovery yet, and Contents carries the resolved
                // address text.
                subtask = provider.AddDirectSubtaskInstance(
                     new DirectSubtaskInstance()
                     {
                         AgentId = agent.AgentId,
                         DeviceId = Guid.Empty,
                         InstanceId = Guid.NewGuid(),
                         OwnerClass = "PrinterDiscovery",
                         Status = DTO.MA.SubtaskInstanceDTO.TaskStatus.NEW,
                         Contents = realAddress.ToString(),
                     });
            }
            // Each argument is JSON-serialized on its own, so the agent receives the owner class
            // and the instance id as quoted JSON strings, in that order.
            var notify = new AgentNotification
            {
                AgentId = agent.AgentId,
                ObserverClass = "Task",
                Operation = "StartDirect",
                Arguments = new[]
                 {
                    JsonConvert.SerializeObject("PrinterDiscovery"),
                    JsonConvert.SerializeObject(subtask.InstanceId.ToString())
                 }
            };
            // When SendAgentNotification returns false the request fails with agent-error, after
            // the subtask has already been stored.
            if (!Scheduler.Scheduler.SendAgentNotification(agent, notify))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "agent-error");
            }
            return subtask.InstanceId;
        }

        /// <summary>
        /// Returns one device's scanned resources of the kind named by type, each mapped to its DTO
        /// and sorted by a display field. An unknown type gives 404 "Unknown.".
        /// </summary>
        [AcceptVerbs("GET")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("resources/{type}/{id}")]
        public IEnumerable<object> GetResources(string type, Guid id)
        {
            IEnumerable<object> results;
            using (var provider = new NodeProvider())
            {
                switch (type)
                {
                    case "InstalledApplication":
                        // ToList runs inside the using block, so the query is fully read before
                        // the provider is disposed; the same holds for each case below.
                        results = provider.GetResources<Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application>(id)
                             .Select(a => a.ToDto()).OrderBy(a => a.Application.Name).ToList();
                        break;
                    case "FirmwareDTO":
                        results = provider.GetResources<Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Firmware>(id)
                             .Select(f => f.ToDto()).OrderBy(f => f.Type).ToList();
                        break;
                    case "OptionUnitDTO":
                        results = provider.GetResources<Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.OptionUnit>(id)
                             .Select(o => o.ToDto()).OrderBy(o => o.OptionUnitDescription).ToList();
                        break;
                    case "InterpreterDTO":
                        results = provider.GetResources<Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Interpreter>(id)
                             .Select(o => o.ToDto()).OrderBy(o => o.Description).ToList();
                        break;
                    case "HrStorageDTO":
                        results = provider.GetResources<Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.HrStorage>(id)
                             .Select(o => o.ToDto()).OrderBy(o => o.Description).ToList();
                        break;
                    default:
                        throw new McWebApiException(System.Net.HttpStatusCode.NotFound, "Unknown.");
                }
            }
            return results;
        }

        /// <summary>
        /// Lists the supply types visible to the caller. When the region filter is judged empty, an
        /// empty list is returned without querying.
        /// </summary>
        [AcceptVerbs("GET")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("supplytypes")]
        public IEnumerable<string> GetSupplyTypes()
        {
            IEnumerable<string> result;
            using (var provider = new NodeProvider())
            {
                var regionFilter = RegionUtils.GetRegionFilter(provider.GetUserRegionInfo(User.Identity.Name));
                if (RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return new string[] { };
                }
                // A null region filter becomes a null filter list rather than a one-item list
                // holding null.
                var filters = regionFilter != null ? new List<Filter> { regionFilter } : null;
                result = provider.GetSupplyTypes(filters).ToList();
            }
            return result;
        }

        /// <summary>
        /// Builds supply DTOs for one device from its stored yields, adding an estimated count and
        /// days remaining. The newest status that has alerts gives the marker life count.
        /// PrinterStatusMixer supplies the count average used for the days-remaining figure.
        /// </summary>
        [AcceptVerbs("GET")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("suppliesinfo/{id}")]
        public IEnumerable<SupplyDto> GetSupplyInfos(Guid id)
        {
            IEnumerable<DeviceYield> supplies;
            long lifecount;
            double average;
            using (var provider = new NodeProvider())
            {
                var status = provider.GetDeviceStatuses(id)
                    .Where(s => s.AlertsClass != null)
                    .OrderByDescending(s => s.ReceivedDate)
                    .FirstOrDefault();
                // With no status that has alerts, the life count falls back to 0 before the
                // estimate is computed.
                lifecount = status == null? 0L : (long)status.GetAlerts<PrinterStatus>().PrtMarkerLifeCount;
                average = PrinterStatusMixer.CalculateCountAverage(id, provider);
                supplies = provider.GetDeviceYields(id).ToList();
            }
            if (supplies == null)
            {
                return null;
            }
            return supplies.Select(@yield =>
            {
                // The estimate is computed once per yield and used both as Estimation and as the
                // input to GetDaysRemain.
                var estimation = PrinterStatusMixer.CalculateEstimationCount(@yield, lifecount);
                return new SupplyDto
                {
                    Index = @yield.Index,
                    Name = @yield.Name,
                    Type = @yield.Type,
                    PerMille = @yield.PerMille,
                    Level = @yield.Level,
                    IsConsumed = @yield.IsConsumed,
                    Max = @yield.Max,
                    Estimation = estimation,
                    At = @yield.At,
                    LastModified = @yield.LastModified,
                    DaysRemain = PrinterStatusMixer.GetDaysRemain(average, estimation),
                };
            }).ToList();
        }

        /// <summary>
        /// Returns the supply types that have daily yield data within the last 90 days.
        /// </summary>
        [AcceptVerbs("GET")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("dailysupplies/types/{id}")]
        public string[] GetDailySupplyTypes(Guid id)
        {
            using (var provider = new NodeProvider())
            {
                return provider.GetDeviceDailyYieldTypes(id, DateTime.UtcNow.AddDays(-DaysGetDeviceDailyYeilds));
            }
        }

        /// <summary>
        /// Returns the device's supply types sorted from least to most remaining, keeping only
        /// types that also have daily data in the 90-day window.
        /// </summary>
        [AcceptVerbs("GET")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("dailysupplies/orderedtypes/{id}")]
        public string[] GetDailySupplyTypesOrderByRemains(Guid id)
        {
            using (var provider = new NodeProvider())
            {
                var types = provider.GetDeviceDailyYieldTypes(id, DateTime.UtcNow.AddDays(-DaysGetDeviceDailyYeilds));
                // Negative PerMille values are dropped. For a consumed supply PerMille is taken as
                // the amount left; otherwise it counts as used, so 300 gives 300 left when
                // consumed and 1000 - 300 = 700 left when not. Each type is ranked by its lowest
                // remaining value among its yields, and types with no current yield of 0 or more
                // drop out even if they have daily data.
                return provider.GetDeviceYields(id)
                    .Where(y => y.PerMille >= 0)
                    .Select(y => new { Type = y.Type, Remain = y.IsConsumed ? y.PerMille : 1000 - y.PerMille })
                    .GroupBy(y => y.Type)
                    .Select(g => new { Type = g.Key, Remain = g.Min(y => y.Remain) })
                    .OrderBy(y => y.Remain)
                    .Select(y => y.Type)
                    .Where(y => types.Contains(y))
                    .ToArray();
            }
        }

        /// <summary>
        /// Returns one chart series per supply of the given type over the last 90 days, with one
        /// point per day. Values are percentages, PerMille / 10.0, so 735 becomes 73.5.
        /// </summary>
        [AcceptVerbs("GET")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("dailysupplies/{id}/{type}")]
        public IEnumerable<SeriesData<double>> GetDailySupplies(Guid id, string type)
        {
            using (var provider = new NodeProvider())
            {
                // Grouping on "Index@Name" keeps two supplies with the same name at different
                // indices apart. The series are sorted on that key as strings, so the index orders
                // them.
                var result = provider.GetDeviceDailyYields(id, type, DateTime.UtcNow.AddDays(-DaysGetDeviceDailyYeilds))
                    .GroupBy(y => $"{y.Index}@{y.Name}")
                    .Select(g => new SeriesData<double>
                    {
                        Name = g.Key,
                        Series = g.Select(s => new NameValue<double>
                        {
                            Name = s.At.ToString("yyyy-MM-dd"),
                            Value = s.PerMille / 10.0,
                        }),
                    }).OrderBy(s => s.Name).ToList();
                var names = new HashSet<string>();
                for (int i = 0, n = result.Count(); i < n; i++)
                {
                    // Only the text after the first '@' is kept as the series name; the limit of 2
                    // keeps any later '@' inside the name.
                    var name = result[i].Name.Split(new[] { '@' }, 2)[1];
                    // Names must be unique in the chart, so each duplicate gets a space appended
                    // until the set accepts it: a second "Black" becomes "Black " and a third
                    // becomes "Black  ".
                    while (!names.Add(name))
                    {
                        name += " ";
                    }
                    result[i].Name = name;
                }
                return result;
            }
        }

        /// <summary>
        /// Replaces one device's stored resources of the given kind with the posted list. Only
        /// three kinds are writable, and any other type, including those GetResources can read,
        /// gives BadRequest.
        /// </summary>
        [AcceptVerbs("POST")]
        [Authorize(Roles = "Admin, Manager, API")]
        [Route("resources/{type}/{id}")]
        public void SetResources(string type, Guid id, [FromBody] object body)
        {
            using (var provider = new NodeProvider())
            {
                switch (type)
                {
                    case "InstalledApplication":
                        // The untyped body is serialized back to JSON and read again as the DTO
                        // list; this round trip is how the loose object becomes typed DTOs. Each
                        // DTO is then wrapped in its scanner model together with the device id.
                        // The same pattern repeats in the cases below.
                        var appDtos = JsonConvert.DeserializeObject<IEnumerable<InstalledApplication>>(JsonConvert.SerializeObject(body));
                        var applications = appDtos.Select(r => new Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application(id, r));
                        provider.SetResources(applications);
                        break;
                    case "FirmwareDTO":
                        var fwDtos = JsonConvert.DeserializeObject<IEnumerable<FirmwareDto>>(JsonConvert.SerializeObject(body));
                        var firmwares = fwDtos.Select(r => new Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Firmware(id, r));
                        provider.SetResources(firmwares);
                        break;
                    case "OptionUnitDTO":
                        var optDtos = JsonConvert.DeserializeObject<IEnumerable<OptionUnitDto>>(JsonConvert.SerializeObject(body));
                        var optionUnits = optDtos.Select(r => new Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.OptionUnit(id, r));
                        provider.SetResources(optionUnits);
                        break;
                    default:
                        throw new McWebApiException(HttpStatusCode.BadRequest, "Unknown.");
                }
            }
        }

        /// <summary>
        /// Pages through the devices that have the given application id and version installed,
        /// limited by the caller's region filter. When the filter is judged empty, it returns zero
        /// devices without querying.
        /// </summary>
        [AcceptVerbs("POST")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("resources/application/{id}/{version}")]
        public TableQueryResult<DeviceDTO> GetDevicesAppIsInstalled(string id, string version,[FromBody] Query query)
        {
            ICollection<Filter> filters = null;
            using (var provider = new NodeProvider())
            {
                var regionFilter = RegionUtils.GetRegionFilter(provider.GetUserRegionInfo(User.Identity.Name));
                if (RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return new TableQueryResult<DeviceDTO> { Count = 0, Data = new DeviceDTO[] { } };
                }

                // The filter list is built with NodeProvider, which is disposed before
                // PrinterProvider runs the device query.
                filters = regionFilter != null ? new List<Filter> { regionFilter } : null;
            }
            using (var provider = new PrinterProvider())
            {
                var result = provider.GetDevicesAppIsInstalled(id, version, query, filters);
                // Object initializers run in order, so Data is read into a list before Count is
                // taken from the query's filtered count.
                return new TableQueryResult<DeviceDTO>() { Data = result.ToList(), Count = query.Count(Query.Of.Filtered) };
            }
            
        }

        /// <summary>
        /// Lists notification rules of one category. The set of existing device group ids is loaded
        /// first so rules can be checked against groups that still exist.
        /// </summary>
        [HttpGet]
        [Route("notificationrules/{category}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public ICollection<PrinterUiNotificationRule> GetNotificationRules(string category)
        {
            HashSet<Guid> groups = null;
            using (var provider = new NodeProvider())
            {
                groups = new HashSet<Guid>(provider.GetDeviceGroups().Select(g => g.GroupId).ToList());
            }
            using (var manager = new NotificationRuleProvider())
            {
                IEnumerable<Guid> regions;
                // When GetUserRegions returns true, only rules that have group ids are kept. Their
                // ids are cut down to groups that still exist, and a rule stays if none remain or
                // if the user's device groups contain every remaining id.
                if (RegionUtils.GetUserRegions(User.Identity.Name, out regions))
                {
                    var groupIds = RegionUtils.GetUserDeviceGroups(User.Identity.Name).Select(g => g.GroupId);
                    return manager.GetNotifications(category).Select(x => PrinterUiNotificationRule.CreateFrom(x))
                        .Where(r => r != null && r.GroupIds != null && r.GroupIds.Any())
                        .Select(r =>
                        {
                            // This replaces GroupIds on the returned rule objects, so the caller
                            // never sees ids of deleted groups.
                            r.GroupIds = r.GroupIds.Intersect(groups).ToArray();
                            return r;
                        })
                        .Where(r => !r.GroupIds.Any() || RegionUtils.IsContainsAll(groupIds, r.GroupIds))
                        .ToList();
                }
                // In the other case every rule that converts to a non-null UI rule is returned.
                return manager.GetNotifications(category).Select(x => PrinterUiNotificationRule.CreateFrom(x))
                    .Where(x => x != null).ToList();
            }
        }

        /// <summary>
        /// Returns one access-checked rule for the web UI, with ids of deleted device groups
        /// removed. If the rule had groups and all of them were deleted, GroupIds becomes a single
        /// Guid.Empty rather than an empty array.
        /// </summary>
        [HttpGet]
        [Route("notificationrules/rule/{id}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public PrinterUiNotificationRule GetNotificationRuleForWebUi(Guid id)
        {
            var rule = GetNotificationRule(id);
            if (rule.GroupIds.Any())
            {
                using (var provider = new NodeProvider())
                {

                    var groups = provider.GetDeviceGroups().Select(g => g.GroupId).ToList();
                    rule.GroupIds = rule.GroupIds.Where(g => groups.Contains(g)).ToArray();
                    if (!rule.GroupIds.Any())
                    {
                        rule.GroupIds = new Guid[] { Guid.Empty };
                    }
                }
            }
            return rule;
        }

        /// <summary>
        /// Loads a rule and applies the access check; DuplicateNotificationRule and
        /// DeleteNotificationRule call it only as a guard. A missing rule and a denied rule give
        /// the same 404 message, so a caller cannot tell them apart.
        /// </summary>
        private PrinterUiNotificationRule GetNotificationRule(Guid id)
        {
            PrinterUiNotificationRule rule;
            using (var manager = new NotificationRuleProvider())
            {
                rule = PrinterUiNotificationRule.CreateFrom(manager.GetNotification(id));
            }
            if (rule == null)
            {
                throw new McWebApiException(System.Net.HttpStatusCode.NotFound, "Failed to get notification rule.");
            }
            if (!CanUserAccessNotificationRule(User.Identity.Name, rule))
            {
                throw new McWebApiException(System.Net.HttpStatusCode.NotFound, "Failed to get notification rule.");
            }

            return rule;
        }

        /// <summary>
        /// Decides whether the current user may see or change a rule. When GetUserRegions returns
        /// false, access is granted. Otherwise a rule with no group ids is denied, and a rule whose
        /// group ids all point to deleted groups is allowed. Any other rule needs the user's device
        /// groups to contain every one of its existing group ids.
        /// </summary>
        private bool CanUserAccessNotificationRule(string username, PrinterUiNotificationRule rule)
        {
            IEnumerable<Guid> regions;
            if (RegionUtils.GetUserRegions(username, out regions))
            {
                if (rule.GroupIds == null || !rule.GroupIds.Any())
                {
                    return false;
                }
                HashSet<Guid> groupIds;
                using (var provider = new NodeProvider())
                {
                    groupIds = new HashSet<Guid>(provider.GetDeviceGroups().Select(g => g.GroupId).ToList());
                }
                var ruleGroupIds = rule.GroupIds.Where(g => groupIds.Contains(g));
                if (!ruleGroupIds.Any())
                {
                    return true;
                }
                return RegionUtils.IsContainsAll(RegionUtils.GetUserDeviceGroups(User.Identity.Name).Select(g => g.GroupId), ruleGroupIds);
            }
            return true;
        }

        /// <summary>
        /// Saves a rule and returns the stored result. Both the posted rule and any stored rule
        /// with the same NotificationId must pass the access check, so a user can neither assign
        /// groups outside their own nor overwrite a rule they cannot access. A rule with no stored
        /// match is checked only in its posted form.
        /// </summary>
        [AcceptVerbs("POST")]
        [Authorize(Roles = "Admin, Manager, API")]
        [Route("notificationrules")]
        public PrinterUiNotificationRule SetNotificationRule([FromBody] PrinterUiNotificationRule rule)
        {
            if (!CanUserAccessNotificationRule(User.Identity.Name, rule))
            {
                throw new McWebApiException(System.Net.HttpStatusCode.NotFound, "Failed to get notification rule.");
            }
            using (var manager = new NotificationRuleProvider())
            {
                var stored = PrinterUiNotificationRule.CreateFrom(manager.GetNotification(rule.NotificationId));
                if (stored != null && !CanUserAccessNotificationRule(User.Identity.Name, stored))
                {
                    throw new McWebApiException(System.Net.HttpStatusCode.NotFound, "Failed to get notification rule.");
                }
                return PrinterUiNotificationRule.CreateFrom(manager.SetNotification(rule.ToNotificationRule()));
            }
        }

        [AcceptVerbs("POST")]
        [Authorize(Roles = "Admin, Manager, API")]
        [Route("notificationrules/{id}/duplicate")]
        public PrinterUiNotificationRule DuplicateNotificationRule(Guid id)
        {
            // The return value is discarded; the call exists only for its not-found and access
            // checks.
            GetNotificationRule(id);
            // The language is the first Accept-Language value, or null when the header is absent.
            // It picks the localized suffixes, each prefixed with a space, that are passed to
            // DuplicateNotification.
            var lang = Request.Headers.AcceptLanguage.FirstOrDefault()?.Value;
            using (var manager = new NotificationRuleProvider())
            {
                return PrinterUiNotificationRule.CreateFrom(manager.DuplicateNotification(id
                    , " " + L10N.X("base", "common.copy.postfix", lang)
                    , " " + L10N.X("base", "common.copy.postfix.number", lang)));
            }
        }

        [HttpDelete]
        [Route("notificationrules/{id}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public void DeleteNotificationRule(Guid id)
        {
            // The access check runs before the delete, so a rule the user cannot access gives 404
            // and is left as it is.
            GetNotificationRule(id);
            using (var manager = new NotificationRuleProvider())
            {
                manager.DeleteNotification(id);
            }
        }


        /// <summary>
        /// Only the PrinterStatusMonitor category has condition settings; labels are looked up by
        /// key in the "printer" resource for the request language. Any other category gives 404.
        /// </summary>
        [HttpGet]
        [Route("notificationrules/filtersettings/{category}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public ICollection<ConditionSettings> GetSettings(string category)
        {
            if (category == "PrinterStatusMonitor")
            {
                var lang = Request.Headers.AcceptLanguage.FirstOrDefault()?.Value;
                return PrinterNotifyRulesConditionSettings.Get(key => L10N.X("printer", key, lang), lang);
            }
            throw new McWebApiException(HttpStatusCode.NotFound, "Failed to get condition settings.");
        }

        [Route("notificationrules/defaultsubject")]
        [Authorize(Roles = "Admin, Manager, API")]
        public string GetDefualtSubject()
        {
            return NotifyContentsCreator.GetDefualtSubject();
        }

        [HttpGet]
        [Route("materreadercounters")]
        [Authorize(Roles = "Admin, Manager, API")]
        public int[] GetMeterReaderCounters()
        {
            // Returns the default counter ids of the meter capture table as an array.
            return MeterCaptureTableSettings.GetDefaultCounters().ToArray();
        }

        /// <summary>
        /// Decides by IPv4 address whether a user's region allows a device. Access is granted when
        /// regions are disabled for the user or the user has the any-region setting. A restricted
        /// user with no regions is denied. Otherwise the single addresses and ranges of all the
        /// user's regions are pooled and the device address is looked up in them.
        /// </summary>
        public bool CanUserAccessDeviceWithIPAddress(string username, IPAddress printerAddr)
        {
            // check region
            using (var provider = new NodeProvider())
            {
                UserRegionDto UserWithRegion = provider.GetUserRegionInfo(username);
                if (!UserWithRegion.IsRegionEnable || UserWithRegion.RegionInfo.IsAnyRegion)
                {
                    // not Limit Mode or All(*) region
                    return true;
                }
                if (UserWithRegion.RegionInfo.Regions == null || !UserWithRegion.RegionInfo.Regions.Any())
                {
                    return false;
                }
                // check IPv4 only
                var ipAddressLong = new List<Int64>();
                var ipAddressRange = new List<AddressRange>();
                foreach (var gp in UserWithRegion.RegionInfo.Regions)
                {
                    if (gp.IPv4Addresses != null)
                    {
                        ipAddressLong.AddRange(gp.IPv4Addresses);
                    }
                    if (gp.IPv4AddressRanges != null)
                    {
                        ipAddressRange.AddRange(gp.IPv4AddressRanges);
                    }
                }
                var ipAddress = NetUtils.IPv4AddressToLong(printerAddr);
                // true if find printerAddr
                return (ipAddressLong.Contains(ipAddress) || ipAddressRange.Any(addressRange => { return (addressRange.FromAddr <= ipAddress) && (addressRange.ToAddr >= ipAddress); }));
            }
        }
    }
}
