using System;
using System.IO;
using System.Xml;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// Reads a device's .dcm data: either the tgz itself, or the encrypted form, a zip holding
    /// MANIFEST.MF and the tgz encrypted to a .enc file (manifest Version 03.00: AES-GCM with the
    /// manifest's Iv and Tag, the key derived from the password and the manifest's Salt).
    /// </summary>
    public static class DcmDataProcessor
    {
        private const string INVALID_DATA = "dcmdata.storageaction.exception.invalid.data";

        /// <summary>Iterations of the archive key's PBKDF2, as the DCM manager's SsdbProvider derives its keys.</summary>
        private const int KEY_ITERATIONS = 1000;

        /// <summary>AES-256.</summary>
        private const int KEY_LENGTH = 32;

        /// <summary>Result of <see cref="Process"/>: the analyzer of its dcm.xml and the tgz data.</summary>
        public sealed class ProcessResult : IDisposable
        {
            public DcmXmlDataAnalyzerBase DcmXmlAnalyzer { get; internal set; }

            /// <summary>The decrypted .dcm data (tgz), at its start.</summary>
            public Stream DecompressedDcmData { get; internal set; }

            public void Dispose()
            {
                DecompressedDcmData?.Dispose();
            }
        }

        /// <summary>
        /// Decrypts the data if needed, checks the password against its dcm.xml and reads its
        /// command IDs. The given stream is rewound to its start for the caller to save it.
        /// Throws ArgumentException with a message key when the data or password is not valid.
        /// </summary>
        public static ProcessResult Process(Stream i_stream, string i_password)
        {
            byte[] tgz;
            try
            {
                using (var ms = (MemoryStream)DecryptIfCrypted(i_stream, i_password))
                {
                    tgz = ms.ToArray();
                }
            }
            catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException || ex is InvalidDataException)
            {
                throw new ArgumentException(INVALID_DATA, ex);
            }
            i_stream.Position = 0;

            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(TgzFile.ExtractDcmXmlFile(new MemoryStream(tgz)));
            }
            catch (Exception ex)
            {
                throw new ArgumentException(INVALID_DATA, ex);
            }
            var analyzer = DcmXmlDataAnalyzerBase.CreateAnalyzer(doc);
            if (analyzer == null || !analyzer.CheckPassword(i_password) || !analyzer.AnalyseDCMFile())
            {
                throw new ArgumentException(INVALID_DATA);
            }
            return new ProcessResult { DcmXmlAnalyzer = analyzer, DecompressedDcmData = new MemoryStream(tgz) };
        }

        /// <summary>
        /// The tgz of the .dcm data in a new stream at its start: decrypted when the data is the
        /// encrypted zip form, else a copy of the data. Throws on a wrong password (the GCM tag
        /// does not match) or an unsupported manifest version.
        /// </summary>
        public static Stream DecryptIfCrypted(Stream i_stream, string i_password)
        {
            var data = new MemoryStream();
            i_stream.CopyTo(data);
            byte[] bytes = data.ToArray();
            // A zip starts with "PK"; the plain form is a gzip.
            if (bytes.Length < 2 || bytes[0] != (byte)'P' || bytes[1] != (byte)'K')
            {
                data.Position = 0;
                return data;
            }

            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmp);
            try
            {
                string zip = Path.Combine(tmp, "data.dcm");
                File.WriteAllBytes(zip, bytes);
                var info = new DcmFileInfo(zip, Path.Combine(tmp, "unzip"));
                DcmManifestInfo manifest = info.ManifestInfo;
                if (manifest.CryptType != DcmManifestInfo.DcmCryptType.CryptV300)
                {
                    throw new InvalidDataException("unsupported DCM manifest version: " + manifest.Version);
                }

                byte[] key = PBKDF2.GetBytes(i_password, DcmElement.HexStringToByteArray(manifest.Salt), KEY_ITERATIONS, KEY_LENGTH);
                byte[] plain = DcmEncryption.DecryptByte_AESGCM(key, File.ReadAllBytes(info.EncFile.FullName),
                    DcmElement.HexStringToByteArray(manifest.Iv), DcmElement.HexStringToByteArray(manifest.Tag));
                return new MemoryStream(plain);
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }
    }
}
