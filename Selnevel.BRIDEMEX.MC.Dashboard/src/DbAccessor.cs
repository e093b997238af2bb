/*
 * Reads and writes shared and per-user dashboard panels through the Entity Framework context
 * supplied by DbDisposable. Display orders are kept as 1..n, across all shared panels and
 * separately within each user's panels. Adding appends a panel at n+1, or updates the panel if its
 * id already exists. Moving rebuilds the whole order and saves it, and deleting is a move with
 * distance 0.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Dashboard.DBModel;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;

namespace Selnevel.BRIDEMEX.MC.Dashboard
{
	using NLog;


	internal class DbAccessor : DbDisposable<DashboardDbContext>
	{
		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		internal PanelEntity GetPanel(Guid panelId)
		{
			return db.SYS_Dashboards.Find(panelId);
		}

		internal UserPanelEntity GetUserPanel(Guid panelId)
		{
			return db.SYS_UserDashboards.Find(panelId);
		}

		internal int GetDashboardNextDisplayOrder()
		{
			// The next order is the row count plus one, so it relies on orders staying contiguous,
			// which the renumbering in MovePanel keeps; with 3 rows, the result is 4.
			return db.SYS_Dashboards.Count() + 1;
		}

		internal int GetUserDashboardNextDisplayOrder(Guid userId)
		{
			return db.SYS_UserDashboards.Count(b => b.UserId == userId) + 1;
		}

		internal PanelEntity AddPanel(PanelEntity i_entity)
		{
			// The return value is the input entity, so on the update path its DisplayOrder is
			// whatever the caller sent, not the stored value.
			if (db.SYS_Dashboards.Find(i_entity.PanelId) != null)
			{
				// Update when the panelId exists.
				UpdatePanel(i_entity);
			}
			else
			{
				i_entity.DisplayOrder = GetDashboardNextDisplayOrder();
				AddEntity(i_entity, () => null);
			}
			return i_entity;
		}

		internal UserPanelEntity AddUserPanel(UserPanelEntity i_entity)
		{
			if (db.SYS_UserDashboards.Find(i_entity.PanelId) != null)
			{
				// Update when the panelId exists.
				UpdateUserPanel(i_entity);
			}
			else
			{
				// The count covers only this user's rows, so each user's panels are numbered from
				// 1.
				i_entity.DisplayOrder = GetUserDashboardNextDisplayOrder(i_entity.UserId);
				AddEntity(i_entity, () => null);
			}
			return i_entity;
		}

		internal IEnumerable<PanelEntity> GetPanels()
		{
			// Sorting runs in the database, and AsEnumerable makes anything after it run in
			// memory.
			return db.SYS_Dashboards.OrderBy(d => d.DisplayOrder).AsEnumerable();
		}

		internal IEnumerable<UserPanelEntity> GetUserPanels(Guid userId)
		{
			return db.SYS_UserDashboards.Where(d => d.UserId == userId).OrderBy(d => d.DisplayOrder).AsEnumerable();
		}

		internal IEnumerable<UserPanelEntity> GetUserPanels()
		{
			// Returns the whole set for all users, unfiltered and unsorted.
			return db.SYS_UserDashboards;
		}

		internal bool DeletePanel(Guid panelId)
		{
			return MovePanel(panelId, 0);
		}

		internal bool DeleteUserPanel(Guid panelId)
		{
			return MoveUserPanel(panelId, 0);
		}

		internal PanelEntity UpdatePanel(PanelEntity i_entity)
		{
			PanelEntity existingEntity = null;
			try
			{
				existingEntity = db.SYS_Dashboards.Find(i_entity.PanelId);
				// If the id is not found, Find returns null and this line throws; the exception is
				// logged and rethrown below.
				existingEntity.PanelName = i_entity.PanelName;
				existingEntity.Title = i_entity.Title;
				existingEntity.Settings = i_entity.Settings;
				existingEntity.DataClassNamePrefix = i_entity.DataClassNamePrefix;

				db.SaveChanges();

				s_logger.Info("Panel information updated: {0}", i_entity.PanelId);
				// DisplayOrder is not copied to the stored entity, and the returned object is the
				// caller's input rather than the tracked entity.
				return i_entity;
			}
			catch (Exception e)
			{
				// Detaches the tracked entity so a failed save leaves no pending changes in
				// the context.
				if (existingEntity != null)
					db.Entry(existingEntity).State = EntityState.Detached;
				s_logger.Warn(e.ToString());
				throw;
			}
		}

		internal UserPanelEntity UpdateUserPanel(UserPanelEntity i_entity)
		{
			UserPanelEntity existingEntity = null;
			try
			{
				existingEntity = db.SYS_UserDashboards.Find(i_entity.PanelId);
				// Unlike the shared version, this also copies UserId.
				existingEntity.UserId = i_entity.UserId;
				existingEntity.PanelName = i_entity.PanelName;
				existingEntity.Title = i_entity.Title;
				existingEntity.Settings = i_entity.Settings;
				existingEntity.DataClassNamePrefix = i_entity.DataClassNamePrefix;

				db.SaveChanges();

				s_logger.Info("UserPanel information updated: {0}", i_entity.PanelId);
				return i_entity;
			}
			catch (Exception e)
			{
				if (existingEntity != null)
					db.Entry(existingEntity).State = EntityState.Detached;
				s_logger.Warn(e.ToString());
				throw;
			}
		}

		internal bool MovePanel(Guid panelId, int distance)
		{
			// The full ordered list is loaded because every row's DisplayOrder is rewritten below.
			var panels = GetPanels().ToList();
			var index = panels.FindIndex(p => p.PanelId == panelId);
			if (index < 0) return false;

			var panel = panels.ElementAt(index);
			// After the removal, index points at the following panel. For example, moving C in
			// [A,B,C,D] at index 2 gives [A,C,B,D] for Up (insert at 1) and [A,B,D,C] for Down
			// (insert at 3). The Max and Min clamps leave a first or last panel where it was.
			panels.RemoveAt(index);

			switch (distance)
			{
				case -2: panels.Insert(0, panel); break;
				case 2: panels.Add(panel); break;
				case -1: panels.Insert(Math.Max(0, index - 1), panel); break;
				case 1: panels.Insert(Math.Min(panels.Count, index + 1), panel); break;
				// The removed panel stays out of the list, so the renumbering below closes the gap
				// it leaves.
				case 0: db.SYS_Dashboards.Remove(panel); break;
			}

			// Numbering 1..n on every move also repairs any gaps or duplicates in the stored
			// orders.
			for (int i = 0, iS = panels.Count; i < iS; ++i)
				panels[i].DisplayOrder = i + 1;

			db.SaveChanges();
			return true;
		}

		internal bool MoveUserPanel(Guid panelId, int distance)
		{
			// The owner is looked up first so that only that user's panels are renumbered.
			var panel = GetUserPanel(panelId);
			if (panel == null) return false;

			var panels = GetUserPanels(panel.UserId).ToList();
			var index = panels.FindIndex(p => p.PanelId == panelId);
			if (index < 0) return false;

			panel = panels.ElementAt(index);
			panels.RemoveAt(index);

			switch (distance)
			{
				case -2: panels.Insert(0, panel); break;
				case 2: panels.Add(panel); break;
				case -1: panels.Insert(Math.Max(0, index - 1), panel); break;
				case 1: panels.Insert(Math.Min(panels.Count, index + 1), panel); break;
				case 0: db.SYS_UserDashboards.Remove(panel); break;
			}

			for (int i = 0, iS = panels.Count; i < iS; ++i)
				panels[i].DisplayOrder = i + 1;

			db.SaveChanges();
			return true;
		}
	}
}
