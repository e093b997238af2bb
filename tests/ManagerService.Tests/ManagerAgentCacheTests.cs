using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace ManagerService.Tests
{
	public partial class ManagerAgentTests
	{
		[Fact]
		public void FileInTheManagersStorageIsServedFromTheAgentsCache()
		{
			var id = Guid.NewGuid();
			var zip = new MemoryStream();
			using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
			using (var manifest = new StreamWriter(archive.CreateEntry("META-INF/MANIFEST.MF").Open()))
				manifest.Write($"Application-Id: {id}\r\nBundle-Name: Cache\r\nBundle-Version: 1.0\r\n");
			var upload = new MultipartFormDataContent { { new ByteArrayContent(zip.ToArray()), "file", "cache.jar" } };
			Assert.Equal(HttpStatusCode.OK, Manager.Send(HttpMethod.Post, "api/v1/storages/apps/cache.jar?action=Application", null, Manager.Cookie, r => r.Content = upload).StatusCode);

			// The agent fetches it from the Manager's storage (signed with its key) and serves it to anyone, as to a device.
			var cached = AgentSend(HttpMethod.Get, $"cache/public/{id}1.0");
			Assert.Equal(HttpStatusCode.OK, cached.StatusCode);
			Assert.Equal(zip.ToArray(), cached.Content.ReadAsByteArrayAsync().Result);
			Assert.Equal(HttpStatusCode.NotFound, AgentSend(HttpMethod.Get, $"cache/public/{Guid.NewGuid()}").StatusCode);
		}
	}
}
