using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds;
using System;
using System.Linq;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Configuration;
using Xunit;

namespace Manager.Tests
{
	internal static class CdsConfigFirst
	{
		/// <summary>
		/// Mono's WSDL export reads System.Web.Services' settings through WebConfigurationManager, which then puts its own
		/// config system (the runner's exe config) under ConfigurationManager. It is set up here once and this assembly's
		/// config put back, so appSettings (SiteAddress, HttpPort, HttpsPort) read after a WSDL fetch stay this assembly's.
		/// </summary>
		[ModuleInitializer]
		internal static void Load()
		{
			var flags = BindingFlags.NonPublic | BindingFlags.Static;
			var own = typeof(ConfigurationManager).GetField("configSystem", flags).GetValue(null);
			WebConfigurationManager.GetSection("system.web/webServices");
			typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", flags).Invoke(null, new[] { own });
		}
	}

	public class CdsServiceTests
	{
		/// <summary>
		/// Selnevel.BRIDEMEX.MC.CdsService's SOAP service hosted by the Manager's own SelfHost (Selnevel.BRIDEMEX.MC.Manager.WebApp) on a free port of the SiteAddress (127.0.0.2):
		/// the WSDL, testCommunication through Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds's LCdsClient on /ws/basic/, and a SOAP 1.2 request without an action
		/// on /ws/secure/, which is dispatched by its body element.
		/// </summary>
		[Fact]
		public void SelfHostServesWsdlAndTestCommunication()
		{
			var listener = new TcpListener(IPAddress.Parse(SelfHost.GetSiteAddress()), 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			string url = $"http://{SelfHost.GetSiteAddress()}:{port}/ws/";

			var selfHost = new SelfHost(0, 0, port, 0);
			selfHost.Start();
			try
			{
				using (var web = new WebClient())
				{
					Assert.Contains("testCommunication", web.DownloadString(url + "basic/?wsdl"));
					web.Headers.Add("Content-Type", "application/soap+xml; charset=utf-8");
					string reply = web.UploadString(url + "secure/", "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body>" +
						"<testCommunication xmlns=\"http://www.selnevel.com/ns/active/cds/\"><serialNumber>AAA00002</serialNumber></testCommunication></s:Body></s:Envelope>");
					Assert.Contains("<resultCode>16842752</resultCode>", reply);
				}
				var result = new LCdsClient(url + "basic/").TestCommunication("AAA00001", false);
				Assert.Equal("01010000", result.result.resultCode.ToString("x8"));
			}
			finally
			{
				selfHost.Stop();
			}
		}
	}

	public class CdsServiceOperationTests
	{
		/// <summary>
		/// Called as WCF dispatches it: Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds's client reads the devices of the reply but not its result code (its
		/// deviceVersionInfoResponseType has status and errorCode in place of result).
		/// </summary>
		[Fact]
		public void DeviceVersionInfoAnswersReportedGroupsOnly()
		{
			using (var provider = new CdsServiceProvider())
			{
				provider.SetCurrentFirmComponents(new[]
				{
					new CurrentFirmComponent { SerialNumber = "DVI00001", FirmType = "MAIN", FirmName = "", FirmVersion = "10.01" },
					new CurrentFirmComponent { SerialNumber = "DVI00001", FirmType = CurrentFirmComponent.FirmTypeFirmGroup, FirmName = "GROUP-A", FirmVersion = "01.02" },
				});
			}
			var result = new LCdsService().getDeviceVersionInfo(new getDeviceVersionInfoRequest(new[] { "DVI00001", "DVI00002" })).deviceVersionInfoResponseType;
			Assert.Equal("01140000", result.result.resultCode.ToString("x8"));
			var device = Assert.Single(result.devices);
			Assert.Equal("DVI00001", device.serialNumber);
			Assert.Equal("01.02", device.deviceFirmVersion);
			Assert.Equal("GROUP-A", device.deviceFirmVersionBelongTo);
		}

		/// <summary>
		/// An update rule saved again under its RuleId takes the new base set and firm group version.
		/// </summary>
		[Fact]
		public void UpdateRuleSavedAgainTakesTheNewValues()
		{
			var ruleId = Guid.NewGuid();
			using (var provider = new CdsServiceProvider())
			{
				provider.SetUpdateRule(new UpdateRule { RuleId = ruleId, BaseSetId = 7001, FirmGroupVersion = "01.00" });
				provider.SetUpdateRule(new UpdateRule { RuleId = ruleId, BaseSetId = 7002, FirmGroupVersion = "02.00" });
			}
			using (var provider = new CdsServiceProvider())
			{
				var rule = provider.GetUpdateRule(ruleId);
				Assert.Equal(7002, rule.BaseSetId);
				Assert.Equal("02.00", rule.FirmGroupVersion);
			}
		}
	}
}
