/*
 * Service layer for webhook configuration. It converts rows from DbAccessor into API models and
 * lists the available trigger events from JSON files. Every add, update or delete first calls
 * SendWebhookService.Instance.WebhookDataRefresh, so the next dispatch rereads targets and tokens
 * from the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.DbModel;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;


namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	public class WebHookProvider : ProviderDisposable
	{
		private readonly DbAccessor db;

		/// <summary>
		/// The folder under the application base directory that holds the *.webhooks.json trigger
		/// definitions.
		/// </summary>
		private static string s_webHookPath = Path.Combine(
			AppDomain.CurrentDomain.BaseDirectory, "resource", "webhooks");


		public WebHookProvider() : base(new DbAccessor())
		{
			// Casts the accessor held by the base class back to the concrete type, so the webhook
			// queries can be used.
			db = DbAccessor as DbAccessor;
		}

		/// <summary>
		/// Static and independent of the database: every entry in every matching file becomes one
		/// trigger, and lang is passed on for the title.
		/// </summary>
		public static List<WebHookTrigger> GetTriggers(string lang)
		{
			var webHooks = JsonHelper.FromFilesMultiple<WebHookTriggerFromFile>(
												s_webHookPath,
												"*.webhooks.json");
			var triggers = new List<WebHookTrigger>();
			foreach (var item in webHooks)
			{
				triggers.Add(new WebHookTrigger()
				{
					Name = item.Name,
					Title = L10N.X(item.Resource, item.Key, lang)
				});
			}

			return triggers;
		}

		public IEnumerable<WebHookConfig> GetWebHookConfigs()
		{
			IEnumerable<WebHookConfigEntity> entities =
				from e in db.GetWebHookConfigs().AsEnumerable() select e;
			return from e in entities select ModelConverter.WebHookConfigFromEntity(e);
		}

		public WebHookConfig GetWebHookConfig(Guid id)
		{
			return ModelConverter.WebHookConfigFromEntity(db.GetWebHookConfig(id));
		}

		public WebHookConfig AddOrUpdateWebHookConfig(WebHookConfig config)
		{
			if (config == null)
			{
				return null;
			}

			// Clears the cached targets and tokens before writing, so later dispatches do not keep
			// using the old URLs.
			SendWebhookService.Instance.WebhookDataRefresh();
			return ModelConverter.WebHookConfigFromEntity(
					db.AddOrUpdateWebHookConfig(ModelConverter.WebHookConfigToEntity(config, db)));
		}

		public WebHookConfig DeleteWebHookConfig(Guid id)
		{
			SendWebhookService.Instance.WebhookDataRefresh();
			// Returns null when the id does not exist.
			return ModelConverter.WebHookConfigFromEntity(db.DeleteWebHookConfig(id));
		}

		public void DeleteWebHookConfigs(IEnumerable<Guid> ids)
		{
			SendWebhookService.Instance.WebhookDataRefresh();
			db.DeleteWebHookConfigs(ids);
		}

		public	IEnumerable<string> GetHookTargetsByEvent(string mcevent)
		{
			var configs = from e in db.GetWebHookConfigs().AsEnumerable()
						  select ModelConverter.WebHookConfigFromEntity(e);

			// Filtering happens in memory. For example, a config with Events ["a","b"] matches
			// event "b". Two configs with the same URL yield that URL twice, which means two
			// posts.
			return from config in configs
				   where config.Events != null && config.Events.Contains(mcevent)
				   select config.Url;
		}

	}
}
