using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Controllers;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Manager.Tests
{
	public class FirmwareTests
	{
		private const string SetId = "10000000000000000001";
		private const string PastSetId = "10000000000000001001";

		private static string MakeArchive(string folder) => global::Tests.Shared.FirmwareArchive.Make(folder, SetId, PastSetId);

		private static RegisterProgressInfo WaitWhile(RegisterProgress busy)
		{
			for (int i = 0; i < 300 && ThreadManager.Instance.GetProgress().Progress == busy; i++)
			{
				Thread.Sleep(100);
			}
			return ThreadManager.Instance.GetProgress();
		}

		private static readonly long BaseSetId = long.Parse(SetId.Substring(0, 17));

		/// <summary>
		/// Upload checks the archive (ApprovalPending), register stores the firmware group and base set (Ended); once per run.
		/// </summary>
		private static readonly Lazy<RegisterProgressInfo[]> Registered = new Lazy<RegisterProgressInfo[]>(() =>
		{
			string shared = Path.Combine(Path.GetTempPath(), "dfu-" + Guid.NewGuid().ToString("N"));
			string upload = Path.Combine(shared, "Firm\\Temp", Guid.NewGuid().ToString());
			Directory.CreateDirectory(upload);
			Assert.Equal(RegisterPostingResult.Success, ThreadManager.Instance.StartFileUpload(MakeArchive(upload), shared));
			var uploaded = WaitWhile(RegisterProgress.Uploading);
			Assert.Equal(RegisterPostingResult.Success, ThreadManager.Instance.StartRegistFirmware(UpdateRange.All, shared));
			return new[] { uploaded, WaitWhile(RegisterProgress.Registering) };
		});

		/// <summary>
		/// The firmware update as the device stand-in runs it against the SOAP service (Selnevel.BRIDEMEX.MC.CdsService): it reports its version, asks
		/// for its delivery info, confirms it, asks for the download info, posts download end, update start and update end; the delivery ends Complete.
		/// </summary>
		private static readonly Lazy<long> Updated = new Lazy<long>(() =>
		{
			_ = Registered.Value;
			const string serial = "AAA00010";
			var service = new LCdsService();
			var old = new[] { new firmComponentType { firmType = "MAIN", firmVersion = "00.50" } };
			var version = service.postVersionInfo(new postVersionInfoRequest(serial, new versionInfoRequestType { areaCode = "JP", currentFirmComponentList = old })).versionInfoResponse;
			Assert.True(version.resultCode >= 0, version.resultCode.ToString("x8") + " " + version.details);
			var delivery = service.getDeliveryInfo(new getDeliveryInfoRequest(serial)).deliveryInfoResponse;
			Assert.True(delivery.deliveryId != 0, delivery.result.resultCode.ToString("x8") + " " + delivery.result.details);
			Assert.Equal(BaseSetId, delivery.deliveryInfo.installSetInfo.baseSetInfo.baseSetId);
			var reservation = service.confirmReservation(new confirmReservationRequest(serial, delivery.deliveryId)).reservationResponse;
			Assert.True(reservation.result.resultCode >= 0, reservation.result.resultCode.ToString("x8") + " " + reservation.result.details);
			var download = service.getFirmDownloadInfo(new getFirmDownloadInfoRequest(serial, new firmDownloadInfoRequestType { deliveryId = delivery.deliveryId, currentFirmComponentList = old })).firmDownloadInfoResponse;
			Assert.True(download.result.resultCode >= 0, download.result.resultCode.ToString("x8") + " " + download.result.details);
			Assert.Contains(download.dlFirmComponentList, c => c.firmComponentInfo.firmType == "MAIN" && c.dlFileInfoList[0].fileUrl.EndsWith("main01.00.bin"));
			var ok = new responseType { resultCode = 0 };
			var posted = new[]
			{
				service.postDownloadEnd(new postDownloadEndRequest(serial, new downloadEndRequestType { deliveryId = delivery.deliveryId, result = ok })).downloadEndResponse,
				service.postUpdateStart(new postUpdateStartRequest(serial, delivery.deliveryId)).updateStartResponse,
				service.postUpdateEnd(new postUpdateEndRequest(serial, new updateEndRequestType { deliveryId = delivery.deliveryId, result = ok,
					currentFirmComponentList = new[] { new firmComponentType { firmType = "MAIN", firmVersion = "01.00" } } })).updateEndResponse,
			};
			Assert.All(posted, r => Assert.True(r.resultCode >= 0, r.resultCode.ToString("x8") + " " + r.details));
			return delivery.deliveryId;
		});

		/// <summary>
		/// The firmware update task's Agent half polls the delivery's state through the task config (Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager's configer, found by
		/// TaskControl under "FirmwareUpdate"): it sees the device's update Complete.
		/// </summary>
		[Fact]
		public void UpdateTaskReadsTheDeliveryStatusFromItsConfig()
		{
			string json = Selnevel.BRIDEMEX.MC.TaskControl.TaskControlProvider.GetTaskConfig("FirmwareUpdate", Guid.NewGuid().ToString(), "status", Updated.Value.ToString());
			Assert.Equal(Selnevel.BRIDEMEX.MC.DTO.MA.DeliveryStatus.Complete, Newtonsoft.Json.JsonConvert.DeserializeObject<Selnevel.BRIDEMEX.MC.DTO.MA.FirmDeliveryBase>(json).Status);
		}
	}

	public class FirmwareLCdsTests
	{
		/// <summary>The LCDS connection test (DfusController's lcds/testcommunication) against a port where nothing answers.</summary>
		[Fact]
		public void LCdsConnectionTestFailsWhereNothingAnswers()
		{
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Assert.False(new DfusController().LCdsTestCommunication($"http://127.0.0.1:{port}/ws/basic/"));
		}
	}
}
