using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using System.IO;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.StorageActions
{
    /// <summary>
    /// Storage action for certificate.
    /// </summary>
    public class CertificateStorageAction : StorageActionC
    {
        /// <summary>
        /// Process the storage action.
        /// </summary>
        /// <param name="save">Save file action.</param>
        /// <param name="path">Path user defined.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="stream">File stream.</param>
        /// <param name="user">User.</param>
        /// <param name="client">Client.</param>
        /// <returns>process result.</returns>
        public override object Process(Func<string, string, Stream, StorageFile> save, string path, string fileName, Stream stream, IPrincipal user, string client)
        {
            // The whole upload is buffered because X509Certificate2.Import takes a byte array, not
            // a stream.
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);             
                X509Certificate2 certificate2 = new X509Certificate2();
                try
                {
                    // Any failure from here on, including from the provider or audit, is reported
                    // as a bad certificate file with status 400.
                    certificate2 = new X509Certificate2(memory.ToArray()); // Mono: X509Certificate2 is immutable (no Import); the constructor reads the same bytes
                    using (PrinterDcmProvider dp = new PrinterDcmProvider())
                    {
                        Certificate cert = dp.AddCert(certificate2);
                        // An audit entry is written only when the provider returns a certificate;
                        // a null result returns null to the caller with no audit.
                        if (cert != null)
                        {
                            Helper.AddAudit(client, user, "DeviceConfiguration", "UploadCertificate", "dcm", "certificate.audit.upload", new System.Collections.Generic.List<string>() { cert.Subject });
                        }
                        return cert?.Subject;
                    }
                }
                catch
                {
                    // The original exception is discarded, so callers see only the fixed message.
                    throw new McWebApiException(HttpStatusCode.BadRequest, "not cert file.");
                }            
            }
        }
    }
}
