using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Application;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Firmware;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Supply;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks.Report;
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Manager.Tests
{
	/// <summary>The report task's supply, firmware and application reports, built as CSV files.</summary>
	public class PrinterReportTests
	{
		static void Report(Guid i_id, PrinterStatusDto i_status) => TaskControlProvider.HookSubtaskInstanceResult(new SubtaskInstanceDTO { DeviceId = i_id, Hooker = "Status",
			Result = JsonConvert.SerializeObject(new DeviceStatusDTO { Mixer = PrinterStatusDto.MixerName, ReceivedDate = DateTime.UtcNow, StatusJson = JsonConvert.SerializeObject(i_status) }) });

		[Fact]
		public void NoResponseAfterAStatusIsStoredAsTheLastStatusAgain()
		{
			var id = PrinterPluginTests.AddPrinter("SN0006", "127.0.0.36");
			Report(id, new PrinterStatusDto { Status = DevStatus.Up, Alerts = { new AlertDto { PrtAlertCode = 8, PrtAlertSeverityLevel = 3, PrtAlertTrainingLevel = 3, PrtAlertGroup = 13 } } });
			Report(id, new PrinterStatusDto { Status = DevStatus.Noresponse });

			using (var node = new NodeProvider())
			{
				var last = node.GetLastDeviceStatus(id);
				Assert.Equal(DevStatus.Up, last.Status);
				Assert.True(last.SameAsPrev);
				Assert.Equal(new[] { 8 }, node.GetDeviceAlerts(id));
			}
		}

		/// <summary>A changed status after an unchanged one is a row of its own: the unchanged run keeps its row.</summary>
		[Fact]
		public void AChangedStatusAfterAnUnchangedOneIsAddedAsANewRow()
		{
			var id = PrinterPluginTests.AddPrinter("SN0007", "127.0.0.37");
			var jam = new AlertDto { PrtAlertCode = 8, PrtAlertSeverityLevel = 3, PrtAlertTrainingLevel = 3, PrtAlertGroup = 13 };
			Report(id, new PrinterStatusDto { Status = DevStatus.Up, Alerts = { jam } });
			Report(id, new PrinterStatusDto { Status = DevStatus.Up, Alerts = { jam } });
			Report(id, new PrinterStatusDto { Status = DevStatus.Up });

			using (var node = new NodeProvider())
				Assert.Equal(new[] { false, true, false }, node.GetDeviceStatuses(id).Reverse().Select(s => s.SameAsPrev));
		}

		[Fact]
		public void SupplyFirmwareAndApplicationReportsListThePrintersStoredValues()
		{
			var id = PrinterPluginTests.AddPrinter("SN0005", "127.0.0.35");
			// The status monitor's report (its supplies become the printer's yields) and the inventory scan's firmware and application.
			var status = new PrinterStatusDto { Status = DevStatus.Up, PrtMarkerLifeCount = 500, Supplies = { new MarkerSuppliesDto { PrtMarkerSuppliesIndex = 1, PrtMarkerSuppliesMarkerIndex = 1,
				PrtMarkerSuppliesClass = 3, PrtMarkerSuppliesType = 3, PrtMarkerSuppliesMaxCapacity = 100, PrtMarkerSuppliesLevel = 42, PrtMarkerSuppliesDescription = "Black Toner" } } };
			Report(id, status);
			using (var node = new NodeProvider())
			{
				node.SetResources(new[] { new Firmware(id, new FirmwareDto { Type = FirmwareType.Main, Name = "Main", Version = "12.34" }) });
				node.SetResources(new[] { new Application(id, new InstalledApplication { Application = new ApplicationDto { Id = "app-1", Name = "Scan Helper", Version = "2.0",
					Status = ApplicationDto.AppStatus.Started, Platform = ApplicationDto.ApplicationPlatform.Aladdin } }) });
			}
			var commons = new CommonSettings { Format = "Csv", Language = "en", AnyRegion = true, RegionIds = new Guid[0] };
			string Csv(ReportTaskReportBase report, object settings)
			{
				using (var file = report.CreateReport(JsonConvert.SerializeObject(settings), commons))
					return Encoding.UTF8.GetString(file.ToArray());
			}

			Assert.Contains("Black Toner", Csv(new SupplyReportTaskReport(), new { devices = Guid.Empty, supply = "all" }));
			Assert.Contains("12.34", Csv(new FirmwareReportTaskReport(), new { devices = Guid.Empty }));
			Assert.Contains("Scan Helper", Csv(new ApplicationReportTaskReport(), new { devices = Guid.Empty, reportType = "application" }));
			Assert.Contains("printer SN0005", Csv(new ApplicationReportTaskReport(), new { devices = Guid.Empty, reportType = "device" }));
		}
	}
}
