using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.ServiceModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds;
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xunit;

namespace Manager.Tests
{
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
			var ep = m_host.AddServiceEndpoint(typeof(CdsServiceSoap), binding, m_url);
			ep.Name = "CdsServiceSoap";
			ep.EndpointBehaviors.Add(new CdsSoapEndpointBehavior());
			m_host.Open();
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
			var result = new LCdsClient(m_url).GetDeviceVersionInfo(new[] { "DVI00001", "DVI00002" });
			Assert.Equal("01140000", result.result.resultCode.ToString("x8"));
			var device = Assert.Single(result.devices);
			Assert.Equal("DVI00001", device.serialNumber);
			Assert.Equal("01.02", device.deviceFirmVersion);
			Assert.Equal("GROUP-A", device.deviceFirmVersionBelongTo);
		}
	}
}
