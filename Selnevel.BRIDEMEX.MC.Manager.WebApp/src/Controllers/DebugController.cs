/*
 * Exposes admin debugging endpoints that act either on the Manager itself, when the id is the
 * empty GUID, or on a chosen agent. For the Manager the controller works locally: it reads and
 * rewrites one logger rule in NLog.config, lists and serves files under the Log folder, starts the
 * updater, and probes its own HTTP endpoints. For an agent, most calls go through GetAgent, which
 * checks that the agent exists and can take the request, and then SendDebugRequestToAgent, which
 * forwards the call to the agent's own debug API and deserializes the JSON reply. Restart and stop
 * requests for an agent go out as scheduler notifications instead of HTTP calls.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Xml.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Selnevel.BRIDEMEX.MC.Commons;
    using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
    using Selnevel.BRIDEMEX.MC.DTO.MA;
    using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
    using Selnevel.BRIDEMEX.MC.Node;
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using Selnevel.BRIDEMEX.MC.TaskControl.Model;

    /// <summary>
    /// The debug controller.
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/debug")]
    public class DebugController : ApiController
    {
        #region Fields | Properties

        /// <summary>
        /// Diagnose reads indexes 0, 2 and 3, so the array must be assigned with at least four
        /// entries before a Manager diagnosis runs.
        /// </summary>
        public static int[] s_ports; // Manager's ports

        /// <summary>
        /// The debug path of agent HTTP API.
        /// </summary>
        private const string AgentDebugPath = "api/v1/debug/";

        /// <summary>
        /// Name checked against Helper.DisabledFunctions(); while it is listed, the firmware-update
        /// (LCDS) probes are skipped.
        /// </summary>
        private const string FunctionDFU = "function.firmware";

        /// <summary>
        /// Root for listing and reading Manager log files; IsInDir compares parent directories
        /// against this exact string.
        /// </summary>
        private static readonly string LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        /// <summary>
        /// Read and rewritten by the private GetLogLevel/SetLogLevel pair.
        /// </summary>
        private static readonly string NlogConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.config");

        /// <summary>
        /// Valid log level.
        /// </summary>
        private static string[] ValidLogLevels = new[] { "Error", "Warn", "Info", "Debug", "Trace" };

        /// <summary>
        /// Keys are the values clients may send, matched case-sensitively. Each value is the
        /// operation name put into the agent notification, while the key itself becomes the
        /// updater's command-line switch.
        /// </summary>
        private static IDictionary<string, string> ValidControlActions = new Dictionary<string, string>
        {
            { "restart", "Restart" },
            { "stop", "Stop" }
        };

        /// <summary>
        /// Each diagnostic probe gets its own HttpClient with this timeout, so with three probes a
        /// Manager diagnosis can block for about 12 seconds.
        /// </summary>
        private static readonly TimeSpan DiagTimeout = TimeSpan.FromSeconds(4.0);

        #endregion

        #region Public Methods

        /// <summary>
        /// List the targets of debug, which include manager and all of online agents.
        /// </summary>
        [Authorize(Roles = "Admin, API")]
        [Route("targets")]
        [HttpGet]
        public IEnumerable<Target> ListTargets()
        {
            // The Manager is always listed first, with the empty GUID that the other endpoints
            // treat as "Manager" and no URL.
            var targets = new List<Target> { new Target { Name = "Manager", Id = Guid.Empty, Url = null } };

            // Keeps agents whose State is 1 and whose Status is not Disabled, the same condition
            // GetAgent enforces before forwarding a request.
            var filters = new[]
            {
                    new Filter { Name = "State", Operation = Filter.Op.Equal,	Values = new[] { "1" } },
                    new Filter { Name = "Status", Operation = Filter.Op.NotEqual,	Values = new[] { $"{(int)AgentDTO.AgentStatus.Disabled}" } }
                };
            var query = new Query(filters, null);

            IEnumerable<Agent> agents;
            using (var provider = new NodeProvider())
            {
                // ToList runs the query while the provider is still open, so the deferred OrderBy
                // later sorts an in-memory list after disposal.
                agents = provider.GetAgents(query).ToList().OrderBy(a => a.Name);
            }

            foreach (var a in agents)
            {
                var host = a.IsLocal ? SiteHelper.GetSiteAddress() : a.IPAddress.ToString();
                targets.Add(new Target
                {
                    Name = a.Name,
                    Id = a.AgentId,
                    Url = string.Format("https://{0}:{1}/web/", host, a.HttpsPort)
                });
            }

            return targets;
        }

        /// <summary>
        /// Gets the log level.
        /// </summary>
        [Authorize(Roles = "Admin, API")]
        [Route("loglevel/{id}")]
        [HttpGet]
        public string GetLogLevel(Guid id)
        {
            // The empty GUID selects the Manager's own NLog.config; any other id must be an
            // active, non-disabled agent.
            if (id == Guid.Empty)
                return GetLogLevel();

            // Send debug request to agent.
            var agent = GetAgent(id);
            return SendDebugRequestToAgent<string>(agent, HttpMethod.Get, "loglevel");
        }

        /// <summary>
        /// Gets the log level for the Manager agent.
        /// </summary>
        /// <returns></returns>
        private static string GetLogLevel()
        {
            // The file is parsed on each call, so edits made by SetLogLevel or by hand show up
            // straight away.
            var document = XElement.Load(NlogConfig);
            var ns = document.Name.Namespace;

            // Both the Get and Set methods locate the same rule: the logger whose name is
            // "Selnevel.BRIDEMEX.MC.*" and whose writeTo is "file". Only that rule's minlevel is
            // read or written. A logger without a name or writeTo attribute makes .Value throw.
            var rule = document.Elements(ns + "rules").Elements(ns + "logger")
                .FirstOrDefault(l => l.Attribute("name").Value == "Selnevel.BRIDEMEX.MC.*" && l.Attribute("writeTo").Value == "file");
            // Returns an empty string when no matching rule exists, or when its minlevel is
            // missing or not one of ValidLogLevels.
            if (rule != null)
            {
                var attribute = rule.Attribute("minlevel");
                if (attribute != null && ValidLogLevels.Contains(attribute.Value))
                    return attribute.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets the log level for the Manager agent.
        /// </summary>
        private static bool SetLogLevel(string level)
        {
            var document = XElement.Load(NlogConfig);
            var ns = document.Name.Namespace;
            var rule = document.Elements(ns + "rules").Elements(ns + "logger")
                .FirstOrDefault(l => l.Attribute("name").Value == "Selnevel.BRIDEMEX.MC.*" && l.Attribute("writeTo").Value == "file");
            if (rule != null)
            {
                // Overwrites the rule's existing minlevel attribute in the loaded tree; only the
                // Save below is guarded.
                rule.Attribute("minlevel").Value = level;
                try
                {
                    // A failed save is swallowed and reported as false, which the public
                    // SetLogLevel turns into a 500.
                    document.Save(NlogConfig);
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the log level.
        /// </summary>
        [Authorize(Roles = "Admin, API")]
        [Route("loglevel/{id}/{level}")]
        [HttpPost]
        public string SetLogLevel(Guid id, string level)
        {
            // Validated before routing, so agents only ever receive one of the five level names,
            // matched case-sensitively.
            if (!ValidLogLevels.Contains(level))
                throw new McWebApiException(HttpStatusCode.BadRequest, "invalid level");

            if (id == Guid.Empty)
            {
                if (SetLogLevel(level))
                    return level;

                throw new McWebApiException(HttpStatusCode.InternalServerError, "failed to change log level");
            }

            // Send debug request to agent.
            var agent = GetAgent(id);
            // The level travels in the path, e.g. "loglevel/Debug", as a POST with no body; the
            // agent's JSON string reply is returned as is.
            return SendDebugRequestToAgent<string>(agent, HttpMethod.Post, "loglevel/" + level);
        }

        /// <summary>
        /// Gets the log file specified.
        /// </summary>
        /// <param name="id">The ID of the Agent.</param>
        /// <param name="file">The relative path of log file.</param>
        [Authorize(Roles = "Admin, API")]
        [Route("logfiles/{id}/{*file}")]
        [HttpGet]
        public string GetLogFile(Guid id, string file)
        {
            // The file part comes from a catch-all route segment, so it may contain subfolders
            // such as "sub/app.log".
            if (id == Guid.Empty)
            {
                var fullPath = Path.Combine(LogFolder, file);
                // Existence is checked first, but both checks give the same 404, so callers cannot
                // tell a missing file from one outside the Log folder.
                if (!File.Exists(fullPath))
                    throw new McWebApiException(HttpStatusCode.NotFound, "file not found.");

                if (!IsInDir(fullPath, LogFolder))
                    throw new McWebApiException(HttpStatusCode.NotFound, "file not found.");

                // The whole file is loaded into memory and returned as a JSON string.
                return File.ReadAllText(fullPath);
            }

            // Send debug request to agent.
            return SendDebugRequestToAgent<string>(GetAgent(id), HttpMethod.Get, "logfiles/" + file);
        }

        /// <summary>
        /// Gets the log file specified.
        /// </summary>
        /// <param name="id">The ID of the Agent.</param>
        /// <param name="file">The relative path of log file.</param>
        [Authorize(Roles = "Admin, API")]
        [Route("logfiles/text/{id}/{*file}")]
        [HttpGet]
        public HttpResponseMessage GetLogFileAsPlainText(Guid id, string file)
        {
            string result;
            if (id == Guid.Empty)
            {
                // Same lookup and checks as GetLogFile; only the response shape differs.
                var fullPath = Path.Combine(LogFolder, file);
                if (!File.Exists(fullPath))
                    throw new McWebApiException(HttpStatusCode.NotFound, "file not found.");

                if (!IsInDir(fullPath, LogFolder))
                    throw new McWebApiException(HttpStatusCode.NotFound, "file not found.");

                result = File.ReadAllText(fullPath);
            }
            else
            {
                result = SendDebugRequestToAgent<string>(GetAgent(id), HttpMethod.Get, "logfiles/" + file);
            }

            // The text is sent as a UTF-8 text/plain attachment instead of JSON, so a browser
            // downloads it.
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(result, System.Text.Encoding.UTF8, "text/plain");
            // Only the last segment becomes the download name, e.g. "sub/app.log" gives "app.log".
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = Path.GetFileName(file)
            };

            return response;
        }

        /// <summary>
        /// To test if a file is in a directory.
        /// </summary>
        private static bool IsInDir(string file, string dir)
        {
            // Walks up from the file's full path, comparing each parent with dir by exact,
            // case-sensitive string equality. Example: "C:\App\Log\sub\a.log" yields
            // "C:\App\Log\sub", then "C:\App\Log", which matches.
            string fullDir = new FileInfo(file).FullName;
            do
            {
                fullDir = Path.GetDirectoryName(fullDir);
                if (fullDir == dir)
                    return true;

            } while (fullDir != null);

            // Reached once GetDirectoryName returns null above the root without any parent
            // matching.
            return false;
        }

        /// <summary>
        /// Get all log file names for the specified agent.
        /// </summary>
        /// <param name="id">The ID of the agent.</param>
        [Authorize(Roles = "Admin, API")]
        [Route("logfiles/{id}")]
        [HttpGet]
        public IEnumerable<LogFileInfo> GetLogFiles(Guid id)
        {
            // Manager files are collected recursively and returned with paths relative to the Log
            // folder.
            if (id == Guid.Empty)
            {
                IEnumerable<LogFileInfo> files = GetLogFiles(LogFolder);
                var prefix = LogFolder.Length;

                // Make all log file name relative, removing the prefix of log directory.
                files = files.Select(l =>
                {
                    // Removes the folder prefix plus its separator: with LogFolder "C:\App\Log"
                    // (length 10), "C:\App\Log\sub\a.log" becomes "sub\a.log". The Select is
                    // deferred, so this runs when the result is enumerated.
                    l.Path = l.Path.Substring(prefix + 1);
                    return l;
                });

                // Order by last updated time.
                return files.OrderByDescending(l => l.Updated);
            }

            var logfiles = SendDebugRequestToAgent<IEnumerable<LogFileInfo>>(GetAgent(id), HttpMethod.Get, "logfiles");
            // Agent results are sorted newest first here; a null deserialized reply passes through
            // as null.
            return logfiles?.OrderByDescending(l => l.Updated);
        }

        /// <summary>
        /// Depth-first: the folder's own files come first, then each subdirectory's files, with
        /// full paths, UTC write times and sizes in bytes.
        /// </summary>
        private IEnumerable<LogFileInfo> GetLogFiles(string folder)
        {
            var list = new List<LogFileInfo>();
            foreach (var path in Directory.GetFiles(folder))
            {
                var file = new FileInfo(Path.Combine(path));
                list.Add(new LogFileInfo { Path = file.FullName, Updated = file.LastWriteTimeUtc, Size = file.Length });
            }

            foreach (var path in Directory.GetDirectories(folder))
            {
                list.AddRange(GetLogFiles(path));
            }

            return list;
        }

        /// <summary>
        /// Gets the agent object.
        /// </summary>
        /// <param name="id">The ID of agent.</param>
        /// <exception cref="McWebApiException">: HTTP status 404 or 409 on not found or invalid status.</exception>
        private Agent GetAgent(Guid id)
        {
            // The provider is disposed before any status check, so the Agent object is used
            // detached.
            Agent agent;
            using (var provider = new NodeProvider())
            {
                agent = provider.GetAgent(id);
            }

            // Unknown id gives 404.
            if (agent == null)
                throw new McWebApiException(HttpStatusCode.NotFound, "agnet not found.");

            // Only online agents that are not disabled can accept diagnostic command.
            if (agent.State != AgentDTO.AgentState.ACTIVE
                    || agent.Status == AgentDTO.AgentStatus.Disabled)
            {
                // Inactive or disabled agents give 409, so nothing is sent to them.
                throw new McWebApiException(HttpStatusCode.Conflict, "agent could not accept the request.");
            }

            return agent;
        }

        /// <summary>
        /// Control agent, to restart or stop agent.
        /// </summary>
        [Authorize(Roles = "Admin, API")]
        [HttpPost, Route("control/{id}")]
        public HttpResponseMessage Control(string id, [FromBody] string action)
        {
            Guid agentId;
            // An id that is not a GUID, or a GUID with no agent, falls through to the 404 at the
            // end.
            if (Guid.TryParse(id, out agentId))
            {
                // The action comes from the request body as a JSON string and must be "restart" or
                // "stop".
                if (!ValidControlActions.ContainsKey(action))
                    throw new McWebApiException(HttpStatusCode.BadRequest, "invalid action specified.");

                if (agentId == Guid.Empty)
                {
                    // Notify updater.
                    Task.Factory.StartNew(() => CallUpdater(action));
                    return new HttpResponseMessage();
                }

                Agent agent;
                using (var provider = new NodeProvider())
                {
                    agent = provider.GetAgent(agentId);
                }

                // Unlike GetAgent, this path does not check the agent's state or status; the
                // scheduler call decides.
                if (agent != null)
                {
                    SendNotification(agent, ValidControlActions[action]);
                    return new HttpResponseMessage();
                }
            }

            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        private static void CallUpdater(string action)
        {
            // Delays the launch by one second, after Control has already returned its response.
            Thread.Sleep(1000);
            var updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater\\", "updater.exe");
            // The updater gets "--restart" or "--stop", taken from the dictionary key the caller
            // validated. Output is redirected and drained asynchronously, and the task waits for
            // the updater to exit.
            var process = new Process { StartInfo = new ProcessStartInfo(updater, " --" + action) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, StandardOutputEncoding = System.Text.Encoding.UTF8, StandardErrorEncoding = System.Text.Encoding.UTF8, RedirectStandardOutput = true, RedirectStandardError = true } };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
        }

        /// <summary>
        /// The notification targets the agent's "Service" observer, with Operation "Restart" or
        /// "Stop" and no arguments.
        /// </summary>
        private static void SendNotification(Agent agent, string operation)
        {
            var notification = new AgentNotification
            {
                AgentId = agent.AgentId,
                ObserverClass = "Service",
                Operation = operation,
                Arguments = null
            };

            // A false result from the scheduler becomes a 400 with message "agent-error".
            if (!Scheduler.Scheduler.SendAgentNotification(agent, notification))
                 throw new McWebApiException(HttpStatusCode.BadRequest, "agent-error");
        }

        /// <summary>
        /// Diagnoses the specified agent.
        /// </summary>
        /// <param name="id">The ID of agent to test, 00000000-0000-0000-0000-000000000000 for Manager.</param>
        [Authorize(Roles = "Admin, API")]
        [Route("diag/{id}")]
        [HttpGet]
        public IDictionary<string, bool> Diagnose(Guid id)
        {
            // The empty GUID runs the Manager's local probes; other ids are forwarded to the
            // agent's "diag" endpoint.
            if (id == Guid.Empty)
                return Diagnose();

            Agent agent;
            using (var provider = new NodeProvider())
            {
                agent = provider.GetAgent(id);
            }

            if (agent != null)
                return SendDebugRequestToAgent<IDictionary<string, bool>>(agent, HttpMethod.Get, "diag");

            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        private IDictionary<string, bool> Diagnose()
        {
            var result = new Dictionary<string, bool>();
            // The first port serves the web API; the probe asks for a file that is expected not to
            // exist.
            var port1 = s_ports[0];
            var managerAddress = SiteHelper.GetSiteAddress();
            var path = string.Format("http://{0}:{1}/api/v1/storages/public/hello_probe", managerAddress, port1);
            using (var client = new HttpClient { Timeout = DiagTimeout })
            {
                var httpStatus = false;
                try
                {
                    var response = client.GetAsync(path).Result;
                    // Success means the service answered with its own 404 JSON body: status 404,
                    // that exact message, and index -1. Any other status, body or exception leaves
                    // it false.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        using (var ms = new MemoryStream())
                        {
                            response.Content.CopyToAsync(ms).Wait();
                            ms.Close();
                            dynamic json = JObject.Parse(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
                            httpStatus = json.status == 404 && json.message == @"Could not find file 'Public\hello_probe'." && json.index == -1;
                        }
                    }
                }
                catch { }

                result.Add("diag.manager.web-http", httpStatus);
            }

            // With firmware update disabled, only "diag.manager.web-http" is reported.
            if (!IsDfuEnabled())
                return result;

            // The LCDS probes pass when the page starts with "<HTML", ignoring case, and mentions
            // "CdsServiceSoap". Port index 2 is plain HTTP and index 3 is HTTPS, both at
            // "/ws/basic/".
            var port3 = s_ports[2];
            var managerDfuAddress = string.Format("http://{0}:{1}/ws/basic/", managerAddress, port3);
            using (var client = new HttpClient { Timeout = DiagTimeout })
            {
                var httpStatus = false;
                try
                {
                    var response = client.GetStringAsync(managerDfuAddress).Result;
                    httpStatus = response.StartsWith("<HTML", StringComparison.InvariantCultureIgnoreCase) && response.Contains("CdsServiceSoap");
                }
                catch { }

                result.Add("diag.manager.lcds-http", httpStatus);
            }

            var port4 = s_ports[3];
            var managerHttpsDfuAddress = string.Format("https://{0}:{1}/ws/basic/", managerAddress, port4);
            using (var client = new HttpClient { Timeout = DiagTimeout })
            {
                var httpStatus = false;
                try
                {
                    var response = client.GetStringAsync(managerHttpsDfuAddress).Result;
                    httpStatus = response.StartsWith("<HTML", StringComparison.InvariantCultureIgnoreCase) && response.Contains("CdsServiceSoap");
                }
                catch { }

                result.Add("diag.manager.lcds-https", httpStatus);
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Send debug request to agent.
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="agent">The target agent.</param>
        /// <param name="method">The method (GET/POST).</param>
        /// <param name="path">The relative path of HTTP request.</param>
        private static T SendDebugRequestToAgent<T>(Agent agent, HttpMethod method, string path)
        {
            // Only GET and POST are sent; anything else gives 405 before any network call.
            if (method != HttpMethod.Get && method != HttpMethod.Post)
                throw new McWebApiException(HttpStatusCode.MethodNotAllowed, "invalid method: " + method);

            // The path is appended to the agent's base URL plus "api/v1/debug/", e.g.
            // "logfiles/sub/a.log" becomes "<base>api/v1/debug/logfiles/sub/a.log".
            var url = agent.GetUrl() + AgentDebugPath + path;
            url = NetUtils.ReplaceHostByAddr(url); // To use agent access address

            try
            {
                using (var client = new HttpClient(new MessageHandler(agent)))
                {
                    // POST is sent with no body; the calls block on .Result.
                    using (var response = method == HttpMethod.Get ? client.GetAsync(url).Result : client.PostAsync(url, null).Result)
                    {
                        var result = response.Content.ReadAsStringAsync().Result;
                        // Only 200 is deserialized as JSON into T; any other status raises
                        // McWebApiException carrying the agent's status and body.
                        if (response.StatusCode == HttpStatusCode.OK)
                            return JsonConvert.DeserializeObject<T>(result);

                        throw new McWebApiException(response.StatusCode, result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Everything thrown inside the try, including the non-200 McWebApiException above,
                // ends up here, so callers see a 400 whose message is the original exception's
                // message.
                throw new McWebApiException(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// To test if firmware update function is enable state or not. 
        /// </summary>
        internal static bool IsDfuEnabled()
        {
            // True unless FunctionDFU appears in Helper.DisabledFunctions(); Diagnose runs the
            // LCDS probes only when this is true.
            return !Helper.DisabledFunctions().Contains(FunctionDFU);
        }

        #endregion
    }
}
