/*
 * Holds the key-value pairs of a DCM manifest file, written as lines of the form Key:Value, and
 * works out the encryption scheme from its Version. Parsing fills one dictionary that every string
 * property reads and writes, so a key missing from the file reads as null. Setting Version
 * recomputes CryptType: 02.00 maps to CryptV200, 03.00 to CryptV300, and anything else to None.
 * CreateManifestFile first checks that the fields are complete for the version. It then writes
 * Version, Filetype and Digest, plus Salt, Iv and Tag when the version is 03.00.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData
{
    /// <summary>Manifest file infomation</summary>
    public class DcmManifestInfo
    {
        /// <summary>Defines in the Manifest file as FORMAT type.</summary>
        public enum DcmCryptType
        {
            /// <summary>未暗号.</summary>
            None,
            
            /// <summary>DCM暗号化方式(Manifest Version 02.00).</summary>
            CryptV200,

            /// <summary>DCM暗号化方式(Manifest Version 03.00).</summary>
            CryptV300,

            /// <summary>not support.</summary>
            Other,
        }

        #region manifest file parameter

        /// <summary>Manifest file parameter key against Version.</summary>
        private const string KEY_VERSION = "Version";

        /// <summary>Manifest file parameter value against Version 02.00.</summary>
        private const string VALUE_MANIFEST_V200 = "02.00";

        /// <summary>Manifest file parameter value against Version 03.00.</summary>
        private const string VALUE_MANIFEST_V300 = "03.00";

        /// <summary> Manifest file parameter key against Type.</summary>
        private const string KEY_FILETYPE = "Filetype";

        /// <summary>Manifest file parameter key against Digest.</summary>
        private const string KEY_DIGEST = "Digest";

        /// <summary> Manifest file parameter key against Salt.</summary>
        private const string KEY_SALT = "Salt";

        /// <summary>Manifest file parameter key against Iv.</summary>
        private const string KEY_IV = "Iv";

        /// <summary>Manifest file parameter key against Tag.</summary>
        private const string KEY_TAG = "Tag";

        /// <summary>Separator (key and value) for Manifest file.</summary>
        private const string SEPARATOR = ":";
        #endregion

        /// <summary>Encription type</summary>
        public DcmCryptType CryptType { get; set; }

        /// <summary>Digest</summary>
        public string Digest
        {
            // Like the other string properties, this reads from the shared dictionary and returns
            // null when the key is absent.
            get { return this.GetProperty(KEY_DIGEST); }
            set { this.SetProperty(KEY_DIGEST, value); }
        }

        /// <summary>File type</summary>
        public string FileType
        {
            get { return this.GetProperty(KEY_FILETYPE); }
            set { this.SetProperty(KEY_FILETYPE, value); }
        }

        /// <summary>Initial value</summary>
        public string Iv
        {
            get { return this.GetProperty(KEY_IV); }
            set { this.SetProperty(KEY_IV, value); }
        }

        /// <summary>Salt</summary>
        public string Salt
        {
            get { return this.GetProperty(KEY_SALT); }
            set { this.SetProperty(KEY_SALT, value); }
        }

        /// <summary>Check value for Tag</summary>
        public string Tag
        {
            get { return this.GetProperty(KEY_TAG); }
            set { this.SetProperty(KEY_TAG, value); }
        }

        /// <summary>Version</summary>
        public string Version
        {
            get { return this.GetProperty(KEY_VERSION); }
            set
            {
                // The value is stored first, so SetCryptType, which reads Version back, sees the
                // new string.
                this.SetProperty(KEY_VERSION, value);
                // Only the Version setter updates CryptType; setting any other property leaves it
                // unchanged.
                this.SetCryptType();
            }
        }

        /// <summary>prperty list.</summary>
        private readonly Dictionary<string, string> properties = new();

        /// <summary>構築子</summary>
        public DcmManifestInfo()
        {
            // A manifest built this way starts as None, so CreateManifestFile refuses it until
            // Version is set to 02.00 or 03.00.
            this.CryptType = DcmCryptType.None;
        }

        /// <summary>constructor</summary>
        /// <param name="i_filepath">Manifest file fullpath</param>
        public DcmManifestInfo(string i_filepath)
        {
           this.CryptType = DcmCryptType.None;
           // A missing file leaves the properties empty and CryptType at None.
           this.Initialize(i_filepath);
        }

        /// <summary>Manifest file new create.</summary>
        /// <param name="fileFullPath">Create mainfest file fullpath</param>
        public void CreateManifestFile(string fileFullPath)
        {
            // The checks run before anything is written, so a failing check leaves the target file
            // untouched.
            this.CheckContents();
            var sb = new StringBuilder();
            // Keys are written with the same spellings the parser looks up, so a written file
            // reads back into the same properties.
            sb.AppendLine("Version" + SEPARATOR + this.Version);
            sb.AppendLine("Filetype" + SEPARATOR + this.FileType);
            sb.AppendLine("Digest" + SEPARATOR + this.Digest);

            // Only version 03.00 carries Salt, Iv and Tag; a 02.00 manifest has three lines.
            if (this.Version == VALUE_MANIFEST_V300)
            {
                sb.AppendLine("Salt" + SEPARATOR + this.Salt);
                sb.AppendLine("Iv" + SEPARATOR + this.Iv);
                sb.AppendLine("Tag" + SEPARATOR + this.Tag);
            }
            // AppendAllText creates the file if it is absent; otherwise it adds these lines after
            // any existing content.
            File.AppendAllText(fileFullPath, sb.ToString());
        }

        /// <summary>Initialize</summary>
        /// <param name="i_filepath">Manifest file path</param>
        private void Initialize(string i_filepath)
        {
            if (!File.Exists(i_filepath))
            {
                this.CryptType = DcmCryptType.None;
                return;
            }
            // Properties are loaded before SetCryptType because it reads Version from them.
            this.ManifestFile2Properties(i_filepath);
            this.SetCryptType();
        }

        /// <summary>Check Manifest file.</summary>
        private void CheckContents()
        {
            // Other is rejected along with None. SetCryptType itself maps any unknown version to
            // None.
            if (this.CryptType == DcmCryptType.None || this.CryptType == DcmCryptType.Other)
            {
                throw new ArithmeticException("CryptType is not supported.");
            }

            if (string.IsNullOrWhiteSpace(this.Version))
            {
                throw new ArithmeticException("Version is null or empty.");
            }

            if (string.IsNullOrWhiteSpace(this.FileType))
            {
                throw new ArithmeticException("FileType is null or empty.");
            }

            if (string.IsNullOrWhiteSpace(this.Digest))
            {
                throw new ArithmeticException("Digest is null or empty.");
            }

            // Salt, Iv and Tag are required only for 03.00.
            if (this.Version == VALUE_MANIFEST_V300)
            {
                if (string.IsNullOrWhiteSpace(this.Salt))
                {
                    throw new ArithmeticException("Salt is null or empty.");
                }

                if (string.IsNullOrWhiteSpace(this.Iv))
                {
                    throw new ArithmeticException("Iv is null or empty.");
                }

                if (string.IsNullOrWhiteSpace(this.Tag))
                {
                    throw new ArithmeticException("Tag is null or empty.");
                }
            }
        }

        /// <summary>DCM暗号化方式を設定する</summary>
        private void SetCryptType()
        {
            // The match is an exact string comparison, so 2.00 or 3.00 map to None.
            switch (this.Version)
            {
                case VALUE_MANIFEST_V200:
                    this.CryptType = DcmCryptType.CryptV200;
                    break;

                case VALUE_MANIFEST_V300:
                    this.CryptType = DcmCryptType.CryptV300;
                    break;

                default:
                    this.CryptType = DcmCryptType.None;
                    break;
            }
        }

        /// <summary>読込んだMANIFESTファイルの内容をプロパティに設定する</summary>
        /// <param name="i_filepath">MANIFESTファイルパス</param>
        private void ManifestFile2Properties(string i_filepath)
        {
            using var sr = new StreamReader(i_filepath);

            string str;
            // Lines without a colon, such as blank lines, are ignored.
            while ((str = sr.ReadLine()) != null)
            {
                if (str.Contains(SEPARATOR))
                {
                    this.AddProperty(str);
                }
            }
        }

        /// <summary>Property setting</summary>
        /// <param name="str">マニフェストから抽出した値(OO:XXX＝＞リストに追加する形式)</param>
        private void AddProperty(string str)
        {
            // Splitting into at most two parts keeps any later colons in the value. For example,
            // Digest: ab:cd gives key Digest and value ab:cd, both trimmed.
            var parameters = str.Split(new string[] { SEPARATOR }, 2, StringSplitOptions.None);
            // Dictionary.Add throws ArgumentException on a repeated key, so a manifest with two
            // Version lines fails to load. Keys match case-sensitively, so version:02.00 is not
            // read as Version.
            this.properties.Add(parameters[0].Trim(), parameters[1].Trim());
        }

        /// <summary>Set Property</summary>
        /// <param name="key">プロパティKey(マニフェストからの抽出)</param>
        /// <param name="value">プロパティValue (マニフェストからの抽出)</param>
        private void SetProperty(string key, string value)
        {
            // Existing keys are overwritten and new ones added, so setters never throw on a
            // repeated key, unlike AddProperty.
            if (this.properties.TryGetValue(key, out _))
            {
                this.properties[key] = value;
                return;
            }
            this.properties.Add(key, value);
        }

        /// <summary>Get Property</summary>
        /// <param name="key">プロパティKey(マニフェストからの抽出)</param>
        /// <returns>属性Value(マニフェストからの抽出)</returns>
        private string GetProperty(string key)
        {
            // TryGetValue leaves value null when the key is absent, and that null becomes the
            // property's result.
            _ = this.properties.TryGetValue(key, out var value);
            return value;
        }
    }
}
