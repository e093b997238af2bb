/*
 * Encodes and decodes WCF messages as XML text in the character set named by the factory, and logs
 * every buffered incoming message before parsing it. Content type, media type and message version
 * all come from the factory passed to the constructor, with the content type captured once there.
 * A buffered read copies the bytes out, returns the pooled buffer and then parses through the
 * stream overload, which also fills in a missing Action header.
 */
using System;
using System.IO;
using System.Text;
using System.ServiceModel.Channels;
using System.Xml;

using NLog;

namespace Selnevel.BRIDEMEX.MC.CdsService.ServiceModel
{
    /// <summary>
    /// コーデック
    /// </summary>
    public class CustomTextMessageEncoder : MessageEncoder
    {
        private static Logger s_logger = LogManager.GetLogger("SoapLogger");
        private CustomTextMessageEncoderFactory factory;
        private XmlWriterSettings writerSettings;
        private string contentType;

        public CustomTextMessageEncoder(CustomTextMessageEncoderFactory factory)
        {
            this.factory = factory;
            this.writerSettings = new XmlWriterSettings();
            // Encoding.GetEncoding throws for an unknown charset name, so a bad factory setting
            // makes construction fail rather than letting the encoder write in the wrong encoding.
            this.writerSettings.Encoding = Encoding.GetEncoding(factory.CharSet);
            this.contentType = this.factory.MediaType;
        }

        public override string ContentType
        {
            get
            {
                return this.contentType;
            }
        }

        public override string MediaType
        {
            get
            {
                return this.factory.MediaType;
            }
        }

        public override MessageVersion MessageVersion
        {
            get
            {
                return this.factory.MessageVersion;
            }
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            //基本的には読み込みは使わないはず。そのため、処理はいれていない。
            byte[] msgContent = new byte[buffer.Count];
            Array.Copy(buffer.Array, buffer.Offset, msgContent, 0, msgContent.Length);
            // The pooled buffer is handed back only after its bytes are copied into msgContent, so
            // the later parse never reads pooled memory.
            bufferManager.ReturnBuffer(buffer.Array);
            try
            {
                // The log text is decoded as UTF-8 whatever the incoming charset, and a logging
                // failure is swallowed so that the read still goes ahead.
                s_logger.Info(Encoding.UTF8.GetString(msgContent));
            }catch
            {
                //何か出力して死んではいけません
            }
            return this.ReadMessage(new MemoryStream(msgContent), int.MaxValue);
        }

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            //基本的には読み込みは使わないはず。そのため、処理はいれていない。
            XmlReader reader = XmlReader.Create(stream);
            Message message = Message.CreateMessage(reader, maxSizeOfHeaders, this.MessageVersion);

            if (string.IsNullOrEmpty(message.Headers.Action))
            {
                // When no Action header is present, the first element's namespace plus local name
                // stands in as the action. It is read from a copy of the body, because Mono leaves
                // the reader on the Body element itself rather than on its first child.
                MessageBuffer buffer = message.CreateBufferedCopy(int.MaxValue);
                XmlDictionaryReader body = buffer.CreateMessage().GetReaderAtBodyContents();
                body.MoveToContent();
                // A fresh message is taken from the buffer because CreateBufferedCopy consumes the
                // original message.
                message = buffer.CreateMessage();
                // The namespace and the local name are joined with no separator; for example,
                // element Foo in namespace urn:x/ gives the Action urn:x/Foo.
                message.Headers.Action = body.NamespaceURI + body.LocalName;
            }

            return message;
        }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {

            byte[] messageBytes;
            int messageLength;

            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter xw = XmlWriter.Create(stream, this.writerSettings))
                {

                    message.WriteMessage(xw);
                    xw.Close();

                    // The writer is closed first so that all output is flushed. GetBuffer returns
                    // the whole internal array, which can be longer than the data, so Position
                    // gives the real length.
                    messageBytes = stream.GetBuffer();
                    messageLength = (int)stream.Position;
                    stream.Close();
                }
            }

            int totalLength = messageLength + messageOffset;
            // The pooled buffer can be larger than requested. The segment covers only the message
            // bytes after the reserved offset; for example, offset 8 and 100 bytes of XML occupy
            // positions 8 to 107.
            byte[] totalBytes = bufferManager.TakeBuffer(totalLength);
            Array.Copy(messageBytes, 0, totalBytes, messageOffset, messageLength);


            ArraySegment<byte> byteArray = new ArraySegment<byte>(totalBytes, messageOffset, messageLength);
            return byteArray;
        }

        /// <summary>
        /// CloseOutput is left at its default, so closing the writer flushes the output but leaves
        /// the caller's stream open.
        /// </summary>
        public override void WriteMessage(Message message, Stream stream)
        {
            using (XmlWriter xw = XmlWriter.Create(stream, this.writerSettings))
            {

                message.WriteMessage(xw);
                xw.Close();
            }

        }
    }
}
