namespace Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF
{
    using System.ServiceModel.Channels;

    /// <summary>
    /// Swa Encoder Factory class
    /// </summary>
    public class SwaEncoderFactory : MessageEncoderFactory
    {
        /// <summary>
        /// encoder
        /// </summary>
        private readonly SwaEncoder m_encoder;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_innerFactory">inner encoder factory</param>
        public SwaEncoderFactory(MessageEncoderFactory i_innerFactory)
        {
            this.m_encoder = new SwaEncoder(i_innerFactory.Encoder, this);
        }

        /// <summary>
        /// Encoder
        /// </summary>
        public override MessageEncoder Encoder
        {
            get
            {
                return this.m_encoder;
            }
        }

        /// <summary>
        /// Message Version
        /// </summary>
        public override MessageVersion MessageVersion
        {
            get
            {
                return SwaEncoderConstants.SoapMessageVersion;
            }
        }
    }
}
