/*
 * Runs the database operations on the webhook configuration table through the context held by the
 * DbDisposable base. The single and bulk deletes each save at once, and the add or update goes
 * through the base's AddOrUpdateEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.DbModel;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	internal class DbAccessor : DbDisposable<WebHookConfigDbContext>
	{
		internal IQueryable<WebHookConfigEntity> GetWebHookConfigs()
		{
			// Returns a deferred query, so no rows are read until a caller enumerates it.
			return db.SYS_WebHookConfigs;
		}

		internal WebHookConfigEntity GetWebHookConfig(Guid id)
		{
			return db.SYS_WebHookConfigs.Find(id);
		}

		internal WebHookConfigEntity AddOrUpdateWebHookConfig(WebHookConfigEntity entity)
		{
			// The lookup by Id is what lets the base class tell an update apart from an insert.
			return AddOrUpdateEntity(entity, () => { return GetWebHookConfig(entity.Id); });
		}

		internal WebHookConfigEntity DeleteWebHookConfig(Guid id)
		{
			// Find looks the entity up by primary key. When nothing is found, null is returned and
			// nothing is saved.
			WebHookConfigEntity entity = GetWebHookConfig(id);

			if (null != entity)
			{
				db.SYS_WebHookConfigs.Remove(entity);
				db.SaveChanges();
			}

			return entity;
		}

		internal void DeleteWebHookConfigs(IEnumerable<Guid> ids)
		{

			// The ids are matched inside the query, so only matching rows are loaded. SaveChanges
			// is skipped when none match.
			var entities = from w in db.SYS_WebHookConfigs
						   where ids.Contains(w.Id)
						   select w;

			if (entities.Any())
			{
				db.SYS_WebHookConfigs.RemoveRange(entities);
				db.SaveChanges();
			}
		}
	}

}
