using System.IO;
using System.IO.Compression;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData
{
    /// <summary>DCM file information</summary>
    public class DcmFileInfo
    {
        /// <summary>Unzip DCM folder</summary>
        public string UnzipDcmDirPath { get; private set; }

        /// <summary>Un-zipped ENC file</summary>
        public FileInfo EncFile { get; private set; }

        /// <summary>Manifest file information</summary>
        public DcmManifestInfo ManifestInfo { get; set; }

        private const string MANIFEST_FILE_NAME = "MANIFEST.MF";

        /// <summary>DCMファイル情報のコンストラクタ</summary>
        /// <param name="filepath">Full path contains file name</param>
        /// <param name="tmpdirpath">Unzip folder</param>
        public DcmFileInfo(string filepath, string tmpdirpath)
        {
            // This must be set before Initialize, which extracts into it. ExtractToDirectory
            // throws if a file it would write already exists there.
            this.UnzipDcmDirPath = tmpdirpath;
            this.Initialize(filepath);
        }

        /// <summary>初期化メソッド</summary>
        /// <param name="filepath">Full path contains file name</param>
        private void Initialize(string filepath)
        {
            //Dcm Zip展開
            ZipFile.ExtractToDirectory(filepath, this.UnzipDcmDirPath);
            //Encファイル取得
            this.EncFile = this.GetUnzipEncFileName();
            //Manifestファイル情報設定
            var manifestFilepath = Path.Combine(this.UnzipDcmDirPath, MANIFEST_FILE_NAME);
            // A missing manifest leaves CryptType as None.
            this.ManifestInfo = new DcmManifestInfo(manifestFilepath);
        }

        /// <summary>Gets the Enc file from the unzipped folder.</summary>
        /// <returns>Enc file</returns>
        private FileInfo GetUnzipEncFileName()
        {
            var d = new DirectoryInfo(this.UnzipDcmDirPath);
            // Throws IndexOutOfRangeException when no .enc file exists. If there are several,
            // which one comes first is not specified.
            return d.GetFiles("*.enc", SearchOption.AllDirectories)[0];
        }
    }
}
