using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Xunit;

namespace Manager.Tests
{
	public class PrinterPluginTests
	{
		internal static PrinterDto NewPrinter(string serial, string ipv4)
		{
			return new PrinterDto
			{
				DeviceId = Guid.NewGuid(), DeviceName = "printer " + serial, DeviceType = PrinterDto.DeviceTypeName,
				IPv4Address = IPAddress.Parse(ipv4), Manufacturer = "Selnevel", ProductName = "PR-2", SerialNumber = serial,
				PhysicalAddress = PhysicalAddress.Parse("0000853A0B" + serial.Substring(serial.Length - 2)), Timezone = TimeZoneInfo.Utc, NumOfColors = 4
			};
		}

		[Fact]
		public void PrinterAddedThroughTheDeviceAccessorIsInNodesDeviceList()
		{
			var dto = NewPrinter("SN0001", "127.0.0.31");
			Assert.True(NodeProvider.AddOrUpdateConcreteDevices("Printer", JsonConvert.SerializeObject(new[] { dto })));

			using (var node = new NodeProvider())
			{
				var device = node.GetDevices().Single(d => d.SerialNumber == "SN0001");
				Assert.Equal("Printer", device.DeviceType);
				Assert.Equal(IPAddress.Parse("127.0.0.31"), device.IPv4Address);
				var printer = JsonConvert.DeserializeObject<PrinterDto>(NodeProvider.GetConcreteDevice(device.DeviceId));
				Assert.Equal(4, printer.NumOfColors);
			}
			// Sent again (rediscovered), the same printer is updated, not added twice.
			dto.DeviceName = "renamed";
			NodeProvider.AddOrUpdateConcreteDevices("Printer", JsonConvert.SerializeObject(new[] { dto }));
			using (var node = new NodeProvider())
				Assert.Equal("renamed", node.GetDevices().Single(d => d.SerialNumber == "SN0001").DeviceName);
		}
	}
}
