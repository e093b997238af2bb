/*
 * Exposes the dashboard panel store to callers in terms of the Panel and UserPanel models,
 * converting each call's input to a DBModel entity and each result back again. It keeps two
 * parallel sets of operations: shared panels, which have one display order across all of them, and
 * per-user panels, which are ordered separately for each user. All work is handed to the
 * DbAccessor that the constructor creates and passes to the ProviderDisposable base.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard.DBModel;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Dashboard
{
	public class DashboardProvider : ProviderDisposable
	{
		#region Public Methods

		public DashboardProvider() : base(new DbAccessor())
		{
			db = base.DbAccessor as DbAccessor;
		}

		public Panel GetPanel(Guid panelId)
		{
			var panelEntity = db.GetPanel(panelId);
			if (panelEntity == null)
				return null;
			else
				return panelEntity.ToPanelMode();
		}

		public UserPanel GetUserPanel(Guid panelId)
		{
			var panelEntity = db.GetUserPanel(panelId);
			if (panelEntity == null)
				return null;
			else
				return panelEntity.ToPanelModel();
		}

		/// <summary>
		/// A null panel returns null; an existing PanelId is updated in place, and a new panel is
		/// placed after the last one.
		/// </summary>
		public Panel AddPanel(Panel panel)
		{
			if (panel == null)
				return null;
			return db.AddPanel(panel.ToEntity()).ToPanelMode();
		}

		public UserPanel AddUserPanel(UserPanel panel)
		{
			if (panel == null)
				return null;
			return db.AddUserPanel(panel.ToEntity()).ToPanelModel();
		}

		public IEnumerable<Panel> GetPanels()
		{
			// The projection is deferred, so each entity is converted only when the result is
			// enumerated.
			return from e in db.GetPanels() select e.ToPanelMode();
		}

		public IEnumerable<UserPanel> GetUserPanels()
		{
			// Returns every user's panels, in no particular order.
			return from e in db.GetUserPanels() select e.ToPanelModel();
		}

		public IEnumerable<UserPanel> GetUserPanels(Guid userId)
		{
			return from e in db.GetUserPanels(userId) select e.ToPanelModel();
		}

		/// <summary>
		/// Returns false when the panel id is not found; MoveDistance.Delete deletes the panel
		/// instead of moving it.
		/// </summary>
		public bool MovePanel(Guid panelId, MoveDistance distance)
		{
			// The enum value is cast to the integer distance that DbAccessor's switch expects;
			// Delete (0) removes the panel.
			return db.MovePanel(panelId, (int)distance);
		}

		public bool MoveUserPanel(Guid panelId, MoveDistance distance)
		{
			return db.MoveUserPanel(panelId, (int)distance);
		}

		public enum MoveDistance { ToTop = -2, Up = -1, Delete = 0, Down = 1, ToBottom = 2 }

		public Panel UpdatePanel(Panel panel)
		{
			// There is no null check here, and the accessor does not copy DisplayOrder, so
			// changing the order needs MovePanel.
			return db.UpdatePanel(panel.ToEntity()).ToPanelMode();
		}

		public UserPanel UpdateUserPanel(UserPanel panel)
		{
			return db.UpdateUserPanel(panel.ToEntity()).ToPanelModel();
		}

		#endregion

		#region Private Fields

		private readonly DbAccessor db;

		#endregion

	}
}
