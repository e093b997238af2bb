/*
 * Gathers the local machine's certificates that have a private key, grouped by store name, over
 * every StoreName value; stores without such a certificate, or that fail to open, are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ChangeHttpsCertificate
{
	internal static class Certificates
	{
		public static IDictionary<string, IEnumerable<X509Certificate2>> GetCertificates()
		{
			Dictionary<string, IEnumerable<X509Certificate2>> certs = new Dictionary<string, IEnumerable<X509Certificate2>>();
			foreach (StoreName storeName in (StoreName[])Enum.GetValues(typeof(StoreName)))
			{
				X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
				try
				{
					// OpenExistingOnly does not create a missing store; opening an absent one
					// throws CryptographicException, which the empty catch turns into skipping
					// that store.
					store.Open(OpenFlags.OpenExistingOnly);
					List<X509Certificate2> storeCertificates = new List<X509Certificate2>();
					foreach (X509Certificate2 cert in store.Certificates)
					{
						if (cert.HasPrivateKey)
						{
							storeCertificates.Add(cert);
						}
					}
					if (storeCertificates.Any()) {
						certs.Add(store.Name, storeCertificates);
					}
				}
				catch (CryptographicException)
				{
				}
			}
			return certs;
		}
	}
}
