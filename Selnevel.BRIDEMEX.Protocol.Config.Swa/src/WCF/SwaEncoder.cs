/*
 * Wraps an inner WCF message encoder to add SOAP with Attachments: when the current operation's
 * outgoing message properties hold a byte array under the attachment key, writes go out as a
 * multipart/related body with the SOAP envelope as root part and the bytes as one octet-stream
 * part; otherwise the inner encoder writes the message unchanged. Reads accept multipart/related,
 * whose root part becomes the SOAP message and whose first other part is put back into the
 * message's properties under the same key, and text/xml, which is parsed directly. The SOAP
 * Content-ID and MIME boundary are fixed when the encoder is built. Each write records its
 * OperationContext in a field that later reads fall back on.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Xml;
    using Selnevel.BRIDEMEX.Protocol.Config.Swa.MIME;

    /// <summary>
    /// Swa Encoder class
    /// for machine site when swauth
    /// </summary>
    public class SwaEncoder : MessageEncoder
    {
        /// <summary>
        /// inner encoder
        /// </summary>
        protected readonly MessageEncoder inner_encoder_;

        /// <summary>
        /// Content-ID of the SOAP part
        /// </summary>
        private readonly string m_SoapData_ContentID;

        /// <summary>
        /// MIME boundary
        /// </summary>
        private readonly string m_Mime_Boundary_Data;

        /// <summary>
        /// The operation context the request was written under. Mono reads the reply on another
        /// thread than the call's, where OperationContext.Current is null.
        /// </summary>
        private OperationContext m_requestContext;

        /// <summary>
        /// mime part count
        /// </summary>
        private const int m_MIMEPart_Count = 2;

        /// <summary>
        /// not valid mime message
        /// </summary>
        private const string m_MSG_Invalid_Mime =
            "Invalid mime message sent! Soap with attachments makes sense, only, with" + 
            " at least 2 mime message content parts!";

        /// <summary>
        /// invalid content type
        /// </summary>
        private const string m_MSG_Invalid_Type =
            "Invalid content type for reading message: {0}! Supported content types "
            + "are multipart/related and text/xml!";

        /// <summary>
        /// invalid content type
        /// </summary>
        private const string m_MSG_Invalid_MsgProp = "Invaild messageProperties(Attachment Content-ID data) Error!";

        /// <summary>
        /// No OperationContext
        /// </summary>
        private const string m_MSG_No_OperationContext = 
            "No current OperationContext available! On clients please use "
            + "OperationScope as follows to establish an operation context:" + 
            " \r\n\r\nusing(OperationScope Scope = new OperationScope(YourProxy.InnerChannel) { "
            + "YouProxy.MethodCall(...); }";

        /// <summary>
        /// invalid content type
        /// </summary>
        private const string m_MSG_Invalid_attachment = 
            "OperationContext.Current.OutgoingMessageProperties[\"{0}\"] needs to be a byte[] array with the attachment content!";

        /// <summary>
        /// action
        /// </summary>
        private const string m_SOAP_HEADER_ACTION = "Action";

        /// <summary>
        /// to
        /// </summary>
        private const string m_SOAP_HEADER_TO = "To";

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="i_innerEncoder">inner encoder</param>
        /// <param name="i_factory">factory</param>
        public SwaEncoder(MessageEncoder i_innerEncoder, SwaEncoderFactory i_factory)
        {
            // The inner encoder writes every message without an attachment, reports the content
            // and media type for them, and is set as the message's encoder in both WriteMessage
            // overloads.
            this.inner_encoder_ = i_innerEncoder;
            // Generated once per encoder, so every multipart message from this instance uses the
            // same root Content-ID.
            this.m_SoapData_ContentID = MimeSerializer.GenerateContentId(null, SwaEncoderConstants.DEFAULT_SOURCE_IPADDRESS);
            // The boundary is fixed as well; ContentType and WriteMessage both build their
            // serializers from these two fields, so the header and the body are made with the same
            // boundary and root ID.
            this.m_Mime_Boundary_Data = MimeSerializer.GenerateBoundary(SwaEncoderConstants.BOUNDARY_PREFIX, SwaEncoderConstants.BOUNDARY_SUFFIX);
        }
        
        /// <summary>
        /// property Content Type
        /// </summary>
        public override string ContentType
        {
            get
            {
                // Multipart is chosen only when the attachment property is present with a non-null
                // value, matching WriteMessage.
                this.VerifyOperationContext();

                string s = null;
                if (OperationContext.Current.OutgoingMessageProperties.ContainsKey(SwaEncoderConstants.ATTACHMENT_PROPERTY)
                    && OperationContext.Current.OutgoingMessageProperties[SwaEncoderConstants.ATTACHMENT_PROPERTY] != null)
                {
                    // The serializer is made only to read its ContentType, using the same
                    // arguments as WriteMessage, and is disposed at once.
                    using(var ms = new MimeSerializer("text/xml", this.m_SoapData_ContentID, this.m_Mime_Boundary_Data))
                    {
                        s = ms.ContentType;
                    }
                }
                else
                {
                    // Without an attachment the inner encoder's content type is reported, matching
                    // the inner-encoder write path.
                    return this.inner_encoder_.ContentType;
                }

                return s;
            }
        }

        /// <summary>
        /// Media Type
        /// </summary>
        public override string MediaType
        {
            get
            {
                // Uses the same attachment test as ContentType, so media type and content type
                // always agree on multipart or not.
                this.VerifyOperationContext();

                if (OperationContext.Current.OutgoingMessageProperties.ContainsKey(SwaEncoderConstants.ATTACHMENT_PROPERTY)
                    && OperationContext.Current.OutgoingMessageProperties[SwaEncoderConstants.ATTACHMENT_PROPERTY] != null)
                {
                    // The capitalized form is reported here; the read methods lower-case incoming
                    // types before comparing, so the case does not matter on read.
                    return SwaEncoderConstants.MULTIPART_RELATED_TAG_CAPITAL;
                }
                else
                {
                    return this.inner_encoder_.MediaType;
                }
            }
        }

        /// <summary>
        /// Message Version
        /// </summary>
        public override MessageVersion MessageVersion
        {
            get
            {
                // A fixed SOAP 1.1 version with WS-Addressing August 2004, also used by
                // MakeSOAPmessage to parse every incoming message.
                return SwaEncoderConstants.SoapMessageVersion;
            }
        }

        /// <summary>
        /// check support content type
        /// </summary>
        /// <param name="i_contentType">Content Type</param>
        /// <returns>bool</returns>
        public override bool IsContentTypeSupported(string i_contentType)
        {
            // A prefix test after lowering: "Multipart/Related; boundary=..." matches, while a
            // type such as "application/soap+xml" does not. These are the same two prefixes the
            // read methods accept.
            string lowerCase = i_contentType.ToLower();
            return lowerCase.StartsWith(SwaEncoderConstants.MULTIPART_RELATED_TAG)
                   || lowerCase.StartsWith(SwaEncoderConstants.TEXT_XML_TAG);
        }

        /// <summary>
        /// read message
        /// </summary>
        /// <param name="i_buffer">buffer</param>
        /// <param name="i_bufferManager">buffer manager</param>
        /// <param name="i_contentType">content type</param>
        /// <returns>message</returns>
        public override Message ReadMessage(
                        ArraySegment<byte> i_buffer, 
                        BufferManager i_bufferManager, 
                        string i_contentType)
        {
            // Buffered overload: the pooled buffer is copied and given back before any parsing.
            byte[] msgContents = null;

            MemoryStream msgContentsStream = null;
            Message out_message = null;
            try
            {
                this.VerifyOperationContext();

                string lowerCase = i_contentType.ToLower();

                if (lowerCase.StartsWith(SwaEncoderConstants.MULTIPART_RELATED_TAG))
                {
                    // After this call the pooled buffer has been returned, so everything below
                    // reads only the private copy.
                    this.ConvertMemoryStream(i_buffer, i_bufferManager, out msgContentsStream, out msgContents);
                    // Passes both the stream and its byte array to the decoder; this overload has
                    // no header-size limit, so Int32.MaxValue is used.
                    this.DecodeSwA(msgContentsStream, msgContents, Int32.MaxValue, i_contentType, out out_message);
                    // The copy can be closed here because DecodeSwA builds the message from a
                    // separate stream holding the root part.
                    msgContentsStream.Close();
                    msgContentsStream = null;
                }
                else if (lowerCase.StartsWith(SwaEncoderConstants.TEXT_XML_TAG))
                {
                    // TEXT_XML
                    this.ConvertMemoryStream(i_buffer, i_bufferManager, out msgContentsStream, out msgContents);
                    // This stream is not closed on success because the created message reads from
                    // it through its XmlReader.
                    this.MakeSOAPmessage(msgContentsStream, Int32.MaxValue, out out_message);
                }
                else
                {
                    // Any type other than the two prefixes is rejected, the same rule as
                    // IsContentTypeSupported.
                    throw new ArgumentException(String.Format(m_MSG_Invalid_Type, i_contentType));
                }
                return out_message;
            }
            catch 
            {
                // On any failure the copy and a partly built message are closed, then the original
                // exception is rethrown.
                if (msgContentsStream != null)
                {
                    msgContentsStream.Close();
                    msgContentsStream = null;
                }
                if (out_message != null)
                {
                    out_message.Close();
                    out_message = null;
                }
                
                msgContents = null;
                throw;
            }
        }

        /// <summary>
        /// read message
        /// </summary>
        /// <param name="i_stream">stream</param>
        /// <param name="i_maxSizeOfHeaders">max size of headers</param>
        /// <param name="i_contentType">content type</param>
        /// <returns>message</returns>
        public override Message ReadMessage(
                        Stream i_stream,
                        int i_maxSizeOfHeaders, 
                        string i_contentType)
        {
            // Streamed overload: the caller's stream is read directly and is neither copied nor
            // closed here.
            Message out_message = null;
            try
            {
                this.VerifyOperationContext();
                
                string lowerCase = i_contentType.ToLower();

                if (lowerCase.StartsWith(SwaEncoderConstants.MULTIPART_RELATED_TAG))
                {
                    // No byte array exists in this path, so null is passed and the deserializer
                    // only has the stream.
                    this.DecodeSwA(i_stream, null, i_maxSizeOfHeaders, i_contentType, out out_message);
                }
                else if (lowerCase.StartsWith(SwaEncoderConstants.TEXT_XML_TAG))
                {
                    this.MakeSOAPmessage(i_stream, i_maxSizeOfHeaders, out out_message);
                }
                else
                {
                    throw new ArgumentException(String.Format(m_MSG_Invalid_Type, i_contentType));
                }
                return out_message;
            }
            catch
            {
                if (out_message != null)
                {
                    out_message.Close();
                    out_message = null;
                }

                throw;
            }
        }

        /// <summary>
        /// convert memory stream
        /// </summary>
        /// <param name="i_buffer">buffer</param>
        /// <param name="i_bufferManager">buffer manager</param>
        /// <param name="o_msgContentsStream">out message contents stream</param>
        /// <param name="o_msgContents">out message contents</param>
        private void ConvertMemoryStream(
                        ArraySegment<byte> i_buffer, 
                        BufferManager i_bufferManager, 
                        out MemoryStream o_msgContentsStream,
                        out byte[] o_msgContents)
        {
            // Copies exactly Count bytes from Offset; for example a segment with offset 10 and
            // count 500 yields a 500-byte array holding Array[10] to Array[509].
            o_msgContents = new byte[i_buffer.Count];
            Array.Copy(i_buffer.Array, i_buffer.Offset, o_msgContents, 0, o_msgContents.Length);

            // The whole pooled array goes back to the manager at once, which is why the copy has
            // to be made first.
            i_bufferManager.ReturnBuffer(i_buffer.Array);

            o_msgContentsStream = new MemoryStream(o_msgContents);
        }

        /// <summary>
        /// decode swa
        /// </summary>
        /// <param name="i_stream">encoding stream</param>
        /// <param name="i_dataByBytes">message data by bytes</param>
        /// <param name="i_maxSizeOfHeaders">max size of headers</param>
        /// <param name="i_contentType">content type</param>
        /// <param name="o_msg">decoded message</param>
        private void DecodeSwA(
                        Stream i_stream, 
                        byte[] i_dataByBytes, 
                        int i_maxSizeOfHeaders, 
                        string i_contentType, 
                        out Message o_msg)
        {
            MimeDeserializer md = null;
            MemoryStream tempStream = null;

            try
            {
                // The deserializer is built from the full content-type header and returns the
                // parts keyed by Content-ID, as the indexing below uses them.
                md = new MimeDeserializer(i_contentType);
                var mimeParts = md.Deserialize(i_stream, i_dataByBytes);

                // A single part would just be plain SOAP, so fewer than two parts is treated as an
                // invalid SwA message.
                if (2 > mimeParts.Count)
                {
                    throw new ArgumentException(m_MSG_Invalid_Mime);
                }

                // The root part is looked up by the deserializer's root Content-ID and its data is
                // copied into a new stream, so the message stays usable after the deserializer is
                // disposed.
                tempStream = new MemoryStream(((MemoryStream)((MimePart)mimeParts[md.RootContentId]).Data).ToArray());
                this.MakeSOAPmessage(tempStream, i_maxSizeOfHeaders, out o_msg);
                
                // Only the first part that is not the root is attached, because of the break; any
                // later parts are dropped. It is stored under the same key that outgoing
                // attachments use, so callers read it from the reply's properties.
                foreach (MimePart mimePart in mimeParts.Values)
                {
                    if (!(mimePart.ContentId == md.RootContentId))
                    {
                        MemoryStream stream = (MemoryStream)mimePart.Data;
                        o_msg.Properties.Add(SwaEncoderConstants.ATTACHMENT_PROPERTY, stream.ToArray());
                        break;
                    }
                }

                // The deserializer is disposed on success, while tempStream stays open as the
                // source of the message.
                md.Dispose();
                md = null;
            }
            catch
            {
                if (tempStream != null)
                {
                    tempStream.Close();
                    tempStream = null;
                }

                if (md != null)
                {
                    md.Dispose();
                    md = null;
                }

                throw;
            }
        }
        
        /// <summary>
        /// make SOAP Message
        /// </summary>
        /// <param name="i_stream">encoding stream</param>
        /// <param name="i_maxSizeOfHeaders">max size of headers</param>
        /// <param name="o_msg">decoded message</param>
        private void MakeSOAPmessage(Stream i_stream, int i_maxSizeOfHeaders, out Message o_msg)
        {
            XmlReader reader = null;

            try
            {
                // The reader is closed only when creation fails; on success the message keeps
                // reading from it.
                reader = XmlReader.Create(i_stream);
                o_msg = Message.CreateMessage(reader, i_maxSizeOfHeaders, this.MessageVersion);
            }
            catch
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                throw;
            }
        }

        /// <summary>
        /// Write message with stream
        /// </summary>
        /// <param name="i_message">message</param>
        /// <param name="i_stream">encoded result stream</param>
        public override void WriteMessage(Message i_message, Stream i_stream)
        {
            // The context is checked and then recorded, so a reply read later on another thread
            // can fall back on it. The field is shared by every call on this encoder, so the most
            // recent write's context is the one kept.
            this.VerifyOperationContext();
            this.m_requestContext = OperationContext.Current;

            // set inner encoder to message
            i_message.Properties.Encoder = this.inner_encoder_;

            // soapAction とToを保持しておく。
            this.ChangeSOAPHeader(i_message);

            byte[] attachment = null;

            if (OperationContext.Current.OutgoingMessageProperties.ContainsKey(SwaEncoderConstants.ATTACHMENT_PROPERTY))
            {
                // This cast cannot fail because VerifyOperationContext has already required the
                // value to be null or a byte array.
                attachment = (byte[])OperationContext.Current.OutgoingMessageProperties[SwaEncoderConstants.ATTACHMENT_PROPERTY];
            }
            
            if (attachment == null)
            {
                // No attachment (missing key or null value) means the inner encoder writes the
                // message exactly as without this encoder.
                this.inner_encoder_.WriteMessage(i_message, i_stream);
                return;
            }

            // get Content ID for cid
            string keyAttachmentContentID = null;
            string keyAttachmentContentIDValuePrefix = null;
            // Once an attachment is present, both the Content-ID key and the value prefix
            // properties must be set, or an ArgumentException stops the write.
            this.GetContentIDData(ref keyAttachmentContentID, ref keyAttachmentContentIDValuePrefix);

            // The SOAP root part is serialized first and the attachment part second, each written
            // with false as it is added; the last call, with true, completes the multipart body.
            using (MimeSerializer mimeSerializer = new MimeSerializer("text/xml", this.m_SoapData_ContentID, this.m_Mime_Boundary_Data))
            {
                this.MakeSOAPPart(mimeSerializer, i_message, i_stream);
                this.MakeAttachmentPart(
                            mimeSerializer, 
                            attachment, 
                            keyAttachmentContentID, 
                            keyAttachmentContentIDValuePrefix, 
                            i_stream);

                mimeSerializer.Serialize(i_stream, true);
            }
        }

        /// <summary>
        /// Write message with ArraySegment<byte>
        /// </summary>
        /// <param name="i_message">message</param>
        /// <param name="i_maxMessageSize">max message size</param>
        /// <param name="i_bufferManager">buffer manager</param>
        /// <param name="i_messageOffset">message offset</param>
        /// <returns>encoded message</returns>
        public override ArraySegment<byte> WriteMessage(
            Message i_message, 
            int i_maxMessageSize, 
            BufferManager i_bufferManager,
            int i_messageOffset)
        {
            // Buffered overload: the multipart body is first built in a temporary stream and then
            // copied into a pooled buffer.
            byte[] soapOuterByteData = null;
            byte[] attachment = null;

            try
            {
                this.VerifyOperationContext();
                this.m_requestContext = OperationContext.Current;

                // set inner encoder to message
                i_message.Properties.Encoder = this.inner_encoder_;
                
                // soapAction とToを保持しておく。
                this.ChangeSOAPHeader(i_message);

                attachment = null;

                if (OperationContext.Current.OutgoingMessageProperties.ContainsKey(SwaEncoderConstants.ATTACHMENT_PROPERTY))
                {
                    attachment = (byte[])OperationContext.Current.OutgoingMessageProperties[SwaEncoderConstants.ATTACHMENT_PROPERTY];
                }

                if (attachment == null)
                {
                    // Without an attachment the inner encoder handles the size limit, the buffer
                    // and the offset itself.
                    return this.inner_encoder_.WriteMessage(
                                                    i_message, i_maxMessageSize, i_bufferManager, i_messageOffset);
                }

                // get Content ID for cid
                string keyAttachmentContentID = null;
                string keyAttachmentContentIDValuePrefix = null;
                this.GetContentIDData(ref keyAttachmentContentID, ref keyAttachmentContentIDValuePrefix);
                
                // A temporary stream is used because the final length is needed before a pooled
                // buffer of the right size can be taken.
                using (MemoryStream writeStream = new MemoryStream())
                {
                    using (MimeSerializer mimeSerializer = new MimeSerializer("text/xml", this.m_SoapData_ContentID, this.m_Mime_Boundary_Data))
                    {
                        this.MakeSOAPPart(mimeSerializer, i_message, writeStream);
                        this.MakeAttachmentPart(
                                        mimeSerializer, 
                                        attachment, 
                                        keyAttachmentContentID, 
                                        keyAttachmentContentIDValuePrefix, 
                                        writeStream);
                        mimeSerializer.Serialize(writeStream, true);
                    }

                    soapOuterByteData = writeStream.ToArray();
                }

                // The buffer must hold the offset plus the message; for example offset 64 and a
                // 1000-byte body take a buffer of at least 1064 bytes, and the returned segment is
                // (64, 1000).
                byte[] buf = i_bufferManager.TakeBuffer(i_messageOffset + soapOuterByteData.Length);
                Array.Copy(soapOuterByteData, 0, buf, i_messageOffset, soapOuterByteData.Length);

                ArraySegment<byte> encodedMessage = new ArraySegment<byte>(
                                                                        buf, 
                                                                        i_messageOffset, 
                                                                        soapOuterByteData.Length);
                soapOuterByteData = null;
                return encodedMessage;
            }
            catch
            {
                soapOuterByteData = null;
                throw;
            }
        }

        /// <summary>
        /// Change SOAP Header
        /// </summary>
        /// <param name="io_message">messages</param>
        private void ChangeSOAPHeader(Message io_message)
        {
            MessageHeaders before = null;
                
            try
            {
                // All headers are copied aside and cleared, then put back in their original order,
                // so only the Action and To headers change.
                before = new MessageHeaders(io_message.Version);
                before.CopyHeadersFrom(io_message.Headers);
                io_message.Headers.Clear();

                // SOAP Action とToのデータを更新する。
                foreach (MessageHeader header in before.OfType<MessageHeader>())
                {
                    MessageHeader replace = header;

                    // Headers are matched by local name only, not namespace; the replacement
                    // carries the message's Action or To value, keeps actor and relay, and is
                    // marked mustUnderstand false.
                    if (header.Name == m_SOAP_HEADER_ACTION)
                    {
                        replace = MessageHeader.CreateHeader(
                                    header.Name,
                                    header.Namespace,
                                    before.Action,
                                    false,
                                    header.Actor,
                                    header.Relay);
                    }
                    else if (header.Name == m_SOAP_HEADER_TO)
                    {
                        replace = MessageHeader.CreateHeader(
                                    header.Name,
                                    header.Namespace,
                                    before.To,
                                    false,
                                    header.Actor,
                                    header.Relay);
                    }
                    
                    // Headers with any other name are added back as the same header objects.
                    io_message.Headers.Add(replace);
                }

                before = null;
            }
            catch
            {
                before = null;
                throw;
            }
        }

        /// <summary>
        /// get content id data
        /// </summary>
        /// <param name="o_cid_key">content id key</param>
        /// <param name="o_cid_val_prefix">content id value prefix</param>
        private void GetContentIDData(ref string o_cid_key, ref string o_cid_val_prefix)
        {
            // Both values come from the current outgoing properties; a value that is not a string
            // counts as missing, because the as cast yields null.
            MessageProperties prop = OperationContext.Current.OutgoingMessageProperties;
            if (prop.ContainsKey(SwaEncoderConstants.ATTACHMENT_CONTENTID_KEY_NAME))
            {
                o_cid_key = prop[SwaEncoderConstants.ATTACHMENT_CONTENTID_KEY_NAME] as string;    
            }

            if (prop.ContainsKey(SwaEncoderConstants.ATTACHMENT_CONTENTID_VALUE_PREFIX))
            {
                o_cid_val_prefix = prop[SwaEncoderConstants.ATTACHMENT_CONTENTID_VALUE_PREFIX] as string;
            }

            // Either value missing or empty stops the write with an ArgumentException before any
            // MIME part is made.
            if (String.IsNullOrEmpty(o_cid_key) || String.IsNullOrEmpty(o_cid_val_prefix))
            {
                throw new ArgumentException(m_MSG_Invalid_MsgProp);
            }
        }

        /// <summary>
        /// make Soap Part
        /// </summary>
        /// <param name="i_mimeSerializer">mime serializer</param>
        /// <param name="i_message">message</param>
        /// <param name="o_encodeResultStream">encode result stream</param>
        private void MakeSOAPPart(
                        MimeSerializer i_mimeSerializer, 
                        Message i_message,
                        Stream o_encodeResultStream)
        {
            MimePart mimePart = null;

            try
            {
                // The envelope text comes from the message's ToString and is encoded as UTF-8, the
                // charset named in the part's content type.
                using (MemoryStream temp = new MemoryStream(Encoding.UTF8.GetBytes(i_message.ToString())))
                {
                    mimePart = new MimePart(temp);
                    // The root part takes the serializer's root Content-ID, the one the serializer
                    // was built with in WriteMessage.
                    mimePart.ContentId = i_mimeSerializer.RootContentId;
                    mimePart.ContentTransferEncoding = SwaEncoderConstants.BINARY_TAG;
                    mimePart.ContentType = SwaEncoderConstants.SOAP_CONTENT_TYPE;
                    i_mimeSerializer.AddPart(mimePart, false);
                    i_mimeSerializer.Serialize(o_encodeResultStream, false);
                }

                mimePart = null;
            }
            catch
            {
                mimePart = null;
                throw;
            }
        }

        /// <summary>
        /// make attachment part
        /// </summary>
        /// <param name="i_mimeSerializer">mime serializer</param>
        /// <param name="i_attachment">attachment</param>
        /// <param name="i_cid_key">cid key</param>
        /// <param name="i_cid_val_prefix">cid value prefix</param>
        /// <param name="o_encodeResultStream">encode result stream</param>
        private void MakeAttachmentPart(
                        MimeSerializer i_mimeSerializer, 
                        byte[] i_attachment,
                        string i_cid_key,
                        string i_cid_val_prefix,
                        Stream o_encodeResultStream)
        {
            MimePart mimePart = null;
            try
            {
                using (MemoryStream attachmentStream = new MemoryStream(i_attachment))
                {
                    mimePart = new MimePart(attachmentStream);
                    // The attachment's Content-ID is generated from the caller's key and prefix
                    // properties together with the local source address.
                    mimePart.ContentId = MimeSerializer.GenerateContentId(
                                                                i_cid_key,
                                                                i_cid_val_prefix,
                                                                SwaEncoderConstants.DEFAULT_SOURCE_IPADDRESS);
                    mimePart.ContentTransferEncoding = SwaEncoderConstants.BINARY_TAG;
                    mimePart.ContentType = SwaEncoderConstants.APPLICATION_OCTET_STREAM_TAG;
                    i_mimeSerializer.AddPart(mimePart, false);
                    i_mimeSerializer.Serialize(o_encodeResultStream, false);
                }

                mimePart = null;
            }
            catch
            {
                mimePart = null;
                throw;
            }
        }

        /// <summary>
        /// Verify Operation Context
        /// </summary>
        private void VerifyOperationContext()
        {
            // Every read and write needs an OperationContext, so clients must make calls inside an
            // operation context scope. A reply read on another thread goes by the request's context.
            OperationContext context = OperationContext.Current ?? this.m_requestContext;
            // The current context is preferred; the one recorded by the last write is used only
            // when none is current, and with neither an ApplicationException is thrown.
            if (context == null)
            {
                throw new ApplicationException(m_MSG_No_OperationContext);
            }

            // The attachment value must be null or a byte array; null means no attachment, and any
            // other type is rejected here so the casts in WriteMessage are safe.
            if (context.OutgoingMessageProperties.ContainsKey(SwaEncoderConstants.ATTACHMENT_PROPERTY))
            {
                if (context.OutgoingMessageProperties[SwaEncoderConstants.ATTACHMENT_PROPERTY] != null
                    && (!(context.OutgoingMessageProperties[SwaEncoderConstants.ATTACHMENT_PROPERTY] is byte[])))
                {
                    throw new ArgumentException(string.Format(m_MSG_Invalid_attachment, SwaEncoderConstants.ATTACHMENT_PROPERTY));
                }
            }
        }
    }
}
