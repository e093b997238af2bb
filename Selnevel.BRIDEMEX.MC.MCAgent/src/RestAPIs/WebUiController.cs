/*
 * Read-only endpoints for the WebUI role. They return the agent id and details from
 * AgentAPIController, the task list through Routing, the performance log and ports from Program,
 * and module versions read from plugin package JSON files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
    [RoutePrefix ("api/v1/webui")]
	public class WebUiController : ApiController
	{
        /// <summary>
        /// Package descriptions are read from resource/plugins beside the executable.
        /// </summary>
        static readonly string PackageDir = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "resource/plugins");

        [Authorize (Roles = "WebUI")]
        [HttpGet]
        [Route ("agentid")]
        public string GetAgnetID ()
        {
            return AgentAPIController.GetAgentId ();
        }

        [Authorize (Roles = "WebUI")]
        [HttpGet]
        [Route ("agent")]
        public AgentDTO GetAgent ()
        {
            return new AgentAPIController ().GetAgentInformation ();
        }

        [Authorize (Roles = "WebUI")]
        [HttpGet]
        [Route ("tasks")]
        public ICollection<TaskController.TaskWithStatus> GetTasks ()
        {
            // Dispatched by the names Task and ListTasks rather than a direct call, with the
            // result typed as a collection of TaskWithStatus.
            return Routing.Instance.FuncCall<ICollection<TaskController.TaskWithStatus>> ("Task", "ListTasks");
        }

        [Authorize (Roles = "WebUI")]
        [HttpGet]
        [Route ("performanceLog")]
        public ICollection<PerformanceLog> GetPerformanceLog ()
        {
            return Program.Instance.GetPerformanceLog();
        }

        [Authorize (Roles = "WebUI")]
        [HttpGet]
        [Route ("modules")]
        public IDictionary<string, string> GetModules() {
            var packages = JsonHelper.FromFilesSingle<Package>(PackageDir, "*.json");
            // Keys are package names, so two packages with the same name, or one without a name,
            // make ToDictionary throw and the request fail.
            return packages.ToDictionary(p => p.Name, p => p.Version);
	    }

	    [HttpGet]
	    [Authorize (Roles = "WebUI")]
	    [Route ("ports")]
	    public IDictionary<string, int> GetPorts ()
	    {
	        return Program.GetPorts ();
	    }
    }
}
