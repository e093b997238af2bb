using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Xunit;
using DamApplication = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.Application;
using DamLicense = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.License;

namespace Manager.Tests
{
	/// <summary>
	/// 039's uploads as api/v1/storages runs them: the storage action named by the request's action
	/// (Application, License) through the Manager's action factory, saving through the StorageManager.
	/// </summary>
	public class DamTests
	{
		static readonly IPrincipal Admin = new GenericPrincipal(new GenericIdentity("admin"), new[] { "Admin" });

		static object Upload(string i_action, string i_path, string i_fileName, byte[] i_content)
		{
			var action = new NamedInstanceFactory<StorageActionC>(StorageActionC.Postfix).Create(i_action);
			return action.Process((path, name, stream) => new StorageManager().Save(path, name, stream), i_path, i_fileName, new MemoryStream(i_content), Admin, "127.0.0.1");
		}

		[Fact]
		public void AnUploadedApplicationPackageIsRecordedFromItsManifest()
		{
			var id = Guid.NewGuid();
			var package = new MemoryStream();
			using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
			using (var manifest = new StreamWriter(zip.CreateEntry("META-INF/MANIFEST.MF").Open()))
				manifest.Write($"Application-Id: {id}\nBundle-Name: Scan App\nBundle-Version: 1.2.0\nBundle-Vendor: Stand-in\n");

			var result = Upload("Application", "public/app", "scan.jar", package.ToArray());

			Assert.IsType<DamApplication>(result);
			using (var provider = new PrinterDamProvider())
				Assert.Equal("Scan App", provider.GetApplication(id, "1.2.0").Name);
		}

		[Fact]
		public void AnUploadedLicenceFileIsRecordedWithItsSerialNumbers()
		{
			var fileId = Guid.NewGuid();
			var licence = $"LicenseFile-Id: {fileId}\nLicenseFile-Version: 1\nSerial-No: SN0001\nApplication-Id: {Guid.NewGuid()}\nLicense-Category: Product\n";

			var result = Upload("License", "public/lic", "scan.lic", Encoding.UTF8.GetBytes(licence));

			Assert.IsType<DamLicense>(result);
			using (var provider = new PrinterDamProvider())
				Assert.Equal(new[] { "SN0001" }, provider.GetLicense(fileId).SerialNos.ToArray());
		}
	}
}
