/*
 * Parses a multipart MIME body, such as Multipart/Related, from a seekable stream or a byte array
 * into a Hashtable of MimePart objects keyed by Content-ID. The constructor reads the Content-Type
 * parameters first, taking the boundary, the start (root) ID, the type and start-info. Deserialize
 * then runs a state machine: skip to the first delimiter line, read one header line per step until
 * a blank line, then find the next delimiter by scanning lines and copy the body bytes that come
 * before it, repeating until the closing delimiter. Lines are split at CRLF on raw bytes by
 * reading chunks and seeking back within a BufferedStream. Each body goes to a new file under the
 * base directory when one is set, otherwise into a MemoryStream. Dispose closes every part stream
 * and deletes every file the parse created.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using NLog;
using System.Reflection;
using System.Linq;

namespace Selnevel.BRIDEMEX.Protocol.Config.Swa.MIME
{
    /// <summary>
    /// MIMEデシリアライザクラス
    /// </summary>
    public class MimeDeserializer : IDisposable
    {
        //******************************************************
        // ロガー・定数
        //******************************************************
        #region ロガー&系定数
        // ロガー
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        // バッファサイズ
        private const long BUFFER_SIZE = 81920;

        // ログメッセージ定数
        private const string LOGMSG_INVALIDPARAM_CTYPE = "invalid parameter ctype = null";
        private const string LOGMSG_INVALIDPARAM_INPUTBYBYTES = "invalid parameter input=null & inputByBytes=null";
        private const string LOGMSG_INVALIDPARAM_HEADER = "invalid MIME part header";
        private const string LOGMSG_INVALIDPARAM_HEADER_CONTENTID = "invalid MIME part header: no Content-ID";
        private const string LOGMSG_INVALIDPARAM_HEADER_FIELDNAME = "invalid MIME part header fieldName=";
        private const string LOGMSG_INVALIDPARAM_CONTENTTYPE = "invalid Multipart/Related parameter ctype=";
        private const string LOGMSG_INVALIDPARAM_VALUE = "invalid Multipart/Related parameter value value=";
        private const string LOGMSG_INVALIDPARAM_NAME = "invalid Multipart/Related parameter param_name=";
        private const string LOGMSG_INVALIDPARSE_STATE = "invalid parse state parseState=";

        private const string LOGMSG_NOTFOUND_FIRSTBOUNDARY = "Not found first boundary!";
        private const string LOGMSG_NOTFOUND_MIDDLE_LAST_BOUNDARY = "Not found middle or last boundary!";

        // Content-Type 定数
        private const string CONTENTTYPE_TEXT_XML = "text/xml";
        /// <summary>
        /// These are matched as prefixes of the trimmed, lower-cased part Content-Type, so
        /// "Text/XML; charset=utf-8" still maps to .xml; any other type leaves the file name
        /// without an extension.
        /// </summary>
        private const string CONTENTTYPE_APPLICATION_XML = "application/xml";
        private const string CONTENTTYPE_IMAGE_JPEG = "image/jpeg";

        // 拡張子 定数
        private const string EXTENTION_XML = ".xml";
        private const string EXTENTION_JPG = ".jpg";

        // MIME Header 定数
        private const string CONTENT_ID = "content-id";
        /// <summary>
        /// Kept in lower case because ParsePartHeader lower-cases each field name before comparing;
        /// content-id above and these two are the only header fields a part may carry, and any
        /// other field throws.
        /// </summary>
        private const string CONTENT_ENCODING = "content-transfer-encoding";
        private const string CONTENT_TYPE = "content-type";

        // parameter名 定数
        private const string PARAM_NAME_STARTINFO = "start-info";
        /// <summary>
        /// With start-info above, these are the only Multipart/Related parameter names the
        /// constructor accepts; any other name makes GetNonStartInfoValue throw.
        /// </summary>
        private const string PARAM_NAME_BOUNDARY = "boundary";
        private const string PARAM_NAME_START = "start";
        private const string PARAM_NAME_TYPE = "type";
        private const string PARAM_NAME_CHARSET = "charset";
        #endregion

        #region MimeBoundaryState
        // MimeBoudaryStateの定義
        private enum MimeBoundaryState : byte
        {
            /// <summary>
            /// UNDEF_NONE means no delimiter has been matched yet. ParseFirstBoundary throws if it
            /// is still set after scanning, and ParsePartBody resets to it after each part.
            /// </summary>
            UNDEF_NONE = 1,
            UNDEF_MIDDLE = 2,
            UNDEF_LAST = 3,
            NONE = 4,
            MIDDLE = 5,
            LAST = 6
        }
        #endregion

        #region MimeLineState
        // MimeLineStateの定義
        private enum MimeLineState : byte
        {
            START = 1,
            CR = 2,
            LF = 3,
            END = 4
        }
        #endregion

        #region MimeParseState
        // MimeParseStateの定義
        private enum MimeParseState : byte
        {
            /// <summary>
            /// The parse runs firstBoundary once, then partHeader once per header line until a
            /// blank line, then partBody, which goes back to partHeader after a middle delimiter or
            /// ends in msgEnd after the closing one.
            /// </summary>
            firstBoundary = 1,
            partHeader = 2,
            partBody = 3,
            msgEnd = 4
        }
        #endregion

        //******************************************************
        // メンバ変数
        //******************************************************
        #region メンバ変数
        // パート毎に格納するメンバ変数
        private readonly Hashtable partTable = new Hashtable();

        // RootContentId
        public string RootContentId { get; private set; }

        // RootContentType
        public string RootContentType { get; private set; }

        // StartInfo
        public string StartInfo { get; private set; }

        // multipart boundary(middle)
        private byte[] hyphenBoundary = null;

        // multipart boundary(last)
        private byte[] hyphenBoundaryLast = null;

        // multipart boundary(middle)
        private string hyphenBoundary_str = null;

        // multipart boundary(last)
        private string hyphenBoundaryLast_str = null;

        // MIME Part (インスタンス生成ごとに作成)
        MimePart parsePart = null;

        // base dir
        private readonly string baseDir = "C:\\temp";
        #endregion

        //******************************************************
        // ステート変数
        //******************************************************
        #region ステート変数
        // パート解析ステート(押し出し型パーサーのステートマシン)
        private MimeParseState parseState = MimeParseState.firstBoundary;

        // バウンダリーステート（バウンダリー解析ステートマシン）
        private MimeBoundaryState boundaryState = MimeBoundaryState.UNDEF_NONE;
        #endregion

        //******************************************************
        // コンストラクタ
        //******************************************************
        /// <summary>
        /// コンストラクタ(デシリアライザのコンストラクタ) 
        /// (RequestをデシリアライズしてDataHandler[Hashtable]を返す)
        /// </summary>
        public MimeDeserializer(string i_ctype, string i_basedir)
        {
            // 引数判定
            if (i_ctype == null)
            {
                // ThrowException never returns, so a null type never reaches ParseContentType.
                this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_CTYPE);
            }

            // ベースディレクトリの代入
            if (i_basedir != null)
            {
                // A null base directory keeps the default path, so this constructor writes bodies
                // to files; an empty string instead makes AnalyzeMimeHeaderEnd use MemoryStreams.
                this.baseDir = i_basedir;
            }

            // コンテンツタイプの解析
            this.ParseContentType(i_ctype);
        }

        /// <summary>
        /// コンストラクタ(デシリアライザのコンストラクタ) MimePartをメモリ上に保持
        /// (RequestをデシリアライズしてDataHandler[Hashtable]を返す)
        /// </summary>
        /// <param name="i_ctype"></param>
        public MimeDeserializer(string i_ctype)
        {
            // 引数判定
            if (i_ctype == null)
            {
                // With a null base directory each part gets a MemoryStream, and ParsePartBody does
                // not close it, so the bodies stay readable in the returned table.
                this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_CTYPE);
            }

            // ベースディレクトリはNULL
            this.baseDir = null;

            // コンテンツタイプの解析
            this.ParseContentType(i_ctype);
        }

        /// <summary>
        /// 最終Partまで取得完了したかを判定する
        /// </summary>
        /// <returns></returns>
        public bool IsFinish()
        {
            // 押し出し型パーサーのステートマシンから判定
            return parseState == MimeParseState.msgEnd;
        }

        //******************************************************
        // メイン処理
        //******************************************************
        /// <summary>
        /// MIMEデータをデシリアライズする(パブリックメソッド)
        /// </summary>
        /// <param name="i_input"></param>
        /// <param name="i_inputByBytes"></param>
        /// <returns></returns>
        public Hashtable Deserialize(Stream i_input, byte[] i_inputByBytes)
        {
            // Either source is enough; when both are given the stream is used and the byte array
            // is ignored. The parse reads Length and Position and seeks, so the stream must
            // support seeking.
            if (i_input == null && i_inputByBytes == null)
            {
                this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_INPUTBYBYTES);
            }

            // bufferedstreamの生成
            BufferedStream bfs = new BufferedStream(i_input ?? new MemoryStream(i_inputByBytes));

            // 押し出し型パーサーのステートマシン(msgEndまでループ)
            while (parseState != MimeParseState.msgEnd)
            {
                // The state lives in fields, so after a finished parse a further call skips this
                // loop and returns the same table, and an exception leaves the state wherever it
                // stopped.
                switch (parseState)
                {
                    // １回目しか通らない関数
                    case MimeParseState.firstBoundary:
                        this.ParseFirstBoundary(bfs);
                        break;
                    // ヘッダー行の解析
                    case MimeParseState.partHeader:
                        this.ParsePartHeader(bfs);
                        break;
                    // ボディ部の解析
                    case MimeParseState.partBody:
                        this.ParsePartBody(bfs);
                        break;
                    default:
                        this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARSE_STATE, parseState.ToString());
                        break;
                }
            }

            // Keys are Content-ID values exactly as written in each part header. With a base
            // directory, Data is the closed file stream and Filepath names the file; with a null
            // base directory, Data is an open MemoryStream positioned after its last byte.
            return partTable;
        }

        /// <summary>
        /// firstBoundaryからmiddleBoundaryを探す
        /// </summary>
        private void ParseFirstBoundary(BufferedStream bfs)
        {
            // boundary探し
            byte[] readBytes = null;
            // Preamble lines before the first delimiter are skipped; a line matches only if it
            // equals "--" plus the boundary byte for byte, with nothing trailing.
            while (this.GetLineBinary(bfs, out readBytes))
            {
                // boundaryのみ取得する
                if (readBytes.Length == this.hyphenBoundary.Length &&
                    this.hyphenBoundary.SequenceEqual(readBytes))
                {
                    this.boundaryState = MimeBoundaryState.MIDDLE;
                    this.parseState = MimeParseState.partHeader;
                    break;
                }
            }

            // このケースはファイルとして不正
            if (this.boundaryState == MimeBoundaryState.UNDEF_NONE)
            {
                // Reached when the input ran out without any delimiter line, since only a match
                // moves the state off UNDEF_NONE.
                throw new InvalidDataException(LOGMSG_NOTFOUND_FIRSTBOUNDARY);
            }
        }

        /// <summary>
        /// ヘッダー行を読み込み対応する変数へ格納する
        /// </summary>
        /// <param name="bfs"></param>
        private void ParsePartHeader(BufferedStream bfs)
        {
            // Part生成
            if (this.parsePart == null)
            {
                // The part is created on the first header line and reused for the ones that
                // follow, because this method handles a single line per call from Deserialize's
                // loop.
                parsePart = new MimePart();
            }

            // ヘッダー行の読み込み
            byte[] readBinary = null;
            // The line comes without its CRLF. It is decoded as ASCII and split only at the first
            // colon, so a value such as "<a:b>" keeps its own colons.
            this.GetLineBinary(bfs, out readBinary);

            // readBinaryをStringにデコードし、Content-ID/Content-Transfer-Encording/Content-Typeをそれぞれ格納

            // headerをStringに格納
            // ':'の区切りで格納する。
            string[] splitStirngs = System.Text.Encoding.ASCII.GetString(readBinary).Trim().Split(new char[] { ':' }, 2);
            // A line that is empty after trimming ends the header block. Each header must fit on
            // one line: a continuation line would either lack a colon and throw, or be read as a
            // new field.
            if (splitStirngs.Length == 1 && splitStirngs[0].Length == 0)
            {
                // ヘッダーの終了判定(改行がヘッダー終了)
                this.AnalyzeMimeHeaderEnd();
                return;
            }
            else if (splitStirngs.Length != 2)
            {
                // 異常ケース
                this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_HEADER);
            }

            // Caseは無視、前後の半角スペースは削除する
            string fieldName = splitStirngs[0].Trim().ToLower();
            // Only surrounding whitespace is removed and case is kept, so a Content-ID is stored
            // exactly as sent.
            string value = splitStirngs[1].Trim();

            if (fieldName.Equals(CONTENT_ID))
            {
                // Content-ID
                this.parsePart.ContentId = value;
            }
            else if (fieldName.Equals(CONTENT_ENCODING))
            {
                // Content-Transfer-Encording
                this.parsePart.ContentTransferEncoding = value;
            }
            else if (fieldName.Equals(CONTENT_TYPE))
            {
                // Content-Type
                this.parsePart.ContentType = value;
            }
            else
            {
                // 異常ケース
                this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_HEADER_FIELDNAME, fieldName);
            }
        }

        /// <summary>
        /// ヘッダー終端時の処理
        /// ・Content-IDの存在チェック
        /// ・Content-Typeから拡張子の解析
        /// ・ファイルパスのセット
        /// </summary>
        private void AnalyzeMimeHeaderEnd()
        {
            // 異常ケース
            if (this.parsePart.ContentId == null)
            {
                // Content-ID is required because it becomes the key in partTable; Content-Type is
                // optional and only picks the file extension.
                this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_HEADER_CONTENTID);
            }

            // The extension stays null for types other than the XML and JPEG ones, and
            // GenerateFileName then appends nothing. The file name is a fresh GUID, and
            // FileMode.CreateNew makes the open fail rather than overwrite an existing file.
            string extention = null;
            string contentType = this.parsePart.ContentType;

            // コンテンツタイプにより拡張子決定
            if (contentType != null)
            {
                string lowerCtype = contentType.Trim().ToLower();
                if (lowerCtype.StartsWith(CONTENTTYPE_TEXT_XML) ||
                    lowerCtype.StartsWith(CONTENTTYPE_APPLICATION_XML))
                {
                    extention = EXTENTION_XML;
                }
                else if (lowerCtype.StartsWith(CONTENTTYPE_IMAGE_JPEG))
                {
                    extention = EXTENTION_JPG;
                }
            }

            // ベースディレクトリの指定のありなしでぱーと組み立て
            if (!string.IsNullOrEmpty(this.baseDir))
            {
                // ファイルストリームの生成
                this.parsePart.SetFilePath(this.baseDir + "\\" + GenerateFileName(null, extention), FileMode.CreateNew, FileAccess.Write);
            }
            else
            {
                // メモリストリームの生成
                this.parsePart.MakeMemoryStream();
            }

            // 状態遷移
            this.parseState = MimeParseState.partBody;
        }

        /// <summary>
        /// ボディ部を処理する
        /// </summary>
        /// <param name="bfs"></param>
        private void ParsePartBody(BufferedStream bfs)
        {
            // ポジション保持
            long nowpos = bfs.Position;

            // バウンダリを取得し長さを取得する
            long boundaryLength = this.CheckBoundary(bfs);

            // ポジション保持
            long savepos = bfs.Position;
            // CheckBoundary has already read past the delimiter to measure how many body bytes
            // come before it. The stream is rewound to the body start so those bytes can be
            // copied, then set back to just after the delimiter line.
            bfs.Seek(nowpos, SeekOrigin.Begin);

            // バッファ取得
            byte[] buffer = new byte[BUFFER_SIZE];
            // The body is copied in chunks of at most BUFFER_SIZE, so 200000 bytes go as 81920,
            // 81920 and 36160. A negative length, which CheckBoundary returns when the delimiter
            // directly follows the blank header line, copies nothing.
            while (boundaryLength > 0)
            {
                // バッファサイズを超えないか
                long readsize = BUFFER_SIZE <= boundaryLength ? BUFFER_SIZE : boundaryLength;

                // readsize分取得のち、書き込みなので割り当てたストリームをバッファ操作の必要がない。
                bfs.Read(buffer, 0, (int)readsize);
                parsePart.Data.Write(buffer, 0, (int)readsize);

                // 残りbyte数を減算
                boundaryLength -= readsize;
            }

            // ポジションを先に戻す
            bfs.Seek(savepos, SeekOrigin.Begin);

            // Both delimiter cases store the part the same way and differ only in the next state.
            // No other state can reach here, because CheckBoundary throws unless it set MIDDLE or
            // LAST.
            switch (boundaryState)
            {
                // middle boundary.
                case MimeBoundaryState.MIDDLE:

                    // With a base directory the file is closed once complete. The Add below throws
                    // ArgumentException if a part with the same Content-ID was already stored, so
                    // every Content-ID must be distinct.
                    if (this.baseDir != null)
                    {
                        // ファイルストリームのクローズ
                        this.parsePart.Data.Close();
                    }

                    // 格納ハッシュに格納
                    this.partTable.Add(this.parsePart.ContentId, this.parsePart);

                    // RootContentIdの退避
                    if (this.RootContentId == null)
                    {
                        // This is set only when the Content-Type had no start parameter, so the
                        // first part parsed becomes the root.
                        this.RootContentId = this.parsePart.ContentId;
                    }

                    // ステートマシンのステートを次へ遷移する
                    this.parsePart = null;
                    // Clearing parsePart makes the next ParsePartHeader create a fresh part, and
                    // the boundary reset prepares CheckBoundary for the next delimiter.
                    this.parseState = MimeParseState.partHeader;
                    this.boundaryState = MimeBoundaryState.UNDEF_NONE;
                    break;

                // last boundary.
                case MimeBoundaryState.LAST:

                    if (this.baseDir != null)
                    {
                        // ファイルストリームのクローズ
                        this.parsePart.Data.Close();
                    }

                    // 格納ハッシュに格納
                    this.partTable.Add(this.parsePart.ContentId, this.parsePart);

                    // RootContentIdの退避
                    if (this.RootContentId == null)
                    {
                        this.RootContentId = this.parsePart.ContentId;
                    }
                    this.parsePart = null;

                    // ステートマシンのステートを次へ遷移する
                    this.parseState = MimeParseState.msgEnd;
                    // msgEnd ends Deserialize's loop, so any bytes after the closing delimiter are
                    // never read.
                    this.boundaryState = MimeBoundaryState.UNDEF_NONE;
                    break;
            }
        }

        /// <summary>
        /// boundaryの取得
        /// middle boundaryとlast boundaryの取得を行う
        /// </summary>
        /// <returns></returns>
        private long CheckBoundary(BufferedStream bfs)
        {
            // 開始位置
            long pos_start = bfs.Position;

            // バイトサイズ
            long boundaryLength = 0;
            byte[] readBinary = null;
            // Lines are read one at a time from the body start, and lineStart records where each
            // line began. Lines whose length fits neither delimiter are body text and are skipped
            // without comparing bytes. After a match, Position minus lineStart minus the line
            // length is the terminator consumed: 2 for CRLF, 0 at end of input.
            for (long lineStart = bfs.Position; this.GetLineBinary(bfs, out readBinary); lineStart = bfs.Position)
            {
                // lastboundary判定
                if (readBinary.Length == this.hyphenBoundary.Length ||
                    readBinary.Length == this.hyphenBoundaryLast.Length)
                {
                    // --がなくなるとmiddleboundaryとみなせる。
                    if (this.hyphenBoundaryLast.SequenceEqual(readBinary))
                    {
                        // The CRLF before the closing boundary belongs to the delimiter, not the
                        // body. With boundary "b" that is 2 + 5 = 7 bytes taken off, plus the CRLF
                        // after the final boundary when one was read.
                        boundaryLength = Encoding.ASCII.GetByteCount("\r\n" + this.hyphenBoundaryLast_str) + (bfs.Position - lineStart - readBinary.Length);
                        boundaryState = MimeBoundaryState.LAST;
                        break;
                    }

                    if (this.hyphenBoundary.SequenceEqual(readBinary))
                    {
                        // A middle delimiter excludes the CRLF before it and the one after it.
                        // Example with boundary "b" and the body starting at 0 on
                        // "abc\r\n--b\r\n": the matching line ends at 10, the delimiter takes 2 +
                        // 3 + 2 = 7, and the body length is 10 - 7 - 0 = 3.
                        boundaryLength = Encoding.ASCII.GetByteCount("\r\n" + this.hyphenBoundary_str + "\r\n");
                        boundaryState = MimeBoundaryState.MIDDLE;
                        break;
                    }
                }
            }

            // このケースは正常なファイルだと生じないので、異常データ扱いにする
            if (boundaryLength == 0)
            {
                // A body that runs to the end of input without a delimiter is rejected.
                // boundaryLength is nonzero whenever a delimiter matched, so zero means none was
                // found.
                throw new InvalidDataException(LOGMSG_NOTFOUND_MIDDLE_LAST_BOUNDARY);
            }

            // boundaryの長さを返す
            return bfs.Position - boundaryLength - pos_start;
        }

        /// <summary>
        /// ストリームのClose処理
        /// メモリストリームの場合はCloseしてもメモリは開放されない
        /// </summary>
        public void ParsePartDispose()
        {
            // ディスポース完了
            if (this.parsePart != null)
            {
                // A part still being parsed, for example after an exception mid-body, is not yet
                // in partTable, so it is closed and its file removed here separately.
                this.parsePart.Close();

                // ファイルパスの場合、削除する
                string filePath = this.parsePart.Filepath;
                if (filePath != null)
                {
                    // Close above has already released the file handle, which the delete needs.
                    File.Delete(filePath);
                }

                this.parsePart.Dispose();
                this.parsePart = null;
            }

            // ハッシュ取得
            IDictionaryEnumerator enumerator = this.partTable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                MimePart part = (MimePart)enumerator.Value;
                part.Close();

                // ファイルパスの場合、削除する
                string filePath = part.Filepath;
                if (filePath != null)
                {
                    // Files of completed parts are deleted too, including those Deserialize
                    // already returned, so their data must be copied or moved out before disposal.
                    File.Delete(filePath);
                }
            }

            // This is the same object Deserialize returned, so the caller's table is emptied as
            // well.
            this.partTable.Clear();
        }

        /// <summary>
        /// Content-TypeからBoundaryを調べ、boundary-start表記に変換する
        /// </summary>
        /// <param name="ctype"></param>
        private void ParseContentType(string i_ctype)
        {
            // ';'の区切りで格納する。
            // 区切り文字:半角セミコロン
            string[] splitStrings = i_ctype.Split(new char[] { ';' }, 2);
            // The text before the first ';' (the media type itself) is skipped without being
            // checked, and at least one parameter must follow it.
            if (splitStrings.Length != 2)
            {
                this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_CONTENTTYPE, i_ctype);
            }

            // コンテンツタイプ以降からを取得
            string contentType = splitStrings[1];

            // contentTypeは2つ目以降
            do
            {
                // '='の区切りで格納する。
                // 区切り文字:半角イコール
                string[] splitContentType = contentType.Split(new char[] { '=' }, 2);
                // Each pass parses one name=value pair from the front of the remaining text. The
                // helper returns the text after that value's ';', or null for the last value,
                // which ends the loop. For example, "boundary=\"b\"; start=\"<r>\"" takes two
                // passes.
                if (splitContentType.Length != 2)
                {
                    this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_CONTENTTYPE, i_ctype);
                }

                // Names are compared in lower case, while values keep their case.
                string param_name = splitContentType[0].Trim().ToLower();
                string value = splitContentType[1].Trim();

                // start-infoの場合
                if (param_name.Equals(PARAM_NAME_STARTINFO))
                {
                    // start-info has its own parser because its quoted value may contain escaped
                    // quotes.
                    contentType = this.GetStartInfoValue(value);
                }

                // start-info以外の場合
                else
                {
                    contentType = this.GetNonStartInfoValue(param_name, value);
                }
            }
            while (contentType != null);
        }

        /// <summary>
        /// バリュー値として格納されている値を返す(ダブルコートありの場合)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetStartInfoValue(string value)
        {
            // Sets StartInfo and returns the parameters after it, or null. A quoted value ends at
            // the first quote not preceded by a backslash; an unquoted one ends at the next ';'.
            int startIndex;
            string[] remain;
            if (value.StartsWith("\""))
            {
                if (value.Length < 2)
                {
                    this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_VALUE, value);
                }

                // 始めの文字がダブルコートの場合、次のダブルコートを探しにゆく
                // '\"'の場合はエスケープなので認識しない
                startIndex = this.SearchLastDoubleQuoteIndex(value);
                // Splitting from the closing quote puts that quote and any text before the next
                // ';' into remain[0], which is dropped; remain[1] holds the parameters that
                // follow.
                remain = value.Substring(startIndex).Split(new char[] { ';' }, 2);
            }
            else
            {
                remain = value.Split(new char[] { ';' }, 2);

                // The value runs to the next ';' and is trimmed, so "text/xml; charset=x" stores
                // text/xml and leaves charset for the next pass.
                this.StartInfo = remain[0].Trim();
            }

            if (remain.Length != 2)
            {
                return null;
            }
            else
            {
                return remain[1];
            }
        }

        /// <summary>
        /// vlaueのStartIndexを探す
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private int SearchLastDoubleQuoteIndex(string value)
        {
            // The search starts after the opening quote. For the quoted value "a\"b", the quote at
            // index 3 follows a backslash, so the search resumes at 4 and stops at the quote at 5.
            // StartInfo becomes a\"b with the backslash kept, and 5 is returned.
            int startIndex = 1;
            int endDoubleQuoteIndex;

            while (true)
            {
                endDoubleQuoteIndex = value.IndexOf('\"', startIndex);
                if (endDoubleQuoteIndex == -1)
                {
                    this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_VALUE, value);
                }
                // 一個前がエスケープだった場合は、startIndexを進めてWhileの頭に戻る
                else if (value[endDoubleQuoteIndex - 1] == '\\')
                {
                    startIndex = endDoubleQuoteIndex + 1;
                    // A backslash-quote at the very end leaves nothing more to search, so the
                    // value is rejected as unterminated.
                    if (startIndex >= value.Length)
                    {
                        this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_VALUE, value);
                    }
                    continue;
                }
                // 一個前がエスケープでない場合は、ダブルコートの終了なので終わる
                else
                {
                    break;
                }
            }

            // startInfoの格納
            this.StartInfo = value.Substring(1, endDoubleQuoteIndex - 1);

            // This is the index of the closing quote itself, not of the text after it.
            return endDoubleQuoteIndex;
        }

        /// <summary>
        /// vlaueStartInfo以外のvalueを取得する
        /// </summary>
        /// <param name="i_param_name"></param>
        /// <param name="i_value"></param>
        /// <returns></returns>
        private string GetNonStartInfoValue(string i_param_name, string i_value)
        {
            // 次へ申し送る
            string[] split = i_value.Split(new char[] { ';' }, 2);

            // 値のトリムを行い`"`が含まれるかを検査
            string trim = split[0].Trim();
            // The value runs to the next ';', including a ';' inside quotes. Surrounding double
            // quotes are removed, so "b1" becomes b1, and an empty value in either form throws.
            string intermediate;
            if (trim.StartsWith("\"") && trim.EndsWith("\""))
            {
                // 空の値は異常値
                if (trim.Length <= 2)
                {
                    // Both "" (length 2) and a lone quote (length 1, which both starts and ends
                    // with a quote) land here.
                    this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_VALUE, i_value);
                }
                intermediate = trim.Substring(1, trim.Length - 2);
            }
            // `"`が含まれない場合、長さが0の時とかは異常値
            else
            {
                if (trim.Length == 0)
                {
                    this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_VALUE, i_value);
                }
                intermediate = trim;
            }

            switch (i_param_name)
            {
                // boundaryの場合,文字列からバイナリに変換しておく
                case PARAM_NAME_BOUNDARY:

                    // boundaryの合成
                    this.hyphenBoundary_str = "--" + intermediate;
                    // Both delimiter forms are kept as bytes, for comparing with raw lines, and as
                    // strings, for computing lengths in CheckBoundary; boundary b gives "--b" and
                    // "--b--".
                    this.hyphenBoundary = Encoding.ASCII.GetBytes("--" + intermediate);
                    this.hyphenBoundaryLast_str = "--" + intermediate + "--";
                    this.hyphenBoundaryLast = Encoding.ASCII.GetBytes("--" + intermediate + "--");
                    break;

                // Startの場合は、RootContentIDへの格納
                case PARAM_NAME_START:

                    // This replaces the default of taking the first part parsed as root. It is
                    // stored with only the quotes removed, so it finds its part in the table only
                    // if it matches that part's Content-ID header text exactly.
                    this.RootContentId = intermediate;

                    break;

                // typeの場合は、RootContentTypeへの格納
                case PARAM_NAME_TYPE:

                    this.RootContentType = intermediate;

                    break;

                // charsetの場合は無視
                case PARAM_NAME_CHARSET:

                    // charset is accepted but not stored.
                    break;

                default:
                    this.ThrowException(MethodBase.GetCurrentMethod().Name, LOGMSG_INVALIDPARAM_NAME, i_param_name);
                    break;
            }

            // 次のパラメータが存在する場合
            if (split.Length == 2)
            {
                // The remainder still begins with any space after the ';'; the next pass trims it
                // after splitting at '='.
                return split[1];
            }
            // 最後のパラメータの場合
            else
            {
                return null;
            }
        }

        /// <summary>
        /// バッファリーダーからバイナリで１行を読み込む
        /// </summary>
        /// <param name="input"></param>
        /// <param name="readBinary"></param>
        /// <returns></returns>
        private bool GetLineBinary(BufferedStream bfs, out byte[] readBinary)
        {
            // 呼び出し元でboolチェックされるが初期化必要
            readBinary = null;

            // Returns false only when the stream is already at its end.
            bool success = false;

            // 行がバッファを跨ぐ場合の途中までのバイト列
            MemoryStream partial = new MemoryStream();

            // バッファーエンドに当たるまでループ
            while (bfs.Length != bfs.Position)
            {
                // 改行区切りを見つける
                success = this.SearchCrIndex(bfs, out readBinary);

                if (success)
                {
                    break;
                }

                // Without a CRLF in this chunk, the bytes read so far are kept and the next chunk
                // continues the same line, so lines longer than BUFFER_SIZE are put together
                // across reads.
                partial.Write(readBinary, 0, readBinary.Length);
            }

            // A line split across chunks is joined with its final piece, while a line found within
            // one chunk is returned as it is.
            if (success && partial.Length > 0)
            {
                partial.Write(readBinary, 0, readBinary.Length);
                readBinary = partial.ToArray();
            }

            return success;
        }

        /// <summary>
        /// CRのインデックスを探す
        /// </summary>
        /// <param name="bfs"></param>
        /// <param name="crIndex"></param>
        /// <returns></returns>
        private bool SearchCrIndex(BufferedStream bfs, out byte[] readBinary)
        {
            // Reads up to BUFFER_SIZE bytes and looks for a CR followed by LF. A lone CR with no
            // LF after it stays part of the line, and the search continues past it.
            bool success = false;

            // 呼び出し元でboolチェックされるが初期化必要
            readBinary = null;

            // バッファサイズを超えないか
            long readsize = BUFFER_SIZE <= (bfs.Length - bfs.Position) ? BUFFER_SIZE : (bfs.Length - bfs.Position);

            // 変数初期化
            System.Byte[] bytes = new System.Byte[readsize];

            // 読みだし
            bfs.Read(bytes, 0, bytes.Length);

            // post位置を変えてCRのインデックス探し
            int postIndex = 0;
            int crIndex = 0;
            while (crIndex > -1)
            {
                // 最初位置のインデックスからCRのインデックスを探す
                crIndex = Array.IndexOf(bytes, (byte)0x0d, postIndex);

                // CRが見つからない、またはバッファ末尾がCRの場合
                if (crIndex == -1 || crIndex == bytes.Length - 1)
                {
                    // Without a CRLF, the rest of the stream is returned as the last line only
                    // when this read reached the end. Otherwise the bytes so far are returned as
                    // part of a longer line, and a trailing CR is left for the next read.
                    if (bfs.Length == bfs.Position)
                    {
                        // 最後の行の場合
                        // byte配列の値をそのままセットする
                        readBinary = bytes;
                        // At end of input the whole chunk becomes the line, including a final CR
                        // if the data ends with one.
                        success = true;
                    }
                    else
                    {
                        // For example, a full 81920-byte chunk ending in CR keeps 81919 bytes and
                        // seeks back one, so the next read starts at that CR and can see whether
                        // LF follows.
                        int keep = crIndex == -1 ? bytes.Length : crIndex;
                        readBinary = new byte[keep];
                        Array.Copy(bytes, 0, readBinary, 0, keep);
                        bfs.Seek(keep - bytes.Length, SeekOrigin.Current);
                    }
                    break;
                }

                // 改行を検出
                if (bytes[crIndex + 1] == 0x0a)
                {
                    // readbinaryは0x0dの手前までのbyte配列
                    readBinary = new byte[crIndex];
                    Array.Copy(bytes, 0, readBinary, 0, crIndex);
                    // 次の読み込み開始位置
                    long nextpos = bfs.Position - readsize + crIndex + 2;
                    // Position is now past the whole chunk, so subtracting readsize gives the
                    // chunk start, and adding crIndex + 2 skips the CRLF. A chunk read from 100
                    // with its CR at index 3 resumes at 105, leaving 3 bytes in the line.
                    success = true;

                    // ポジションの修正
                    bfs.Seek(nextpos, SeekOrigin.Begin);
                    break;
                }

                // 次の検査で8bit配列の残り文字を見分けられる様に進めておく
                postIndex = crIndex + 1;
            }

            return success;
        }

        /// <summary>
        /// ファイル生成時の名称決定ルール
        /// </summary>
        /// <param name="prefix">プレフィックス</param>
        /// <param name="suffix">サフィックス</param>
        /// <returns></returns>
        private string GenerateFileName(string i_prefix, string i_suffix)
        {
            // Uses the 36-character hyphenated GUID text; a null prefix or suffix adds nothing, so
            // a JPEG part gets a name of the GUID plus .jpg.
            Guid g = Guid.NewGuid();
            return i_prefix + g.ToString() + i_suffix;
        }

        /// <summary>
        /// 例外をスロー
        /// </summary>
        /// <param name="message"></param>
        private void ThrowException(string i_methodName, string i_message, string i_prm = "")
        {
            // Logs a warning and throws a plain System.Exception whose message is the text plus
            // the optional value. Every call site relies on this never returning; ParsePartHeader,
            // for example, indexes the split result right after its check.
            s_logger.Warn(i_methodName, i_message + i_prm);
            throw new System.Exception(i_message + i_prm);
        }

        //******************************************************
        // デストラクタ
        //******************************************************
        #region デストラクタ
        public void Dispose()
        {
            // Disposal closes all part streams and deletes all files created by the parse.
            this.Dispose(true);
        }

        protected virtual void Dispose(bool i_disposing)
        {
            if (i_disposing)
            {
                this.ParsePartDispose();
            }
        }
        #endregion
    }
}
