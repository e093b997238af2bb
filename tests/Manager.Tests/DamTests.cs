using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Xunit;
using DamLicense = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.License;

namespace Manager.Tests
{
	/// <summary>
	/// A licence upload as api/v1/storages runs it: the storage action named by the request's action
	/// (License) through the Manager's action factory, saving through the StorageManager.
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
