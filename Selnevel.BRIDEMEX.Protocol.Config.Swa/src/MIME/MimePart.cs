using System.IO;

namespace Selnevel.BRIDEMEX.Protocol.Config.Swa.MIME
{
    /// <summary>
    /// MIMEパートのヘッダ情報とデータを保持したクラス
    /// </summary>
    public class MimePart : System.IDisposable
    {
        /// <summary>
        /// Content-Type
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Data
        /// </summary>
        public Stream Data { get; private set; }

        /// <summary>
        /// Content-ID
        /// </summary>
        public string ContentId { get; set; }

        /// <summary>
        /// Content-Transfer-Encoding
        /// </summary>
        public string ContentTransferEncoding { get; set; }

        /// <summary>
        /// ファイルパス
        /// </summary>
        public string Filepath { get; private set; }

        /// <summary>
        /// バイト配列
        /// </summary>
        public byte[] ByteArray { get; private set; }

        /// <summary>
        /// Part
        /// </summary>
        public MimePart()
        {
        }

        /// <summary>
        /// Part
        /// </summary>
        public MimePart(Stream i_data)
        {
            // MIMEデシリアライゼーション時は上記ParsePart
            this.Data = i_data;
        }

        /// <summary>
        /// Part
        /// </summary>
        public MimePart(byte[] i_array)
        {
            // MIMEデシリアライゼーション時は上記ParsePart
            this.ByteArray = i_array;
        }

        /// <summary>
        /// Part
        /// </summary>
        public MimePart(string i_filepath, FileMode i_mode, FileAccess i_access)
        {
            // ファイルパスは退避する
            this.SetFilePath(i_filepath , i_mode , i_access);
        }

        /// <summary>
        /// ファイルパスのセット
        /// </summary>
        /// <param name="i_filepath"></param>
        public void SetFilePath(string i_filepath, FileMode i_mode, FileAccess i_access)
        {
            // 指定したDataはFileStreamの想定
            this.Data = new FileStream(i_filepath, i_mode, i_access);

            // ファイルパスを後で参照できるように代入しておく
            this.Filepath = i_filepath;
        }

        /// <summary>
        /// メモリストリームを生成する
        /// </summary>
        public void MakeMemoryStream()
        {
            // A MemoryStream left at position 0 after writing must be rewound by the reader before
            // reading, because the deserializer writes into it and never seeks back.
            this.Data = new MemoryStream();
        }

        /// <summary>
        /// Dataのクローズ処理
        /// </summary>
        public void Close()
        {
            // メモリストリームもクローズする
            if (this.Data != null)
            {
                // Close and Dispose are called back to back, and Data is nulled so a second Close
                // is a no-op. The file at Filepath is not deleted here.
                this.Data.Close();
                this.Data.Dispose();
                this.Data = null;
            }
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose本体
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool i_disposing)
        {
            // Disposing only releases the stream. Filepath stays set so an owner can still delete
            // the file.
            if (i_disposing && this.Data != null)
            {
                this.Data.Close();
                this.Data.Dispose();
                this.Data = null;
            }
        }
    }
}
