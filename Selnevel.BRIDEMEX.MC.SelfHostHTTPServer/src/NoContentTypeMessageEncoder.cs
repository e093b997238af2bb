using System;
using System.IO;
using System.Reflection;
using System.ServiceModel.Channels;
using System.Web.Http.SelfHost;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    /// <summary>
    /// The self-host's message encoder, taking a request without Content-Type (a POST with no body) as
    /// it takes an empty JSON body. Mono's HTTP reply channel asks the encoder whether a POST's
    /// Content-Type is supported, and the self-host's encoder throws on none: the request was never
    /// answered and its receive loop, one of MaxConcurrentRequests, ended.
    /// </summary>
    internal sealed class NoContentTypeMessageEncoder : MessageEncoder
    {
        private readonly MessageEncoder m_inner;

        private NoContentTypeMessageEncoder(MessageEncoder i_inner)
        {
            m_inner = i_inner;
        }

        /// <summary>
        /// Puts this encoder before the one of the opened server's HTTP channel listener.
        /// </summary>
        public static void Install(HttpSelfHostServer i_server)
        {
            const BindingFlags Fields = BindingFlags.NonPublic | BindingFlags.Instance;
            var listener = typeof(HttpSelfHostServer).GetField("_listener", Fields).GetValue(i_server);
            listener = listener.GetType().GetField("_innerChannelListener", Fields).GetValue(listener);
            var encoder = listener.GetType().GetProperty("MessageEncoder");
            encoder.SetValue(listener, new NoContentTypeMessageEncoder((MessageEncoder)encoder.GetValue(listener)));
        }

        public override string ContentType => m_inner.ContentType;

        public override string MediaType => m_inner.MediaType;

        public override MessageVersion MessageVersion => m_inner.MessageVersion;

        public override bool IsContentTypeSupported(string contentType) => contentType == null || m_inner.IsContentTypeSupported(contentType);

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType) => m_inner.ReadMessage(buffer, bufferManager, contentType);

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType) => m_inner.ReadMessage(stream, maxSizeOfHeaders, contentType);

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset) => m_inner.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);

        public override void WriteMessage(Message message, Stream stream) => m_inner.WriteMessage(message, stream);
    }
}
