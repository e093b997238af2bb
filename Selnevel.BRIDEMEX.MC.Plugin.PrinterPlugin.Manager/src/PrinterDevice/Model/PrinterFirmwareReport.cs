using System;
using System.Net;
using System.Net.NetworkInformation;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model
{
	/// <summary>
	/// A printer and the version of each of its firmwares; slot i holds FirmwareType i + 1.
	/// </summary>
	public class PrinterFirmwareReport
	{
		public static readonly int FIRMWARE_TYPE_COUNTS = Enum.GetValues(typeof(FirmwareType)).Length;

		public Guid DeviceId { get; set; }
		public string DeviceName { get; set; }
		public string SerialNumber { get; set; }
		public string ProductName { get; set; }
		public string Manufacturer { get; set; }
		public IPAddress IPv4Address { get; set; }
		public string Hostname { get; set; }
		public PhysicalAddress MacAddress { get; set; }
		public string[] Firmwares { get; set; }
	}
}
