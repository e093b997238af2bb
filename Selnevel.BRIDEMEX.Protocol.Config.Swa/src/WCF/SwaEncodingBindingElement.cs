namespace Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF
{
    using System.ServiceModel.Channels;
    using System.Text;

    /// <summary>
    /// Swa Encoding Binding Element class
    /// (text/xml encoder wrapped by the SwA encoder)
    /// </summary>
    public class SwaEncodingBindingElement : MessageEncodingBindingElement
    {
        /// <summary>
        /// inner binding element
        /// </summary>
        private readonly TextMessageEncodingBindingElement m_innerBindingElement;

        /// <summary>
        /// constructor
        /// </summary>
        public SwaEncodingBindingElement()
        {
            this.m_innerBindingElement = new TextMessageEncodingBindingElement(SwaEncoderConstants.SoapMessageVersion, Encoding.UTF8);
        }

        /// <summary>
        /// Message Version
        /// </summary>
        public override MessageVersion MessageVersion
        {
            get
            {
                return this.m_innerBindingElement.MessageVersion;
            }
            set
            {
                this.m_innerBindingElement.MessageVersion = value;
            }
        }

        /// <summary>
        /// create message encoder factory
        /// </summary>
        /// <returns>factory</returns>
        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new SwaEncoderFactory(this.m_innerBindingElement.CreateMessageEncoderFactory());
        }

        /// <summary>
        /// clone
        /// </summary>
        /// <returns>binding element</returns>
        public override BindingElement Clone()
        {
            return new SwaEncodingBindingElement { MessageVersion = this.MessageVersion };
        }

        /// <summary>
        /// build channel factory
        /// </summary>
        /// <typeparam name="TChannel">channel type</typeparam>
        /// <param name="i_context">binding context</param>
        /// <returns>channel factory</returns>
        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext i_context)
        {
            i_context.BindingParameters.Add(this);
            return i_context.BuildInnerChannelFactory<TChannel>();
        }
    }
}
