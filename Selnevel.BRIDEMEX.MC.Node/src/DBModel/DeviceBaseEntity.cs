/*
 * Maps one device row of SYS_Devices: its descriptive columns, its addresses stored as numbers or
 * text, its navigation collections, and the latest status values. ToDeviceBase turns the stored
 * forms back into richer types (IP and physical addresses, geo coordinate, time zone, enums) for
 * the model layer. The clone constructor and Clone copy only scalar values. CopyUpdatedProperties
 * overwrites the editable columns from another entity by reflection, and NeedsNotify compares a
 * fixed set of fields between two entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_Devices")]
	public class DeviceBaseEntity : ICloneable
	{
		#region IMMUTABLE PROPERTY

		/// <summary>
		/// Names skipped by CopyUpdatedProperties: the identity and creation fields, the five
		/// navigation collections, and the status fields (Status, ReceivedDate, Training,
		/// Severity), so an incoming entity never replaces them through that method.
		/// </summary>
		static readonly List<string> ignoredProperties = new List<string>()
		{
			"CreationDate", "DeviceType", "DeviceId", "Groups", "Statuses", "DailyCounters", "DailyStatuses", "Status", "ReceivedDate", "Training", "Severity", "AlertCodes"
		};

		public Guid RegionId { get; set; }
		public Guid AgentId { get; set; }
		[Required]
		public DateTime CreationDate { get; set; }
		[StringLength(127)]
		public string DeviceName { get; set; }
		[StringLength(50)]
		public string DeviceType { get; set; }
		[Key]
		public Guid DeviceId { get; set; }
		[StringLength(100)]
		public string GeoLocation { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		[StringLength(200)]
		public string Hint { get; set; }
		[StringLength(300)]
		public string Hostname { get; set; }
		/// <summary>
		/// The three IPv4 columns are stored as long. The attribute names IPv4Converter on this
		/// type, which turns a dotted address typed in a filter into the same number as text.
		/// </summary>
		[FilterConverter( typeof (DeviceBaseEntity), "IPv4Converter")]
		public long IPv4Address { get; set; }
		[FilterConverter( typeof (DeviceBaseEntity), "IPv4Converter")]
		public long SubnetMask { get; set; }
		[FilterConverter( typeof (DeviceBaseEntity), "IPv4Converter")]
		public long GatewayAddress { get; set; }
		[StringLength(50)]
		public string IPv6Address { get; set; }
		[StringLength(255)]
		public string Location { get; set; }
		[StringLength(20)]
		public string LocalIndex { get; set; }
		[Required, StringLength(50)]
		public string Manufacturer { get; set; }
		[StringLength(200)]
		public string Note { get; set; }
		[StringLength(200)]
		public string Organization { get; set; }
		[StringLength(12)]
		public string PhysicalAddress { get; set; }
		[Required, StringLength(200)]
		public string ProductName { get; set; }
		[StringLength(50)]
		public string SerialNumber { get; set; }
		[Required]
		public int State { get; set; }
		[Required, StringLength(50)]
		public string Timezone { get; set; }
		[StringLength(1000)]
		public string Link { get; set; }
		public int Severity { get; set; }

		/// <summary>
		/// IPAddress.Parse throws FormatException on text that is not an IP address, so an invalid
		/// filter value fails here rather than matching nothing.
		/// </summary>
		public static string IPv4Converter(string address)
		{
			return NetUtils.IPv4AddressToLong(IPAddress.Parse(address)).ToString();
		}
		#endregion

		public virtual ICollection<DeviceGroupEntity> Groups { get; set; }
		public virtual ICollection<DeviceStatusEntity> Statuses { get; set; }
		public virtual ICollection<DeviceDailyCounterEntity> DailyCounters { get; set; }
		public virtual ICollection<DeviceDailyStatusSummaryEntity> DailyStatuses { get; set; }
		public virtual ICollection<DeviceAlertEntity> AlertCodes { get; set; }

		/// <summary>
		/// These defaults mark a device that has not yet reported: the minimum DateTime and
		/// Unknown/None levels.
		/// </summary>
		public DateTime ReceivedDate { get; set; } = new DateTime(1, 1, 1);
		public int Status { get; set; } = (int) DevStatus.Unknown;
		public int Training { get; set; } = (int) DeviceStatusDTO.TrainingLevel.None;

		public DeviceBaseEntity()
		{
		}

		// clone constructor
		protected DeviceBaseEntity (DeviceBaseEntity i_from)
		{
			RegionId = i_from.RegionId;
			AgentId = i_from.AgentId;
			CreationDate = i_from.CreationDate;
			DeviceId = i_from.DeviceId;
			DeviceName = i_from.DeviceName;
			DeviceType = i_from.DeviceType;
			GeoLocation = i_from.GeoLocation;
			Latitude = i_from.Latitude;
			Longitude = i_from.Longitude;
			Hint = i_from.Hint;
			Hostname = i_from.Hostname;
			IPv4Address = i_from.IPv4Address;
			SubnetMask = i_from.SubnetMask;
			GatewayAddress = i_from.GatewayAddress;
			IPv6Address = i_from.IPv6Address;
			LocalIndex = i_from.LocalIndex;
			Location = i_from.Location;
			Manufacturer = i_from.Manufacturer;
			Note = i_from.Note;
			Organization = i_from.Organization;
			PhysicalAddress = i_from.PhysicalAddress;
			ProductName = i_from.ProductName;
			SerialNumber = i_from.SerialNumber;
			State = i_from.State;
			Timezone = i_from.Timezone;
			Link = i_from.Link;
			ReceivedDate = i_from.ReceivedDate;
			Status = i_from.Status;
			Severity = i_from.Severity;
			Training = i_from.Training;
		}

		/// <summary>
		/// Check if notification is needed
		/// </summary>
		public static bool NeedsNotify (DeviceBaseEntity i_from, DeviceBaseEntity i_to)
		{
			return (i_from.AgentId != i_to.AgentId) || (i_from.Hostname != i_to.Hostname)
				|| (i_from.IPv4Address != i_to.IPv4Address) || (i_from.IPv6Address != i_to.IPv6Address)
				|| (i_from.LocalIndex != i_to.LocalIndex) || 	(i_from.State != i_to.State);
		}

		/// <summary>
		/// Virtual so a derived entity can return its own type. The base version calls the clone
		/// constructor, so the result has no collections.
		/// </summary>
		public virtual object Clone()
		{
			return new DeviceBaseEntity(this);
		}

		/// <summary>
		/// Parsing happens here, so bad stored data surfaces on conversion. GeoLocation is JSON
		/// read with GeoCoordinateConverter. A zero address becomes null. PhysicalAddress.Parse
		/// expects the hex text that fits the 12-character column. FindSystemTimeZoneById throws if
		/// Timezone is null or is not an id known to the system.
		/// </summary>
		public DeviceBase ToDeviceBase()
		{
			return new DeviceBase
			{
				RegionId = RegionId,
				AgentId = AgentId,
				CreationDate = CreationDate,
				DeviceId = DeviceId,
				DeviceName = DeviceName,
				DeviceType = DeviceType,
				GeoLocation = string.IsNullOrEmpty(GeoLocation)? null : JsonConvert.DeserializeObject<GeoCoordinate>(GeoLocation, new GeoCoordinateConverter()),
				Hint = Hint,
				Hostname = Hostname,
				IPv4Address = GetIpV4Address(),
				SubnetMask = (SubnetMask == 0L ? (IPAddress)null : NetUtils.LongToIPv4Address(SubnetMask)),
				GatewayAddress = (GatewayAddress == 0L ? (IPAddress)null : NetUtils.LongToIPv4Address(GatewayAddress)),
				IPv6Address = string.IsNullOrWhiteSpace(IPv6Address) ? null : IPAddress.Parse(IPv6Address),
				LocalIndex = LocalIndex,
				Location = Location,
				Manufacturer = Manufacturer,
				Note = Note,
				Organization = Organization,
				PhysicalAddress = string.IsNullOrWhiteSpace(PhysicalAddress) ? null : System.Net.NetworkInformation.PhysicalAddress.Parse(PhysicalAddress),
				ProductName = ProductName,
				SerialNumber = SerialNumber,
				State = (DeviceBase.DeviceState)State,
				Timezone = TimeZoneInfo.FindSystemTimeZoneById(Timezone),
				Link = Link,
				ReceivedDate = ReceivedDate,
				Status = (DevStatus)Status,
				Severity = (DeviceStatusDTO.SeverityLevel)Severity,
				Training = (DeviceStatusDTO.TrainingLevel)Training,
			};
		}

		public IPAddress GetIpV4Address()
		{
			// Zero is the "no address" marker, so an address that converts to 0 reads back as
			// null.
			return IPv4Address == 0L ? (IPAddress)null : NetUtils.LongToIPv4Address(IPv4Address);
		}

		/// <summary>
		/// Reflects over typeof(DeviceBaseEntity), so properties declared only in a derived class
		/// are not visited. Only writable properties outside ignoredProperties are copied. A null
		/// in the source overwrites a value here: for example, Note "x" with source Note null
		/// becomes null.
		/// </summary>
		public virtual void CopyUpdatedProperties(DeviceBaseEntity sourceEntity)
		{
			IEnumerable<PropertyInfo> properties = typeof (DeviceBaseEntity).GetProperties().Where(p => !ignoredProperties.Contains(p.Name));
			foreach (var p in properties)
			{
				if (p.CanWrite)
				{
					object o1 = p.GetValue(this);
					object o2 = p.GetValue(sourceEntity);
					// Both null: nothing to copy, and calling Equals on null would throw.
					if (o1 == null && o2 == null) continue;
					// Boxed value types and strings compare by value, so equal values are not
					// rewritten. Any other difference, including one side null, takes the source
					// value.
					if (!(o1 != null && o2 != null && o1.Equals(o2)))
					{
						p.SetValue(this, o2);
					}
				}
			}
		}
	}
}
