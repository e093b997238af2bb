using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.GetCertificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.StorageActions;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Manager.Tests
{
	public class DcmManagerTests
	{
		[Fact]
		public void SecurityPolicyMasterIsAddedUpdatedAndDeleted()
		{
			using (var provider = new PrinterDcmProvider())
			{
				var master = new SecurityPolicyMaster { Name = "strict", Version = "1.0", Num3 = 42, Str1 = "tls1.2" };
				master.SetBool(5, true);
				provider.SetSecurityPolicyMaster(master);

				var read = provider.GetSecurityPolicyMaster(master.MasterId);
				Assert.Equal("strict", read.Name);
				Assert.Equal(42, read.Num3);
				Assert.True(read.GetBool(5));
				Assert.NotNull(read.LastModified);

				read.Name = "strict-2";
				provider.SetSecurityPolicyMaster(read);
				Assert.Equal(new[] { "strict-2" }, provider.GetSecurityPolicyMasters().Where(m => m.MasterId == master.MasterId).Select(m => m.Name));

				Assert.Equal("strict-2", provider.DeleteSecurityPolicyMaster(master.MasterId).Name);
				Assert.Null(provider.GetSecurityPolicyMaster(master.MasterId));
				Assert.Null(provider.DeleteSecurityPolicyMaster(master.MasterId));
			}
		}

		[Fact]
		public void DscMonitorItemAndItsLogEntryAreKept()
		{
			var device = NodeTests.SeedDevice("dcm-monitored", "127.0.0.41");
			using (var provider = new PrinterDcmProvider())
			{
				var items = provider.AddOrUpdateDscMonitorItems(new DscMonitorItems("watch", new[] { "network/ipv4", "security/tls" }, new[] { "network" }));
				var read = provider.GetDscMonitorItems(items.MonitorItemsId);
				Assert.Equal(new[] { "network/ipv4", "security/tls" }, read.Nodes);
				Assert.Equal(new[] { "network" }, read.Groups);

				var dcmId = Guid.NewGuid();
				var at = DateTime.UtcNow.AddMinutes(-5);
				var log = provider.AddDscMonitorLog(device, at, DscMonitorLogStatus.Differed, dcmId, "watch.dcm", "spec-1",
					new[] { new DscMonitorDiff { Path = "security/tls", Expected = "on", Actual = "off" } });

				var digest = Assert.Single(provider.GetDscMonitorLogs(device, null));
				Assert.Equal(DscMonitorLogStatus.Differed, digest.Status);
				Assert.Equal(1, digest.NumOfDiffs);
				Assert.Equal("off", provider.GetDscMonitorLog(log.LogId).Diffs.Single().Actual);

				provider.UpdateDscMonitorLogLastModified(log.LogId, at.AddMinutes(3));
				Assert.Equal(log.LogId, provider.GetLastDscMonitorLog(device, dcmId).LogId);
				provider.PurgeDscMonitorLogs(at.AddMinutes(1));
				Assert.NotNull(provider.GetDscMonitorLog(log.LogId));
			}
		}

		private static readonly byte[] Der = Convert.FromBase64String("MIICAjCCAWugAwIBAgIUR+fAVfxNQvKhfdr4slBNrhCxu3cwDQYJKoZIhvcNAQELBQAwEzERMA8GA1UEAwwIZGNtLXRlc3QwHhcNMjYxMjEzMTUyMDI2WhcNMzYxMjEwMTUyMDI2WjATMREwDwYDVQQDDAhkY20tdGVzdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAngjVyyE56SHmyfh0tVJKj8+SXGIc8xL2V7udFvzgvz+TlS5qeUd3Yh9a1kw/jHfnJh6ED2N4AVrJ7K3DsFpar9ay17OmRH8p0gfS6Qvn/lJOqLyttbQ9pe+QrFf1Ec6sSUcE3FcP6hLRMKZsxEeAL0HeeSXLeUb4nOWmoSgaMEkCAwEAAaNTMFEwHQYDVR0OBBYEFHq/RHTUxRcNQKI7v4VC+m7kJX5zMB8GA1UdIwQYMBaAFHq/RHTUxRcNQKI7v4VC+m7kJX5zMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAL1/3jy0QK7h+ZXcROAxoXch9xPuMw0nKh86f1lzEDpn0AsXb81z9E/HCPH3Eh8yMIQq2lKrtOTwC/PAyZDiSFzh0HYK+PwTsLMhGV7hHe3bY55lBwX/nJzabYSzbfFV1sCPITDvWh7iQW4Vvq4KjRgIB3LyQPwpWxrbES9SFfzE=");

		[Fact]
		public void UploadedCertificateIsListed()
		{
			var subject = new CertificateStorageAction().Process(null, "dcm/certificates", "test.cer", new MemoryStream(Der), null, "127.0.0.1");
			Assert.Equal("CN=dcm-test", subject);
			using (var provider = new PrinterDcmProvider())
			{
				var cert = Assert.Single(provider.GetCerts(), c => c.Subject == "CN=dcm-test");
				Assert.False(provider.IsPkcs12(cert.CertId));
				Assert.Equal(Der, provider.GetCert(cert.CertId).RawData);
				Assert.Null(provider.GetKey(cert.CertId));
			}
		}
		[Fact]
		public void CertificatesReadFromADeviceAreListedForIt()
		{
			var device = NodeTests.SeedDevice("dcm-certs", "127.0.0.42");
			Func<byte[][], SubtaskInstanceDTO> read = certs => new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED,
				Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(new GetCertificatesSubtaskResultDto { Certs = certs, Keys = new byte[0][] }) }) };

			new GetCertificatesSubtaskHooker().Hook(read(new[] { Der }));
			using (var provider = new PrinterDcmProvider())
				Assert.Equal("CN=dcm-test", Assert.Single(provider.GetCertsInDevice(device, null)).Subject);

			new GetCertificatesSubtaskHooker().Hook(read(new byte[0][]));
			using (var provider = new PrinterDcmProvider())
				Assert.Empty(provider.GetCertsInDevice(device, null));
		}

		/// <summary>A device's encrypted .dcm: a zip of MANIFEST.MF (03.00) and the tgz of dcm.xml encrypted with AES-GCM.</summary>
		private static byte[] EncryptedDcm(string password, string targetGroups)
		{
			var pw = new DcmCryptableStringElement { XmlValue = password };
			pw.Encrypt(Crypt.GetKey(password), false);
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "src", "dcm"));
			File.WriteAllText(Path.Combine(dir, "src", "dcm", "dcm.xml"), "<device_configuration><dcm_settings><password type=\"crypt_string\">" + pw.Text +
				"</password><target_groups>" + targetGroups + "</target_groups></dcm_settings></device_configuration>");
			byte[] tgz = File.ReadAllBytes(TgzFile.Compress(Path.Combine(dir, "src"), "data.tgz"));
			byte[] salt = new byte[16];
			RandomNumberGenerator.Create().GetBytes(salt);
			byte[] enc = DcmEncryption.EncryptByte_AESGCM(PBKDF2.GetBytes(password, salt, 1000, 32), tgz, out var iv, out var tag);
			Directory.CreateDirectory(Path.Combine(dir, "zip"));
			File.WriteAllBytes(Path.Combine(dir, "zip", "data.enc"), enc);
			new DcmManifestInfo { Version = "03.00", FileType = "dcm", Digest = DcmElement.ToHexString(SHA256.Create().ComputeHash(tgz)),
				Salt = DcmElement.ToHexString(salt), Iv = DcmElement.ToHexString(iv), Tag = DcmElement.ToHexString(tag) }.CreateManifestFile(Path.Combine(dir, "zip", "MANIFEST.MF"));
			new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(dir, "data.dcm"), Path.Combine(dir, "zip"), false, null);
			return File.ReadAllBytes(Path.Combine(dir, "data.dcm"));
		}

		[Fact]
		public void UploadedEncryptedDcmDataIsDecryptedAnalysedAndStored()
		{
			byte[] dcm = EncryptedDcm("s3cret", "address_book_settings");
			Func<string, string, Stream, Selnevel.BRIDEMEX.MC.Node.Storage.Model.StorageFile> save = (l, f, st) => new StorageManager().Save(l, f, st);

			Assert.Throws<ArgumentException>(() => new DcmDataStorageAction().Process(save, "backup/wrong", "b.dcm", new MemoryStream(dcm), null, "127.0.0.1"));

			var data = (DcmData)new DcmDataStorageAction().Process(save, "backup/s3cret", "b.dcm", new MemoryStream(dcm), null, "127.0.0.1");
			Assert.Equal(0x40, data.CommandCategory);
			using (var provider = new PrinterDcmProvider())
				Assert.Equal("s3cret", provider.GetDcmData(data.DcmId).Password);
			using (var stored = new StorageManager().Load(data.LogicalPath))
			using (var ms = new MemoryStream())
			{
				stored.CopyTo(ms);
				Assert.Equal(dcm, ms.ToArray());
			}
		}

		[Fact]
		public void SecurityPolicyReviseErrorIsLoggedWithItsAudit()
		{
			var device = NodeTests.SeedDevice("dcm-audited", "127.0.0.43");
			var audit = new SecurityPolicyAuditResultDto { Status = SecurityPolicyAuditLogStatus.DifferedAndReviseError, Master = new SecurityPolicyBase { Version = "1.0" },
				Log = new SecurityPolicyLogDto { ChangedCount = 7, LoggedAt = DateTime.UtcNow, Version = "1.0" } };
			var sub = new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
				Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(audit) }) };

			new SecurityPolicyMonitorSubtaskHooker().Hook(sub);

			var detail = JsonConvert.DeserializeObject<SecurityPolicyAuditSubtaskResultDto>(JsonConvert.DeserializeObject<SubtaskResultDTO>(sub.Result).Detail);
			using (var provider = new PrinterDcmProvider())
			{
				var log = Assert.Single(provider.GetSecuritPolicyLogs(device));
				Assert.Equal(7, log.ChangedCount);
				var auditLog = provider.GetAuditLogByLogId(log.LogId);
				Assert.Equal(SecurityPolicyAuditLogStatus.DifferedAndReviseError, auditLog.Status);
				Assert.Equal(auditLog.AuditLogId, detail.AuditLogId);
			}
		}

		[Fact]
		public void RepeatedUnchangedDscMonitorResultKeepsOneLog()
		{
			var device = NodeTests.SeedDevice("dcm-dsc-same", "127.0.0.44");
			var dcmId = Guid.NewGuid();
			Func<SubtaskInstanceDTO> run = () => new DscMonitorSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED,
				EndedDate = DateTime.UtcNow, Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(new DscMonitorSubtaskResultDto {
					Results = new[] { new DscMonitorResult { DcmId = dcmId, Filename = "m.dcm", DeviceSpecId = "spec-1", Status = DscMonitorLogStatus.NoDifference, Diffs = new DscMonitorDiff[0] } } }) }) });

			run();
			run();
			using (var provider = new PrinterDcmProvider())
				Assert.Equal(DscMonitorLogStatus.NoDifference, Assert.Single(provider.GetDscMonitorLogs(device, null)).Status);
		}
	}
}
