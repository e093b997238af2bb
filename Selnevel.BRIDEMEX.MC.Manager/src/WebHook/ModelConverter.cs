/*
 * Converts between stored webhook rows and API models, turning the Events column into a string
 * collection and back with Json.NET.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Manager.WebHook.DbModel;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	internal static class ModelConverter
	{
		public static WebHookConfig WebHookConfigFromEntity(WebHookConfigEntity i_entity)
		{
			if (null == i_entity)
			{
				// A missing entity maps to null, so lookups by a nonexistent id return null.
				return null;
			}

			var config = new WebHookConfig()
			{
				Id = i_entity.Id,
				Name = i_entity.Name,
				Url = i_entity.Url,
				SecretToken = i_entity.SecretToken,
				Events = JsonConvert.DeserializeObject<ICollection<string>>(i_entity.Events),
			};

			return config;
		}

		public static WebHookConfigEntity WebHookConfigToEntity(
			WebHookConfig config,
			DbAccessor i_db)
		{
			if (null == config)
			{
				return null;
			}

			// Reusing the tracked row when the id already exists makes a save update that row
			// rather than insert a duplicate.
			WebHookConfigEntity entity = i_db.GetWebHookConfig(config.Id) ?? new WebHookConfigEntity();
			entity.Id = config.Id;
			entity.Name = config.Name;
			entity.Url = config.Url;
			entity.SecretToken = config.SecretToken;
			// Null Events is stored as the text "null", which deserializes back to null, and
			// GetHookTargetsByEvent skips such configs.
			entity.Events = JsonConvert.SerializeObject(config.Events);

			return entity;
		}

	}
}
