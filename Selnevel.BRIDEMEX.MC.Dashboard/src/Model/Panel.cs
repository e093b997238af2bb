/*
 * Dashboard panel model serialized with camelCase JSON names. A new instance gets a fresh PanelId
 * unless deserialization or the caller overwrites it. ToEntity copies every field, including
 * DisplayOrder, into a PanelEntity.
 */
using Selnevel.BRIDEMEX.MC.Dashboard.DBModel;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Dashboard.Model
{
	public class Panel
	{
		[JsonProperty("panelId")]
		public Guid PanelId { get; set; } = Guid.NewGuid();

		[JsonProperty("panelName")]
		public string PanelName { get; set; }
	
		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("settings")]
		public string Settings { get; set; }

		[JsonProperty("displayOrder")]
		public int DisplayOrder { get; set; }

		[JsonProperty("dataClassNamePrefix")]
		public string DataClassNamePrefix { get; set; }

		internal PanelEntity ToEntity()
		{
			return new PanelEntity()
			{
				PanelId = PanelId,
				PanelName = PanelName,
				Title = Title,
				DisplayOrder = DisplayOrder,
				Settings = Settings,
				DataClassNamePrefix = DataClassNamePrefix
			};
		}
	}
}
