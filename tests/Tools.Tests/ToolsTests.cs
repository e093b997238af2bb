using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Tools.Tests
{
	public class ToolsTests
	{
		[Fact]
		public void InformationCollection_ZipsEnvironmentAndProgramInfo()
		{
			string home = ToolRunner.NewTempDir();
			var result = ToolRunner.Run("InformationCollectionCui.exe", "", home, "\n", new Dictionary<string, string> { { "HOME", home } });

			Assert.StartsWith("File Path: \n" + home, result.Out);
			string zip = Directory.GetFiles(home, "RENRILIO_Information_*.zip").Single();
			using (ZipArchive archive = ZipFile.OpenRead(zip))
			{
				string environment = new StreamReader(archive.GetEntry("environment.txt").Open()).ReadToEnd();
				Assert.Matches(@"Total Memory=+\r?\nTotal: [1-9]\d* GB", environment);
				string program = new StreamReader(archive.GetEntry("renrilio.txt").Open()).ReadToEnd();
				Assert.Contains("RENRILIO not installed", program);
			}
		}

		[Fact]
		public void ChangeHttpsCertificate_WithoutManagerOrAgent_ExitsWithError()
		{
			var result = ToolRunner.Run("ChangeHttpsCertificate.exe", "", ToolRunner.NewTempDir());

			Assert.Equal(1, result.ExitCode);
			Assert.StartsWith("Error: Neither the Manager", result.Err);
		}

		[Fact]
		public void ChangeHttpsCertificate_SelectedCertificate_WrittenToAgentConfigBeforeFailedRestart()
		{
			string dir = ToolRunner.NewTempDir();
			File.WriteAllText(Path.Combine(dir, "mcagent.exe"), "");
			string config = "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"CertThumbPrint\" value=\"OLD\"/></appSettings></configuration>";
			File.WriteAllText(Path.Combine(dir, "mcagent.exe.config"), config);
			// Mono lists a LocalMachine certificate with its key when the key is in the machine's key container named by the certificate's hash.
			using (var rsa = new RSACryptoServiceProvider(2048))
			{
				var builder = new Mono.Security.X509.X509CertificateBuilder(3) { SerialNumber = Guid.NewGuid().ToByteArray(), IssuerName = "CN=ChangeHttpsCertificate test", SubjectName = "CN=ChangeHttpsCertificate test", NotBefore = DateTime.UtcNow, NotAfter = DateTime.UtcNow.AddDays(1), SubjectPublicKey = rsa, Hash = "SHA256" };
				var cert = new X509Certificate2(builder.Sign(rsa));
				var key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BitConverter.ToString(new Mono.Security.X509.X509Certificate(cert.RawData).Hash).Replace("-", ""), Flags = CspProviderFlags.UseMachineKeyStore });
				key.ImportParameters(rsa.ExportParameters(true));
				key.PersistKeyInCsp = true;
				var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
				store.Open(OpenFlags.ReadWrite);
				store.Add(cert);
				try
				{
					var cancelled = ToolRunner.Run("ChangeHttpsCertificate.exe", "", dir, "\n");
					Assert.Equal(0, cancelled.ExitCode);
					Assert.Equal(config, File.ReadAllText(Path.Combine(dir, "mcagent.exe.config")));

					var result = ToolRunner.Run("ChangeHttpsCertificate.exe", "", dir, "1\n1\ny\n");

					Assert.Contains("Subject: CN=ChangeHttpsCertificate test", result.Out);
					Assert.Contains($"key=\"CertThumbPrint\" value=\"{cert.Thumbprint}\"", File.ReadAllText(Path.Combine(dir, "mcagent.exe.config")));
					Assert.Equal("Error: The service could not be restarted.", result.Err.Trim());
					Assert.Equal(1, result.ExitCode);
				}
				finally
				{
					store.Remove(cert);
					store.Close();
					key.PersistKeyInCsp = false;
					key.Clear();
				}
			}
		}

		[Fact]
		public void Mkcert_CreatesSelfSignedCertificateWithIpAltName()
		{
			var result = ToolRunner.Run("mkcert.exe", "-sn \"Test Device App\" -san 127.0.0.1", ToolRunner.NewTempDir());

			Assert.Equal(0, result.ExitCode);
			string hash = result.Out.Trim();
			var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);
			try
			{
				X509Certificate2 cert = store.Certificates.Find(X509FindType.FindByThumbprint, hash, false).Cast<X509Certificate2>().Single();
				Assert.Equal("CN=Test Device App", cert.Subject);
				X509Extension san = cert.Extensions.Cast<X509Extension>().Single(e => e.Oid.Value == "2.5.29.17");
				Assert.Contains("87-04-7F-00-00-01", System.BitConverter.ToString(san.RawData)); // iPAddress [7] 127.0.0.1
				store.Remove(cert);
			}
			finally
			{
				store.Close();
			}
		}
	}
}
