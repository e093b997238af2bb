using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.ServiceModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds;
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Transactions;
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

	/// <summary>
	/// 006's SOAP service hosted as 015's SelfHost hosts it (ServiceHost of LCdsService, WSDL over HTTP GET,
	/// CdsSoapEndpointBehavior) on a free 127.0.0.1 port.
	/// </summary>
	public class CdsServiceTests
	{
		private static ServiceHost Host(string i_path, Binding i_binding, out string o_url)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			o_url = $"http://127.0.0.1:{port}/ws/{i_path}/";

			var host = new ServiceHost(typeof(LCdsService), new Uri(o_url));
			host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
			i_binding.Namespace = "http://www.selnevel.com/ns/active/cds/";
			var ep = host.AddServiceEndpoint(typeof(Selnevel.BRIDEMEX.MC.CdsService.CdsServiceSoap), i_binding, o_url);
			ep.EndpointBehaviors.Add(new CdsSoapEndpointBehavior());
			host.Open();
			// Mono's ServiceHost.Open leaves an ambient transaction on the opening thread; SQLite connections opened later
			// on this thread would enlist in it and lock each other out.
			Transaction.Current = null;
			return host;
		}

		[Fact]
		public void BasicEndpointServesWsdlAndTestCommunication()
		{
			var host = Host("basic", new BasicHttpBinding(), out string url);
			try
			{
				using (var web = new WebClient())
				{
					Assert.Contains("testCommunication", web.DownloadString(url + "?wsdl"));
				}
				var result = new LCdsClient(url).TestCommunication("AAA00001", false);
				Assert.Equal("01010000", result.result.resultCode.ToString("x8"));
			}
			finally
			{
				host.Close();
			}
		}

		/// <summary>
		/// The secure endpoint speaks SOAP 1.2; a request without an action is dispatched by its body element.
		/// </summary>
		[Fact]
		public void SecureEndpointDispatchesByBodyElement()
		{
			var host = Host("secure", new CustomHttpBinding(false, true, false), out string url);
			try
			{
				using (var web = new WebClient())
				{
					web.Headers.Add("Content-Type", "application/soap+xml; charset=utf-8");
					string reply = web.UploadString(url, "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body>" +
						"<testCommunication xmlns=\"http://www.selnevel.com/ns/active/cds/\"><serialNumber>AAA00002</serialNumber></testCommunication></s:Body></s:Envelope>");
					Assert.Contains("<resultCode>16842752</resultCode>", reply);
				}
			}
			finally
			{
				host.Close();
			}
		}
	}

	public class CdsServiceOperationTests
	{
		/// <summary>
		/// Called as WCF dispatches it: 046's generated client can't read this reply under Mono, which drops the
		/// MessageParameter name of a returned part (only message-contract operations such as testCommunication come back).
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
	}
}
