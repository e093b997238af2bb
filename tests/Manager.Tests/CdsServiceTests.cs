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
	/// 006's SOAP service hosted as 015's SelfHost hosts its /ws/basic/ endpoint, called through 046's LCdsClient.
	/// </summary>
	public class CdsServiceTests : IDisposable
	{
		private readonly ServiceHost m_host;
		private readonly string m_url;

		public CdsServiceTests()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			m_url = $"http://127.0.0.1:{port}/ws/basic/";

			m_host = new ServiceHost(typeof(LCdsService), new Uri(m_url));
			m_host.Description.Name = "CdsServiceSoap";
			m_host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
			var binding = new BasicHttpBinding { Name = "CdsServiceSoap", Namespace = "http://www.selnevel.com/ns/active/cds/" };
			var ep = m_host.AddServiceEndpoint(typeof(Selnevel.BRIDEMEX.MC.CdsService.CdsServiceSoap), binding, m_url);
			ep.Name = "CdsServiceSoap";
			ep.EndpointBehaviors.Add(new CdsSoapEndpointBehavior());
			m_host.Open();
			// Mono's ServiceHost.Open leaves an ambient transaction on the opening thread; SQLite connections opened later
			// on this thread would enlist in it and lock each other out.
			Transaction.Current = null;
		}

		public void Dispose()
		{
			m_host.Close();
		}

		[Fact]
		public void WsdlAndTestCommunication()
		{
			using (var web = new WebClient())
			{
				Assert.Contains("testCommunication", web.DownloadString(m_url + "?wsdl"));
			}
			var result = new LCdsClient(m_url).TestCommunication("AAA00001", false);
			Assert.Equal("01010000", result.result.resultCode.ToString("x8"));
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
