using System.ServiceModel.Channels;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.CdsService.ServiceModel
{
    /// <summary>
    /// カスタムテキストメッセージのバインディング要素 (CustomTextMessageEncoderFactory を作る)
    /// </summary>
    public class CustomTextMessageBindingElement : MessageEncodingBindingElement
    {
        private MessageVersion m_messageVersion;
        private readonly string m_mediaType;
        private readonly string m_encoding;
        private readonly XmlDictionaryReaderQuotas m_readerQuotas = new XmlDictionaryReaderQuotas();

        /// <summary>
        /// SOAP 1.2 without WS-Addressing, as the CdsServiceSoap12 endpoint's name says.
        /// </summary>
        public CustomTextMessageBindingElement()
            : this("utf-8", "application/soap+xml", MessageVersion.Soap12)
        {
        }

        public CustomTextMessageBindingElement(string i_encoding, string i_mediaType, MessageVersion i_messageVersion)
        {
            m_encoding = i_encoding;
            m_mediaType = i_mediaType;
            m_messageVersion = i_messageVersion;
        }

        public override MessageVersion MessageVersion
        {
            get { return m_messageVersion; }
            set { m_messageVersion = value; }
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new CustomTextMessageEncoderFactory(m_mediaType, m_encoding, m_messageVersion);
        }

        public override BindingElement Clone()
        {
            return new CustomTextMessageBindingElement(m_encoding, m_mediaType, m_messageVersion);
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelFactory<TChannel>();
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return context.CanBuildInnerChannelFactory<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        public override T GetProperty<T>(BindingContext context)
        {
            if (typeof(T) == typeof(XmlDictionaryReaderQuotas))
            {
                return (T)(object)m_readerQuotas;
            }
            return base.GetProperty<T>(context);
        }
    }
}
