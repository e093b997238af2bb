using System;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model
{
	/// <summary>
	/// A printer: a device of type "Printer" with the printer's own attributes (PRT_Printers).
	/// </summary>
	public class Printer : DeviceBase
	{
		public Printer()
		{
			DeviceType = PrinterDto.DeviceTypeName;
		}

		[JsonProperty(PropertyName = "mediaPathMaxSpeed")]
		public int MediaPathMaxSpeed { get; set; } = -1;

		[JsonProperty(PropertyName = "mediaPathMaxSpeedPrintUnit")]
		public PrinterDto.MaxSpeedPrintUnit MediaPathMaxSpeedPrintUnit { get; set; } = PrinterDto.MaxSpeedPrintUnit.Unknown;

		[JsonProperty(PropertyName = "numOfColors")]
		public int NumOfColors { get; set; } = -1;

		/// <summary>
		/// Takes the agent stored for this device when none is given.
		/// </summary>
		internal void AssignAgent()
		{
			using (var provider = new NodeProvider())
			{
				// Else the agent whose scope holds the address; a new device takes its agent's time zone.
				if (AgentId == Guid.Empty) AgentId = Stored()?.AgentId ?? provider.GetAgentIdForDevice(this);
				if (Timezone == null) Timezone = provider.GetAgent(AgentId)?.Timezone ?? TimeZoneInfo.Utc;
			}
		}

		/// <summary>
		/// Takes the region stored for this device when none is given, else the region its address or name falls in.
		/// </summary>
		internal void AssignRegion()
		{
			if (RegionId != Guid.Empty) return;
			using (var provider = new NodeProvider())
			{
				RegionId = Stored()?.RegionId ?? provider.GetRegionIdForDevice(this);
			}
		}

		/// <summary>
		/// Restores what was registered for this device (the user's entries and the record's dates and state) where this printer gives none.
		/// </summary>
		internal void MergeRegisteredProperties()
		{
			var stored = Stored();
			if (stored == null) return;
			DeviceId = stored.DeviceId;
			DeviceName = string.IsNullOrEmpty(DeviceName) ? stored.DeviceName : DeviceName;
			Location = string.IsNullOrEmpty(Location) ? stored.Location : Location;
			Note = Note ?? stored.Note;
			Organization = Organization ?? stored.Organization;
			GeoLocation = GeoLocation ?? stored.GeoLocation;
			Link = Link ?? stored.Link;
			Timezone = Timezone ?? stored.Timezone;
			CreationDate = stored.CreationDate;
		}

		/// <summary>
		/// A discovered printer keeps what was registered for it: the user's entries, its creation date and state.
		/// </summary>
		internal void MergeRegisteredPropertiesWhenDiscoverPrinters()
		{
			var stored = Stored();
			if (stored == null) return;
			DeviceId = stored.DeviceId;
			DeviceName = string.IsNullOrEmpty(stored.DeviceName) ? DeviceName : stored.DeviceName;
			Note = stored.Note;
			Organization = stored.Organization;
			GeoLocation = stored.GeoLocation;
			Link = stored.Link;
			Timezone = stored.Timezone ?? Timezone;
			CreationDate = stored.CreationDate;
			State = stored.State;
		}

		private DeviceBase Stored()
		{
			using (var db = new PrinterDbAccessor())
			{
				return db.Find(this);
			}
		}
	}
}
