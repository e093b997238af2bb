/*
 * Builds a Multipart/Related message. The constructor fixes the root Content-ID, a boundary (built
 * from a GUID unless one is supplied) and the ContentType header value that describes the body.
 * AddPart queues MimePart objects, and Serialize writes each queued part in the order added: a
 * delimiter line, its non-null Content-ID, Content-Transfer-Encoding and Content-Type headers, and
 * a blank line, then the body from ByteArray or Data. It appends the closing delimiter only when
 * told the call is the last. Headers are assembled in a reused MemoryStream, and isFirstSerialize
 * carries over between calls so that only the very first delimiter lacks a leading CRLF, which
 * lets one message be written over several Serialize calls. Written parts have their streams
 * closed, and Dispose closes the part in progress, any still queued, and the header buffer.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Reflection;
using NLog;

namespace Selnevel.BRIDEMEX.Protocol.Config.Swa.MIME
{
    /// <summary>
    /// MIMEシリアライザクラス
    /// </summary>
    public class MimeSerializer : IDisposable
    {
        //******************************************************
        // ロガー・定数
        //******************************************************
        #region ロガー&系定数
        // ロガー
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        // バージョン
        private const string VERSION = "1.0";

        // デフォルトドメイン名
        private const string DEFAULT_DOMAIN = "127.0.0.1";
        #endregion

        //******************************************************
        // メンバ
        //******************************************************
        #region メンバ変数

        // MIMEのセグメントを格納するリスト
        private readonly ArrayList partList = new ArrayList();

        // SOAPBodyを識別するContentId
        public string RootContentId { get; private set; }

        // MIMEメッセージ全体のContentType
        public string ContentType { get; private set; }

        // middleBoundary
        private readonly string hyphenBoundary;

        // lastBoundary
        private readonly string hyphenBoundaryLast;

        // 処理中のシリアライズクラス
        private MimePart serializePart = null;

        // シリアライズ用のヘッダーデータを書くストリーム
        private Stream headStream = null;

        // 初回シリアライズフラグ
        private bool isFirstSerialize = true;

        // フォーマット内部フィールド定数
        private const string m_ContentID_Format = "<{0}={1}@{2}>";
        #endregion

        //******************************************************
        // コンストラクタ
        //******************************************************
        /// <summary>
        /// コンストラクタ(シリアライザのインスタンス化用)
        /// 独自の境界文字列を作成して初期化を行います。
        /// </summary>
        /// <param name="ctype"></param>
        /// <param name="cid"></param>
        public MimeSerializer(string i_ctype, string i_cid)
        {
            // パラメータチェック
            if (i_ctype == null)
            {
                // Only null is rejected here; the three-argument constructor also rejects an empty
                // type and treats an empty ID or boundary like null.
                throw new ArgumentNullException("i_ctype");
            }

            // コンテンツID
            this.RootContentId = (i_cid == null) ? MimeSerializer.GenerateContentId(null, null) : i_cid;

            // 境界文字列生成
            string boundary = MimeSerializer.GenerateBoundary("___SELNEVEL_MIME_", "___");

            // 境界文字列
            this.hyphenBoundary = "\r\n--" + boundary;
            // Each delimiter holds the CRLF that ends the previous body, so a body needs no
            // trailing newline of its own; WriteHeadStream drops it for the first delimiter with
            // Substring(2). The closing form only appends "--".
            this.hyphenBoundaryLast = this.hyphenBoundary + "--";

            // コンテンツタイプ
            this.ContentType = "Multipart/Related; boundary=\"" + boundary + "\"; start=\"" + this.RootContentId + "\"; type=\"" + i_ctype + "\"";
        }

        /// <summary>
        /// コンストラクタ(シリアライザのインスタンス化用)
        /// </summary>
        /// <param name="ctype"></param>
        /// <param name="cid"></param>
        public MimeSerializer(string i_ctype, string i_cid, string i_boundary)
        {
            // パラメータチェック
            if (string.IsNullOrEmpty(i_ctype))
            {
                // Logged before throwing, so the rejection shows in the log as well as to the
                // caller.
                string message = "invalid parameter ctype=null";
                s_logger.Error(MethodBase.GetCurrentMethod().Name, message);
                throw new ArgumentException(message);
            }


            // Content-ID生成
            if (string.IsNullOrEmpty(i_cid))
            {
                this.RootContentId = MimeSerializer.GenerateContentId(null, null);
            }
            else
            {
                // Used verbatim both in the start parameter and as the root part's Content-ID, so
                // the two always match.
                this.RootContentId = i_cid;
            }

            // 境界文字列生成
            string boundary = string.IsNullOrEmpty(i_boundary) ? MimeSerializer.GenerateBoundary("___SELNEVEL_MIME_", "___") : i_boundary;

            // 境界文字列
            this.hyphenBoundary = "\r\n--" + boundary;
            // The header value quotes boundary, start and type, as in Multipart/Related;
            // boundary="x"; start="<r>"; type="text/xml", a form MimeDeserializer's parameter
            // parsing accepts.
            this.hyphenBoundaryLast = this.hyphenBoundary + "--";

            // コンテンツタイプ
            this.ContentType = "Multipart/Related; boundary=\"" + boundary + "\"; start=\"" + this.RootContentId + "\"; type=\"" + i_ctype + "\"";
        }

        /// <summary>
        /// バージョン取得
        /// </summary>
        /// <returns></returns>
        public string GetVersion()
        {
            return MimeSerializer.VERSION;
        }

        /// <summary>
        /// PartをAddして、リストに格納する
        /// </summary>
        /// <param name="part">シリアライザに追加するポジションクラス</param>
        /// <param name="isRoot">RootPartか否かのフラグ</param>
        public void AddPart(MimePart i_part, bool i_isRoot)
        {
            // パラメータチェック
            if (i_part == null)
            {
                string message = "invalid parameter part=null";
                s_logger.Error(MethodBase.GetCurrentMethod().Name, message);
                throw new ArgumentNullException(message);
            }

            // ContentIDの決定
            if (i_isRoot)
            {
                // コンストラクタで指定した値にする
                i_part.ContentId = this.RootContentId;
            }
            else
            {
                // 指定がない時自動付与
                if (i_part.ContentId == null)
                {
                    // A part marked root always takes RootContentId, replacing any ID it had,
                    // while other parts keep theirs or get a generated one. Parts are written in
                    // the order added, so marking a part root does not move it to the front.
                    i_part.ContentId = MimeSerializer.GenerateContentId(null, null);
                }
            }

            // 格納して終了
            this.partList.Add(i_part);
        }

        /// <summary>
        /// シリアライズ実行
        /// 
        /// 出力方法
        /// (memo)----------
        /// //header
        /// Content-Type:Multipart/Related; boundary="___SELNEVEL_MIME_6ae3e948fc5a4f339e8ccdc4f7b27687___"; 
        /// start="<eSCLrequesttest=123456@127.0.0.1>"; 
        ///      type="application/xop+xml"; start-info="text/xml"
        ///      
        /// //body
        /// --___SELNEVEL_MIME_6ae3e948fc5a4f339e8ccdc4f7b27687___                     ← 独自バウンダリ(先頭)
        /// Content-ID: <eSCLrequesttest=123456@127.0.0.1>  
        /// Content-Type: application/xop+xml; type="text/xml"; charset="utf-8"     ← rootセグメントのヘッダ
        /// 
        /// <SOAP-ENV:Envelope xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/" xmlns:xop="http://www.w3.org/2004/08/xop/include">
        ///   <SOAP-ENV:Header>
        ///      <m:eSCLheader xmlns:m="http://tempuri.org">123456</m:eSCLheader>
        ///   </SOAP-ENV:Header>
        ///     <SOAP-ENV:Body>
        ///       <m:importGrp xmlns:m="http://tempuri.org">
        ///          <xop:Include href="cid:part:0"/>
        ///          <m:opt1>0</m:opt1>
        ///      </m:importGrp>
        ///   </SOAP-ENV:Body>
        /// </SOAP-ENV:Envelope>                                                    ← rootセグメントの本文
        /// --___SELNEVEL_MIME_6ae3e948fc5a4f339e8ccdc4f7b27687___                     ← 独自バウンダリ
        /// Content-ID: <part:0@127.0.0.1:1866>
        /// Content-Type: image/jpeg
        /// (バイナリ)
        /// --___SELNEVEL_MIME_6ae3e948fc5a4f339e8ccdc4f7b27687___--                   ← 独自バウンダリ(終端)
        /// (memo)---------------------
        /// </summary>
        /// <param name="output"></param>
        /// <param name="is_last"></param>
        /// <returns></returns>
        public Stream Serialize(Stream i_output, bool i_isLast)
        {
            // パラメータチェック
            if (i_output == null)
            {
                string message = "invalid parameter output=null";
                s_logger.Error(MethodBase.GetCurrentMethod().Name, message);
                throw new ArgumentNullException(message);
            }

            // stremの代入
            BinaryWriter writer = new BinaryWriter(i_output);

            // メッセージの書き込み
            this.WriteMessage(writer);

            // lastであれば
            if (i_isLast)
            {
                // The closing delimiter starts with CRLF like the others and has no CRLF after it.
                // Without i_isLast the message stays open, and a later call appends more parts
                // after CRLF-led delimiters.
                writer.Write( Encoding.ASCII.GetBytes(this.hyphenBoundaryLast) ) ;
            }

            // The BinaryWriter is flushed but not disposed, which leaves i_output open for the
            // caller.
            writer.Flush() ;

            // ヘッダーストリームのクローズ
            if (this.headStream != null)
            {
                // WriteMessage creates a new header buffer on every call, so the one from this
                // call is released here.
                this.headStream.Close() ;
                this.headStream = null ;
            }
            
            // 出力ストリームを返す
            return i_output;
        }

        /// <summary>
        /// 格納済みのパートを順にシリアライズする
        /// </summary>
        /// <param name="soap"></param>
        private void WriteMessage(BinaryWriter i_MsgWriter)
        {
            // 一時格納用
            this.headStream = new MemoryStream();
            // One MemoryStream serves as the header buffer for every part: the writer fills it
            // from position 0 and the reader reads back the same bytes. Its length is never reset,
            // so only the first posheader bytes are current.
            BinaryWriter headStreamWriter = new BinaryWriter(this.headStream);
            BinaryReader headStreamReader = new BinaryReader(this.headStream);

            // WriteHeadStream removes the part it writes, so taking index 0 each time drains the
            // list in insertion order.
            while (this.partList.Count != 0) 
            {
                // partListの先頭を取得する
                MimePart part = (MimePart)this.partList[0];

                // headStreamへのpart格納用
                this.WriteHeadStream(headStreamWriter, part);

                // headStreamのBindWriterの同期化
                headStreamWriter.Flush();

                // The header was written from position 0, so this position is its byte count.
                // Later parts write their header to the output right away, but the first part's
                // header waits in the buffer until WriteStream writes it with the body.
                int posheader = (int)this.headStream.Position;

                // 読み込み位置を先頭へ
                this.headStream.Position = 0;

                // 初回書き込みチェック
                if (!this.isFirstSerialize)
                {
                    // シリアライズの本文に格納
                    i_MsgWriter.Write(headStreamReader.ReadBytes(posheader));    

                    // PositionがStreamReaderのReadBytesで移動する
                    this.headStream.Position = 0 ;
                }

                // partをシリアライズストリームに格納
                WriteStream(part, posheader, headStreamReader, i_MsgWriter);

                // 次のヘッダーは先頭から書き込む
                this.headStream.Position = 0;

                // ストリームのクローズ
                part.Close();

                // serializePart破棄
                this.serializePart = null;
            }
        }

        /// <summary>
        /// streamをシリアライズ用のストリームに格納
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="part"></param>
        /// <param name="posheader"></param>
        /// <param name="headStreamReader"></param>
        /// <param name="MsgWriter"></param>
        private void WriteStream(MimePart i_part, int i_copy_size, BinaryReader i_headStreamReader, BinaryWriter i_MsgWriter )
        {
            // byte[]形式の格納
            byte[] bytearray;
            // A non-empty ByteArray takes precedence and Data is then not written; a null or empty
            // array falls through to Data.
            if ((bytearray = i_part.ByteArray) != null && bytearray.Length != 0)
            {
                // 初回シリアライズの場合は宣言ヘッダを先に格納
                if (this.isFirstSerialize)
                {
                    // The first part's header is written only once a body is present, and this
                    // also clears the flag so that later delimiters start with CRLF.
                    i_MsgWriter.Write(i_headStreamReader.ReadBytes(i_copy_size));
                    this.isFirstSerialize = false;
                }

                // チャンクサイズ
                int chunk_size = this.GetChunkSize();

                // バイト配列をチャンク引数分づつにして格納
                int post = 0;
                // The array is copied out in chunks of GetChunkSize bytes (4095), so 10000 bytes
                // go out as 4095, 4095 and 1810.
                int remainSize = bytearray.Length;
                System.Byte[] buffer = new System.Byte[chunk_size];

                while (remainSize > 0)
                {
                    int buffersize = 0;

                    // remainSizeがチャンクを超えるバッファ量か引数チェック
                    if (remainSize > chunk_size)
                    {
                        buffersize = chunk_size;
                    }
                    else
                    {
                        buffersize = remainSize;
                    }

                    // byte[]配列をChunk分割してセットする
                    Array.Copy(bytearray, post, buffer, 0, buffersize);

                    // バッファ分のデータを書き込む
                    i_MsgWriter.Write(buffer, 0, buffersize);

                    // ポストと差分を加算
                    post += buffersize;
                    remainSize -= buffersize;

                }
                return;
            }
            // ストリームに直接書き込む値
            Stream tmp;
            // Data is read into memory in one piece: up to Length bytes, starting from its current
            // position.
            if ((tmp = i_part.Data) != null)
            {
                BinaryReader srs = new BinaryReader(tmp);

                // 初回シリアライズの場合バイナリをストリームに格納時に宣言ヘッダも格納
                if (this.isFirstSerialize)
                {
                    // 宣言ヘッダの格納用
                    System.Byte[] headarray = i_headStreamReader.ReadBytes(i_copy_size);

                    // バイナリの格納
                    System.Byte[] bodyarray = srs.ReadBytes((int)tmp.Length);

                    // 格納用
                    System.Byte[] outputarray = new System.Byte[i_copy_size + (int)tmp.Length];

                    // ストリームに格納
                    Array.Copy(headarray, outputarray, headarray.Length);
                    // Header bytes fill the front of outputarray and the body follows directly, so
                    // the first part reaches the output in a single write.
                    Array.Copy(bodyarray, 0, outputarray, headarray.Length, bodyarray.Length);

                    // シリアライズ本体に格納
                    i_MsgWriter.Write(outputarray);

                    // ストリームフラグを落とす
                    this.isFirstSerialize = false;
                }
                // 2回目以降はバイナリのみ格納
                else
                {
                    // WriteMessage has already written this part's header, so only the body goes
                    // out here.
                    i_MsgWriter.Write(srs.ReadBytes((int)tmp.Length));
                }
            }
        }

        /// <summary>
        /// 宣言部分にヘッダ情報を格納する
        /// </summary>
        /// <param name="headStreamWriter"></param>
        /// <param name="part"></param>
        private void WriteHeadStream(BinaryWriter i_headStreamWriter, MimePart i_part)
        {
            // 処理中のpartの更新
            this.serializePart = i_part;

            // リストから除外
            this.partList.Remove(i_part);

            // バウンダリの格納先頭
            if (this.isFirstSerialize)
            {
                // 先頭のバウンダリは改行なし
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes(this.hyphenBoundary.Substring(2)));
            }
            else
            {
                // Delimiters after the first keep their leading CRLF, which ends the previous
                // part's body.
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes(this.hyphenBoundary));
            }
            // CRLF that ends the delimiter line.
            i_headStreamWriter.Write(Encoding.ASCII.GetBytes("\r\n"));

            // 各ヘッダ情報の格納
            string addheader;

            // Content-ID
            if ((addheader = i_part.ContentId) != null) 
            {
                // Each header is written only when its value is non-null, always in the order
                // Content-ID, Content-Transfer-Encoding, Content-Type. Values are ASCII-encoded,
                // so characters outside ASCII become '?'.
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes("Content-ID: "));
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes(addheader));
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes("\r\n"));
            }
            // Content-Transfer-Encidng
            if ((addheader = i_part.ContentTransferEncoding) != null) 
            {
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes("Content-Transfer-Encoding: "));
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes(addheader));
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes("\r\n"));
            }
            // Content-Type
            if ((addheader = i_part.ContentType) != null) 
            {
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes("Content-Type: "));
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes(addheader));
                i_headStreamWriter.Write(Encoding.ASCII.GetBytes("\r\n"));
            }

            // 空行
            i_headStreamWriter.Write(Encoding.ASCII.GetBytes("\r\n"));
        }

        /// <summary>
        /// シリアライズ時の分割サイズの取得
        /// </summary>
        /// <returns></returns>
        private int GetChunkSize()
        {
            // Returns 4095 (0xfff) on every path.
            int chunk_size = 0xfff;
            try
            {
                chunk_size = 0xfff;
                if (chunk_size == 0)
                {
                    chunk_size = 0xfff;
                }
            }
            catch (Exception)
            {
                chunk_size = 0xfff;
            }

            return chunk_size;
        }

        //******************************************************
        // ストリーム破棄メソッド
        //******************************************************
        /// <summary>
        /// Partのストリームのクローズ
        /// </summary>
        public void SerializePartDispose()
        {
            // 処理中パートのクローズ
            if (this.serializePart != null)
            {
                // WriteHeadStream removes a part from partList before its body is written, so if
                // writing fails serializePart is the only remaining reference to that part; it is
                // closed here.
                this.serializePart.Close();
                this.serializePart.Dispose();
                this.serializePart = null;
            }

            // 格納済みストリームのクローズ
            while (this.partList.Count != 0)
            {
                // 残りのパートを後処理
                MimePart part = (MimePart)this.partList[0];

                // Queued parts that were never written are closed, which releases their Data, and
                // removed from the list.
                part.Close();
                this.partList.Remove(part);
            }

            // ヘッダーのクローズ
            if (this.headStream != null)
            {
                // Still set only when Serialize did not reach its own cleanup, for example after
                // an exception in WriteMessage.
                this.headStream.Close();
                this.headStream.Dispose();
                this.headStream = null;
            }
        }

        //******************************************************
        // staticメソッド
        //******************************************************
        /// <summary>
        /// 境界文字列決定ルール
        /// </summary>
        /// <param name="prefix">プレフィックス</param>
        /// <param name="suffix">サフィックス</param>
        /// <returns></returns>
        public static string GenerateBoundary(string i_prefix, string i_suffix)
        {
            Guid g = Guid.NewGuid();
            // The "N" format gives 32 hex digits without hyphens, so the default boundary is
            // ___SELNEVEL_MIME_ plus 32 digits plus ___, 52 characters in all.
            return i_prefix + g.ToString("N") + i_suffix;
        }

        /// <summary>
        /// Content-ID決定ルール
        /// </summary>
        /// <param name="prefix">プレフィックス</param>
        /// <param name="domain">ドメイン名</param>
        /// <returns></returns>
        public static string GenerateContentId(string i_prefix, string i_domain)
        {
            if (i_domain == null)
            {
                i_domain = DEFAULT_DOMAIN;
            }

            Guid g = Guid.NewGuid();
            // Uses the hyphenated GUID form, so the result is < + prefix + 36-character GUID + @ +
            // domain + >.
            return "<" + i_prefix + g.ToString() + "@" + i_domain + ">";
        }

        /// <summary>
        /// Content-ID決定ルール
        /// </summary>
        /// <param name="key">StreamData(ジョブキー)</param>
        /// <param name="prefix">プレフィックス</param>
        /// <param name="domain">ドメイン名</param>
        /// <returns></returns>
        public static string GenerateContentId(string i_key, string i_prefix, string i_domain)
        {
            // Fills <{0}={1}@{2}>, so key job1, prefix part and domain host give <job1=part@host>;
            // a null argument becomes empty text.
            return string.Format(MimeSerializer.m_ContentID_Format, i_key, i_prefix, i_domain);
        }

        //******************************************************
        // Dispose
        //******************************************************
        #region Dispose
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Parts already serialized were closed in WriteMessage, so this only releases the part in
        /// progress, the queued parts and the header buffer.
        /// </summary>
        protected virtual void Dispose(bool i_disposing)
        {
            if (i_disposing)
            {
                this.SerializePartDispose();
            }
        }
        #endregion
    }
}
