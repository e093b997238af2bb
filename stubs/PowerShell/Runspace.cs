// Stand-in for PowerShell's hosting API (System.Management.Automation), which no registry serves
// for .NET Framework under Mono. The runspace understands the one cmdlet that mkcert runs,
// New-SelfSignedCertificate: it makes the self-signed certificate with Mono.Security and adds it
// to the store named by -CertStoreLocation. Mono's certificates can't carry a friendly name, so
// -FriendlyName is not kept.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Mono.Security.X509;
using Mono.Security.X509.Extensions;

namespace System.Management.Automation.Runspaces
{
	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace() => new Runspace();
	}

	public class Runspace : IDisposable
	{
		public void Open()
		{
		}

		public void Dispose()
		{
		}
	}
}

namespace System.Management.Automation
{
	public class PSObject
	{
		public PSObject(object i_baseObject)
		{
			BaseObject = i_baseObject;
		}

		public object BaseObject { get; }
	}

	public class PowerShell
	{
		private static readonly Regex s_parameter = new Regex(@"\s-(\w+)\s+(""(?:`.|[^""])*""|@\(.*?\)|\(Get-Date\)\.AddYears\((\d+)\)|[^\s]+)");
		private string m_script;

		public Runspaces.Runspace Runspace { get; set; }

		public static PowerShell Create() => new PowerShell();

		public PowerShell AddScript(string i_script)
		{
			m_script = i_script;
			return this;
		}

		public Collection<PSObject> Invoke()
		{
			if (!m_script.StartsWith("New-SelfSignedCertificate "))
			{
				throw new NotSupportedException(m_script);
			}
			var parameters = s_parameter.Matches(m_script).Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m);
			string subject = Unquote(parameters["Subject"].Groups[2].Value);
			var dnsNames = new List<string>();
			var ipAddresses = new List<string>();
			if (parameters.TryGetValue("DnsName", out Match dns))
			{
				dnsNames.AddRange(dns.Groups[2].Value.Split(',').Select(Unquote));
			}
			if (parameters.TryGetValue("TextExtension", out Match text))
			{
				foreach (Match entry in Regex.Matches(Unquote(text.Groups[2].Value.Trim('@', '(', ')')).Replace("2.5.29.17={text}", ""), @"(DNS|IPAddress)=([^&]+)"))
				{
					(entry.Groups[1].Value == "DNS" ? dnsNames : ipAddresses).Add(entry.Groups[2].Value);
				}
			}
			int years = parameters.TryGetValue("NotAfter", out Match notAfter) ? int.Parse(notAfter.Groups[3].Value) : 1;

			using (RSA rsa = new RSACryptoServiceProvider(2048))
			{
				var builder = new X509CertificateBuilder(3)
				{
					SerialNumber = Guid.NewGuid().ToByteArray(),
					IssuerName = subject,
					SubjectName = subject,
					NotBefore = DateTime.UtcNow,
					NotAfter = DateTime.UtcNow.AddYears(years),
					SubjectPublicKey = rsa,
					Hash = "SHA256"
				};
				if (dnsNames.Any() || ipAddresses.Any())
				{
					builder.Extensions.Add(new SubjectAltNameExtension(null, dnsNames.ToArray(), ipAddresses.ToArray(), null));
				}
				var pkcs12 = new PKCS12 { Password = "" };
				pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(rsa)));
				pkcs12.AddPkcs8ShroudedKeyBag(rsa);
				var cert = new X509Certificate2(pkcs12.GetBytes(), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
				string[] location = Unquote(parameters["CertStoreLocation"].Groups[2].Value).Split('\\');
				var store = new System.Security.Cryptography.X509Certificates.X509Store(location[2], (StoreLocation)Enum.Parse(typeof(StoreLocation), location[1]));
				store.Open(OpenFlags.ReadWrite);
				store.Add(cert);
				store.Close();
				return new Collection<PSObject> { new PSObject(cert) };
			}
		}

		private static string Unquote(string i_value)
		{
			i_value = i_value.Trim();
			if (i_value.StartsWith("\"") && i_value.EndsWith("\""))
			{
				i_value = i_value.Substring(1, i_value.Length - 2);
			}
			return Regex.Replace(i_value, "`(.)", "$1");
		}
	}
}
