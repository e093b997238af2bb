using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ManagerService.Tests
{
	public class DcmServiceTests : IClassFixture<ManagerFixture>
	{
		readonly ManagerFixture m_manager;

		public DcmServiceTests(ManagerFixture i_manager)
		{
			m_manager = i_manager;
		}

		HttpResponseMessage Upload(string i_path, byte[] i_file, string i_name)
		{
			var upload = new MultipartFormDataContent { { new ByteArrayContent(i_file), "file", i_name } };
			return m_manager.Send(HttpMethod.Post, "api/v1/storages/" + i_path, null, m_manager.Cookie, r => r.Content = upload);
		}

		/// <summary>The path names the backup and its password; the list shows the backup without the password.</summary>
		[Fact]
		public void EncryptedConfigurationBackupIsUploadedAndViewedWithoutItsPassword()
		{
			byte[] dcm = DcmTestData.EncryptedDcm("s3cret", "address_book_settings");
			Assert.Equal(HttpStatusCode.BadRequest, Upload("office/wrong?action=DcmData", dcm, "office.dcm").StatusCode);

			var stored = JToken.Parse(Upload("office/s3cret?action=DcmData", dcm, "office.dcm").Content.ReadAsStringAsync().Result);
			var view = m_manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/data/manage/dcmdata/" + (string)stored["dcmId"]);
			Assert.Equal("office", (string)view["name"]);
			Assert.Equal(0x40, (long)view["commandcategory"]);
			Assert.Null(view["password"]);
		}

		[Fact]
		public void UploadedCertificateIsListedVerifiedAndDeleted()
		{
			Assert.Equal(HttpStatusCode.OK, Upload("dcm/certificates?action=Certificate", DcmTestData.Der, "test.cer").StatusCode);
			var cert = m_manager.Json(HttpMethod.Post, "api/v1/plugin/dcm/certificates?removable=false&cert=cert", new { })["data"].Single(c => (string)c["subject"] == "CN=dcm-test");
			var id = (string)cert["certId"];

			var verifying = (string)m_manager.Json(HttpMethod.Post, "api/v1/plugin/dcm/certificates/verify?iscert=true", new { });
			for (int i = 0; i < 60 && (bool)m_manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/certificates/verify/" + verifying); i++)
				Thread.Sleep(500);
			Assert.NotEqual(0, (int)m_manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/certificates/" + id)["valid"]);

			Assert.Equal(id, (string)m_manager.Json(HttpMethod.Delete, "api/v1/plugin/dcm/certificates/" + id)["certId"]);
			Assert.Equal(HttpStatusCode.NotFound, m_manager.Send(HttpMethod.Get, "api/v1/plugin/dcm/certificates/" + id, null, m_manager.Cookie).StatusCode);
		}
	}
}
