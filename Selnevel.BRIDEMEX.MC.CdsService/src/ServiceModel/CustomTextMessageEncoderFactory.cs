using System.ServiceModel.Channels;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.CdsService.ServiceModel
{
    /// <summary>
    /// Messageエンコーダーのファクトリー
    /// </summary>
    public class CustomTextMessageEncoderFactory : MessageEncoderFactory
    {
        /// <summary>メッセージ エンコーディングのファクトリー</summary>
        private readonly MessageEncoder encoder;
        /// <summary>メッセージ バージョン</summary>
        private readonly MessageVersion version;
        /// <summary>メディア タイプ</summary>
        private readonly string mediaType;
        /// <summary>文字セット</summary>
        private readonly string charSet;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mediaType">メディア タイプ</param>
        /// <param name="charSet">文字セット</param>
        /// <param name="version">メッセージ バージョン</param>
        internal CustomTextMessageEncoderFactory(string mediaType, string charSet, MessageVersion version)
        {
            // メッセージ バージョンを保持しておく
            this.version = version;
            // メディア タイプを保持しておく
            this.mediaType = mediaType;
            // 文字セットを保持しておく
            this.charSet = charSet;
            // カスタムのエンコーディングを生成
            this.encoder = new CustomTextMessageEncoder(this);
        }

        /// <summary>
        /// エンコーダー
        /// </summary>
        public override MessageEncoder Encoder
        {
            // The same encoder instance is returned on every call; it is built once in the
            // constructor, and because it receives this factory, it can read the media type and
            // charset set just above it.
            get { return this.encoder; }
        }

        /// <summary>
        /// メッセージ バージョン
        /// </summary>
        public override MessageVersion MessageVersion
        {
            // Returned as given to the constructor; WCF compares this version with the binding's,
            // so it must match the version of the messages that the encoder reads and writes.
            get { return this.version; }
        }

        /// <summary>
        /// メディア タイプ
        /// </summary>
        internal string MediaType
        {
            // Internal so that only the encoder in this assembly reads it when it builds its
            // content type.
            get { return this.mediaType; }
        }

        /// <summary>
        /// 文字セット
        /// </summary>
        internal string CharSet
        {
            // Kept as given, so a null or empty value passes through to the encoder unchanged.
            get { return this.charSet; }
        }
    }




}
