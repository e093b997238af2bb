/*
 * Shared helpers for the manager web API controllers. They read timeout and import settings from
 * app settings, stream a file that must lie under a given root folder, and queue device-attribute
 * update tasks and agent notifications through TaskControlProvider. They also build the list of
 * disabled functions, write audit records for the logged-in user, and find the client's IP
 * address. Each audit helper looks the principal up by name and records nothing when the principal
 * or the matching account is missing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Security.Principal;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Common;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
	public static class Helper
	{
		// constants for audit categories
		public static class AuditCategories
		{
			public const string Account = "Account";
			public const string Agent = "Agent";
			public const string Backup = "Backup";
			public const string Config = "Config";
			public const string Device = "Device";
			public const string DeviceGroup = "DeviceGroup";
			public const string DeviceSettings = "DeviceSettings";
			public const string Region = "Region";
			public const string Task = "Task";
			public const string WebHook = "WebHook";
			public const string Map = "Map";
		}

		/// <summary>
		/// All three timeout settings are in seconds, and each getter falls back to its default
		/// whenever its app setting is missing or not a whole number.
		/// </summary>
		private const string KEY_TIMEOUT = "Timeout";
		private const int DEFAULT_TIMEOUT = 2 * 60 * 60; // 2 hour in second

		private const string KEY_TIMEOUTEXTENSION = "TimeoutExtension";
		private const int DEFAULT_TIMEOUTEXTENSION = 12 * 60; // 12 minutes in second

		private const string KEY_TIMEOUTTHRESHOLD = "TimeoutThreshold";
		private const int DEFAULT_TIMEOUTTHRESHOLD = 6 * 60; // 6 minutes in second

		private const string KEY_UPDATEONIMPORT = "UpdateOnImport";

		/// <summary>
		/// Gets the ticket timeout from application settings.
		/// </summary>
		/// <returns>Timeout in second.</returns>
		public static int GetTicketTimeout()
		{
			return GetIntFromAppSettings(KEY_TIMEOUT, DEFAULT_TIMEOUT);
		}

		/// <summary>
		/// Gets the ticket timeout extension from application settings.
		/// </summary>
		/// <returns>Timeout Extension in second.</returns>
		public static int GetTimeoutExtension()
		{
			return GetIntFromAppSettings(KEY_TIMEOUTEXTENSION, DEFAULT_TIMEOUTEXTENSION);
		}

		/// <summary>
		/// Gets the ticket timeout threshold in second from application settings.
		/// </summary>
		/// <returns>Timeout Threshold in second.</returns>
		public static int GetTimeoutThreshold()
		{
			return GetIntFromAppSettings(KEY_TIMEOUTTHRESHOLD, DEFAULT_TIMEOUTTHRESHOLD);
		}

		/// <summary>
		/// Gets an int value from the application configuration file.
		/// </summary>
		/// <param name="key">Setting key.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns></returns>
		private static int GetIntFromAppSettings(string key, int defaultValue)
		{
			try
			{
				// A missing key, blank text, text such as "2h", or an exception while reading
				// configuration all fall back to defaultValue, while "3600" returns 3600.
				var intValue = ConfigurationManager.AppSettings[key];
				int value;
				if (!string.IsNullOrWhiteSpace(intValue) && int.TryParse(intValue, out value))
					return value;
			}
			catch
			{
				// Ignore load exception
			}

			return defaultValue;
		}

		/// <summary>
		/// Returns true unless UpdateOnImport parses as a boolean; bool.TryParse accepts "false" in
		/// any letter case.
		/// </summary>
		public static bool GetUpdateOnImport()
		{
			try
			{
				var updateOnImport = ConfigurationManager.AppSettings[KEY_UPDATEONIMPORT];
				bool value;
				if (!string.IsNullOrWhiteSpace(updateOnImport) && bool.TryParse(updateOnImport, out value))
					return value;
			}
			catch
			{
				// Ignore load exception
			}

			return true;
		}

		public static HttpResponseMessage ReturnFileAsContent(string path, string root)
		{
			var file = new FileInfo(path);
			// Trimming and then appending one separator makes "C:\data" and "C:\data\" the same
			// prefix, and stops "C:\database\x.txt" from matching a root of "C:\data".
			var rootPath = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// FullName is the resolved absolute path, so a path that climbs out of the root with
			// ".." fails the prefix test; that case and a missing file both give 404.
			if (!file.FullName.StartsWith(rootPath) || !file.Exists)
			{
				throw new HttpResponseException(HttpStatusCode.NotFound);
			}

			var resp = new HttpResponseMessage(HttpStatusCode.OK);
			try
			{
				// The stream is handed to StreamContent and not closed here; a failure while
				// opening it, choosing the media type or reading its length is also reported as
				// 404.
				var stream = file.Open(FileMode.Open, FileAccess.Read);
				resp.Content = new StreamContent(stream);
				resp.Content.Headers.ContentType = NetUtils.GetMediaTypeOf(file.Extension);
				resp.Content.Headers.ContentLength = stream.Length;

				return resp;
			}
			catch (Exception)
			{
				throw new HttpResponseException(HttpStatusCode.NotFound);
			}
		}

		/// <summary>
		/// Broadcasts OnUpdateDevices, then stores a NEW direct subtask for one device and tells
		/// the given agent to start it. When agentId is Guid.Empty, the subtask is stored but no
		/// agent is notified.
		/// </summary>
		public static void SendOnUpdateDeviceAttributes(Guid deviceId, Guid agentId)
		{
			SendOnUpdateDevicesNotifications();

			using (var tcp = new TaskControlProvider())
			{
				var task = tcp.AddDirectSubtaskInstance(new DirectSubtaskInstance
				{
					DeviceId = deviceId,
					InstanceId = Guid.NewGuid(),
					OwnerClass = "DeviceAttributeUpdate",
					Status = SubtaskInstanceDTO.TaskStatus.NEW,
					Contents = null
				});
				if (agentId != Guid.Empty)
				{
					// Each argument is JSON-serialized, so the agent receives quoted strings: the
					// owner class and the instance id as a quoted GUID string.
					tcp.AddAgentNotifications(new List<Guid> { agentId }, "Task", "StartDirect",
						new string[] { JsonConvert.SerializeObject(task.OwnerClass), JsonConvert.SerializeObject(task.InstanceId.ToString()) });
				}
			}
		}

		/// <summary>
		/// Creates one one-time task covering many devices and adds a subtask for each device that
		/// has an agent. Each distinct agent is then notified once; if no device has an agent,
		/// including when ids is empty, the task is ended as CANCELED instead.
		/// </summary>
		public static void SendOnUpdateDeviceAttributes(ICollection<Guid> ids)
		{
			SendOnUpdateDevicesNotifications();

			var initAgents = new HashSet<Guid>();
			TaskInstance task;
			using (var tcp = new TaskControlProvider())
			{
				// The regex inserts a space before each capital that is not at the start of a
				// word, which turns the owner class into the display name "Device Attribute
				// Update".
				task = tcp.AddTaskInstance(new TaskInstance
				{
					Type = EditableTask.TaskType.OneTime,
					Target = ScheduledTask.TaskTarget.Device,
					TargetSelection = true,
					CreatedDate = DateTime.UtcNow,
					InstanceId = Guid.NewGuid(),
					Name = Regex.Replace("DeviceAttributeUpdate", @"(\B[A-Z])", " $1"),
					OwnerClass = "DeviceAttributeUpdate",
					UseTargetTZ = false
				});
			}
			foreach (var id in ids)
			{
				using (var np = new NodeProvider())
				{
					var device = np.GetDevice(id);
					if (device.AgentId != Guid.Empty)
					{
						using (var tcp = new TaskControlProvider())
						{
							tcp.AddSubtaskInstance(new SubtaskInstance
							{
								InstanceId = task.InstanceId,
								DeviceId = id,
								AgentId = device.AgentId
							});
						}
						// The HashSet keeps one entry per agent, so three devices on two agents
						// add three subtasks but notify only two agents.
						initAgents.Add(device.AgentId);
					}
				}
			}

			using (var tcp = new TaskControlProvider())
			{
				if (!initAgents.Any())
				{
					// No subtask was added, so the task is closed at once with the NoDeviceInAgent
					// message and no agent is contacted.
					tcp.TaskEnded(task.InstanceId, SubtaskInstanceDTO.TaskStatus.CANCELED, Tasks.ScheduleTaskRunner.ScheduleTaskErrMsg.NoDeviceInAgent); // nothing to do
					return;
				}

				tcp.AddAgentNotifications(initAgents, "Task", "Start",
					new string[] { JsonConvert.SerializeObject("DeviceAttributeUpdate"), JsonConvert.SerializeObject(task.InstanceId.ToString()) });
			}
		}

		/// <summary>
		/// These wrappers send a DeviceAPI event with no arguments through
		/// TaskControlProvider.SendAgentNotifications; both SendOnUpdateDeviceAttributes overloads
		/// also call this one first.
		/// </summary>
		public static void SendOnUpdateDevicesNotifications()
		{
			TaskControlProvider.SendAgentNotifications("DeviceAPI", "OnUpdateDevices");
		}

		public static void SendOnUpdateCredentialsNotifications()
		{
			TaskControlProvider.SendAgentNotifications("DeviceAPI", "OnUpdateCredentials");
		}

		public static void SendOnUpdateCommSettingsNotifications()
		{
			TaskControlProvider.SendAgentNotifications("DeviceAPI", "OnUpdateCommSettings");
		}

		public static void SendOnUpdateServicePeriodNotifications()
		{
			TaskControlProvider.SendAgentNotifications("DeviceAPI", "OnUpdateServicePeriod");
		}

		public static void SendCancelTaskNotifications(Guid instanceId)
		{
			// The instance id is sent as a JSON-serialized string, in the same argument format as
			// the Start notifications above.
			TaskControlProvider.SendAgentNotifications("Task", "Cancel", new string[] { JsonConvert.SerializeObject(instanceId.ToString()) });
		}

		public static void SendOnUpdateDeviceAttributes()
		{
			ICollection<Guid> ids;
			using (var np = new NodeProvider())
			{
				// ToArray copies the ids before the provider is disposed; the task then covers
				// every device that NodeProvider knows.
				ids = np.GetDeviceIds().ToArray();
			}
			SendOnUpdateDeviceAttributes(ids);
		}

		public static string[] DisabledFunctions(string username)
		{
			var disabled = DisabledFunctions().Aggregate(new HashSet<string>(), (h, f) => { h.Add(f); return h; });
			using (var ap = new AccountProvider())
			{
				var user = ap.GetUser(username);
				if (user != null)
				{
					var disabledFromUser = ap.GetUserPreference<string[]>(user.UserId, "@disabled-functions") ?? Array.Empty<string>();
					disabledFromUser.ToList().ForEach(f => disabled.Add(f));
				}
			}

			return disabled.ToArray();
		}

		public static string[] DisabledFunctions()
		{
			var disabled = new JsonConfigProvider().GetConfig("mask-functions");
			// Splitting keeps empty entries, so "a;b;" gives "a", "b" and "".
			return (disabled == null) ? Array.Empty<string>() : disabled.Split(';');
		}

		[Obsolete("Use another AddAudit() which includes client address in the arguments.")]
		public static void AddAudit(IPrincipal loginUser, string category, string action, string descRes, string descKey, List<string> targets)
		{
			// Forwards the call with a null client address.
			AddAudit((string)null, loginUser, category, action, descRes, descKey, targets);
		}

		/// <summary>
		/// Writes one audit record, with the given targets, for the account named by the principal;
		/// a null principal or a name with no matching account records nothing.
		/// </summary>
		public static void AddAudit(string client, IPrincipal loginUser, string category, string action, string descRes, string descKey, List<string> targets)
		{
			if (loginUser == null)
			{
				return;
			}

			using (var np = new NodeProvider())
			{
				using (var ap = new AccountProvider())
				{
					var user = ap.GetUser(loginUser.Identity.Name);
					if (user != null)
					{
						np.AddAudit(client, user.UserId, user.Username, category, action, descRes, descKey, targets, "");
					}
				}
			}
		}

		[Obsolete("Use another AddAudit() which includes client address in the arguments.")]
		public static void AddAudit(NodeProvider provider, IPrincipal loginUser, string category, string action, string descRes, string descKey, List<string> targets)
		{
			AddAudit(null, provider, loginUser, category, action, descRes, descKey, targets);
		}

		/// <summary>
		/// Writes through the caller's NodeProvider instead of opening one; the caller still owns
		/// it and must dispose it.
		/// </summary>
		public static void AddAudit(string client, NodeProvider provider, IPrincipal loginUser, string category, string action, string descRes, string descKey, List<string> targets)
		{
			if (loginUser == null)
			{
				return;
			}

			using (var ap = new AccountProvider())
			{
				var user = ap.GetUser(loginUser.Identity.Name);
				if (user != null)
				{
					provider.AddAudit(client, user.UserId, user.Username, category, action, descRes, descKey, targets, "");
				}
			}
		}

		[Obsolete("Use another AddAudit() which includes client address in the arguments.")]
		public static void AddAudit(IPrincipal loginUser, string category, string action, string descRes, string descKey, long count, string lang = null)
		{
			AddAudit(null, loginUser, category, action, descRes, descKey, count, lang);
		}

		/// <summary>
		/// Records an audit with an empty target list, the optional language, and Count set to the
		/// given number.
		/// </summary>
		public static void AddAudit(string client, IPrincipal loginUser, string category, string action, string descRes, string descKey, long count, string lang = null)
		{
			if (loginUser == null)
			{
				return;
			}

			using (var ap = new AccountProvider())
			using (var np = new NodeProvider())
			{
				var user = ap.GetUser(loginUser.Identity.Name);
				if (user != null)
				{
					var audit = new Audit(client, new UserInfo(user.UserId, user.Username), category, action, descRes, descKey, new List<string>(), lang)
					{
						Count = count
					};
					np.AddAudit(audit);
				}
			}
		}

		/// <summary>
		/// Tries three sources of the client address in order: the ASP.NET context stored under
		/// MS_HttpContext when hosted in IIS, then the WCF remote endpoint property when
		/// self-hosted, then HttpContext.Current. A null request, or a request where none of these
		/// is found, gives an empty string.
		/// </summary>
		public static string GetClientAddress(HttpRequestMessage request)
		{
			if (request == null)
			{
				return string.Empty;
			}

			if (request.Properties.ContainsKey("MS_HttpContext"))
			{
				return ((HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.UserHostAddress;
			}

			if (request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
			{
				return ((RemoteEndpointMessageProperty)request.Properties[RemoteEndpointMessageProperty.Name]).Address;
			}

			if (HttpContext.Current != null)
				return HttpContext.Current.Request.UserHostAddress;

			return string.Empty;
		}
	}
}
