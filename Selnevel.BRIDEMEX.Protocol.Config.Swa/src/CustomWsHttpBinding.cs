namespace Selnevel.BRIDEMEX.Protocol.Config.Swa
{
    using System;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Custom wshttp binding class
    /// </summary>
    public class CustomWsHttpBinding : WSHttpBinding
    {
        /// <summary>
        /// Gets scheme string
        /// </summary>
        public override string Scheme
        {
            // The scheme follows IsSsl so that it matches the transport element
            // CreateBindingElements picks, which is HTTPS when IsSsl is set and HTTP otherwise.
            get
            {
                if (this.IsSsl == false)
                {
                    return Uri.UriSchemeHttp;
                }
                else
                {
                    return Uri.UriSchemeHttps;
                }
            }
        }

        /// <summary>
        /// Gets or sets is proxy
        /// </summary>
        private bool IsProxy { get; set; }

        /// <summary>
        /// Gets or sets custom binding element
        /// </summary>
        private MessageEncodingBindingElement CustomBindingElement { get; set; }

        /// <summary>
        /// Gets or sets is ssl
        /// </summary>
        private bool IsSsl { get; set; }

        /// <summary>
        /// Gets or sets is keep alive
        /// </summary>
        private bool IsKeepAlive { get; set; }

        /// <summary>
        /// Gets or sets authentication
        /// </summary>
        private AuthenticationSchemes Authentication { get; set; }
        
        /// <summary>
        /// default constructor
        /// </summary>
        protected CustomWsHttpBinding()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_timeout">timeout</param>
        /// <param name="i_isProxy">proxy flg</param>
        /// <param name="i_customBindingElement">custom binding element</param>
        /// <param name="i_isSsl">ssl flg</param>
        /// <param name="i_isKeepAlive">keep alive flg</param>
        /// <param name="i_authentication">authentication</param>
        public CustomWsHttpBinding(
            int i_timeout, 
            bool i_isProxy, 
            MessageEncodingBindingElement i_customBindingElement, 
            bool i_isSsl, 
            bool i_isKeepAlive, 
            AuthenticationSchemes i_authentication = AuthenticationSchemes.Anonymous)
            : base(SecurityMode.Message)
        {
            // i_timeout is in milliseconds. For example, 30000 gives a 30 second send timeout.
            this.SendTimeout = TimeSpan.FromMilliseconds(i_timeout);
            this.IsProxy = i_isProxy;
            // The encoder is required because CreateBindingElements always puts it first in the
            // stack.
            this.CustomBindingElement = i_customBindingElement 
                                        ?? throw new ArgumentNullException(nameof(i_customBindingElement));
            this.IsSsl = i_isSsl;
            this.IsKeepAlive = i_isKeepAlive;
            this.Authentication = i_authentication;
        }

        /// <summary>
        ///  Create custom binding element
        /// </summary>
        /// <returns>binding element collection</returns>
        public override BindingElementCollection CreateBindingElements()
        {
            // This override replaces the base stack. The collection holds only the encoder and the
            // HTTP(S) transport, and no security element is added here.
            var httpTransport = !this.IsSsl
                                    ? (HttpTransportBindingElement)new HttpTransportBindingElement
                                    {
                                        AuthenticationScheme = this.Authentication
                                    }
                                    : new HttpsTransportBindingElement
                                    {
                                            AuthenticationScheme = this.Authentication
                                    };

            httpTransport.KeepAliveEnabled = this.IsKeepAlive;
            // When true, the transport uses the system default proxy settings.
            httpTransport.UseDefaultWebProxy = this.IsProxy;

            // MaxBuffer Size setting
            // with attachment (over 2,000byte), the connection error occurs in WCF of machine site and it become an error
            httpTransport.MaxBufferSize = Int32.MaxValue;
            // WCF requires MaxBufferSize to equal MaxReceivedMessageSize in buffered transfer
            // mode, so both are set to the same value.
            httpTransport.MaxReceivedMessageSize = Int32.MaxValue;

            // The order matters: WCF expects the encoder before the transport, and the transport
            // last.
            return new BindingElementCollection
                       {
                           this.CustomBindingElement,
                           httpTransport
                       };
        }
    }
}
