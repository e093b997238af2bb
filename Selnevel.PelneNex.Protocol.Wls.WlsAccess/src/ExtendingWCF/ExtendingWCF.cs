/*
 * Provides WCF client extensions that add a WS-Security header to outgoing SOAP messages.
 * ClientSamlHttpBinding chooses the message encoding and either an HTTP or an HTTPS transport.
 * STSClientBehavior, attached to an endpoint, installs an STSClientInspector that copies the
 * behavior's security flag and AssertionID, and it adds logging inspectors to each operation. When
 * the flag is set, the client inspector adds a new SAMLToken header to every request; that header
 * writes a Timestamp valid for five minutes followed by a SAML 1.1 assertion. The remaining
 * inspectors only write SOAP actions or operation names to the console.
 */
using System;
using System.Xml;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.ExtendingWCF
{
    /// <summary>
    /// SOAPヘッダの保護強化処理（初期化、セレクト等）。
    /// </summary>
    public class SAMLToken : System.ServiceModel.Channels.MessageHeader
    {
        /// <summary>
        /// This value is written as is into the assertion's AssertionID attribute, and it stays an
        /// empty string unless a caller sets it.
        /// </summary>
        private string assertionID = String.Empty;

        public SAMLToken() {}

        public string AssertionID
        {
            get{
                return assertionID;
            }
            set{
                assertionID = value;
            }
        }

        /// <summary>
        /// The element is written as o:Security (OnWriteStartHeader); Namespace stays empty.
        /// </summary>
        public override string Name{
            get { return "o:Security"; }
        }

        public override bool MustUnderstand{
            get { return false; }
        }

        public override string Namespace{
            get { return ""; }
        }

        // Prefixes are given apart from the local names: a checking XML writer (Mono's) refuses a ':' in a name.
        protected override void OnWriteStartHeader(XmlDictionaryWriter writer, MessageVersion messageVersion){
            // The start tag is written here with prefix o bound to the WS-Security secext
            // namespace, so the element is named and qualified by this call rather than by the
            // Name and Namespace properties.
            writer.WriteStartElement("o", "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion){
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }


            // A single clock reading feeds every time value in the header. As a result Created,
            // IssueInstant and AuthenticationInstant agree, and Expires is exactly five minutes
            // after Created.
            DateTime curDateTime = DateTime.Now;
            DateTime expireDateTime = curDateTime.AddMinutes(5);
            Guid TimestampId = Guid.NewGuid();

            writer.WriteStartElement("u", "Timestamp", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            // The timestamp Id is the fixed value "_0", so every header built by this class
            // carries the same Id.
            writer.WriteAttributeString("u", "Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "_0");
            writer.WriteXmlnsAttribute("u", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");

            // Created
            writer.WriteStartElement("u", "Created", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            // The local time is converted to UTC and written with milliseconds. For example, a UTC
            // time of 10:00:00.123 gives a Created value ending in "T10:00:00.123Z" and an Expires
            // value ending in "T10:05:00.123Z".
            writer.WriteValue(curDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            writer.WriteEndElement();

            // Expires
            writer.WriteStartElement("u", "Expires", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            writer.WriteValue(expireDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            writer.WriteEndElement();

            // Timestamp
            writer.WriteEndElement();

            // Assertion
            writer.WriteStartElement("samlv11", "Assertion", "urn:oasis:names:tc:SAML:1.0:assertion");
            // These attributes are written without a prefix, so they belong to no namespace.
            writer.WriteAttributeString("AssertionID", assertionID);
            writer.WriteAttributeString("MajorVersion", "1");
            writer.WriteAttributeString("MinorVersion", "1");
            // IssueInstant is written to whole seconds with no milliseconds, unlike the Timestamp
            // values above, although it is taken from the same clock reading.
            writer.WriteAttributeString("IssueInstant", curDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
            // Issuer is always written as an empty attribute.
            writer.WriteAttributeString("Issuer", "");
            // The samlv11 prefix is declared on the Assertion element.
            writer.WriteXmlnsAttribute("samlv11", "urn:oasis:names:tc:SAML:1.0:assertion");

            // AuthenticationStatement
            writer.WriteStartElement("samlv11", "AuthenticationStatement", "urn:oasis:names:tc:SAML:1.0:assertion");
                    // The statement always declares password authentication and uses the same
                    // instant as IssueInstant.
                    writer.WriteAttributeString("AuthenticationMethod", "urn:oasis:names:tc:SAML:1.0:am:password");
                    writer.WriteAttributeString("AuthenticationInstant", curDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));

                // Subject
                writer.WriteStartElement("samlv11", "Subject", "urn:oasis:names:tc:SAML:1.0:assertion");
                    // NameIdentifier
                    writer.WriteStartElement("samlv11", "NameIdentifier", "urn:oasis:names:tc:SAML:1.0:assertion");
                    writer.WriteAttributeString("Format", "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified");
                    // The subject name is the fixed text "GSS CLIENT", whatever credentials the
                    // call uses.
                    writer.WriteValue("GSS CLIENT");
                    writer.WriteEndElement();
                // Subject
                writer.WriteEndElement();

            // AuthenticationStatement
            writer.WriteEndElement();

            // Assertion
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// SOAPヘッダの保護強化処理（一人称、実際の通信等）。
    /// </summary>
    public class STSClientInspector : IClientMessageInspector
    {
        /// <summary>
        /// Decides whether BeforeSendRequest adds a SAMLToken header. It is set by
        /// STSClientBehavior when the behavior is applied.
        /// </summary>
        private bool m_securityHeader;

        //EPIJade.SAMLToken using one-time work by ClientSamlHttpBinding
        private string assertionID;

        public STSClientInspector()
        {
        }

        public bool SecurityHeader
        {
            get
            {
                return m_securityHeader;
            }

            set
            {
                m_securityHeader = value;
            }
         }

        //EPIJade.SAMLToken using one-time work by ClientSamlHttpBinding
        public string AssertionID
        {
            get
            {
                return assertionID;
            }

            set
            {
                assertionID = value;
            }
         }

        /// <summary>
        /// WCF calls this for every outgoing message. It returns null because AfterReceiveReply
        /// does not use a correlation state.
        /// </summary>
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            //EPIJade.SAMLToken using one-time work by ClientSamlHttpBinding
            if (SecurityHeader)
            {
              // A new token is built for each request, so each message gets its own Created and
              // Expires pair rather than a reused one.
              SAMLToken st = new SAMLToken();
              st.AssertionID = assertionID;
              request.Headers.Add(st);
            }

            Console.WriteLine("++++++++++ STSClientInspector.BeforeSendRequest ++++++++++");
            Console.WriteLine("{0}", request.Headers.Action);
            Console.WriteLine("---------- STSClientInspector.BeforeSendRequest ----------");
            return null;
        }

        /// <summary>
        /// Only writes the reply's action to the console; the reply message itself is not changed.
        /// </summary>
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            if (reply == null)
            {
                throw new ArgumentNullException("reply");
            }

            Console.WriteLine("++++++++++ STSClientInspector.AfterReceiveReply ++++++++++");
            Console.WriteLine("{0}", reply.Headers.Action);
            Console.WriteLine("---------- STSClientInspector.AfterReceiveReply ----------");
        }
    }

    /// <summary>
    /// ParameterInspectorの定義処理。
    /// </summary>
    public class tempInspector : IParameterInspector
    {
        /// <summary>
        /// Logs the operation name, and the return value when there is one. The early return keeps
        /// ToString from being called on a null return value.
        /// </summary>
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            if (returnValue == null)
            {
                System.Console.WriteLine("IParameterInspector.AfterCall called for {0} with no return value.", operationName);
                return;
            }

            System.Console.WriteLine("IParameterInspector.AfterCall called for {0} with return value {1}.",
                operationName, returnValue.ToString());
        }

        /// <summary>
        /// Returns null because AfterCall ignores the correlation state.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            System.Console.WriteLine("IParameterInspector.BeforeCall called for {0}.", operationName);
            return null;
        }
    }

    /// <summary>
    /// IDispatchMessageInspectorインターフェイスの実装処理。
    /// </summary>
    public class STSDispatchInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// This inspector is added only by ApplyDispatchBehavior, so it runs only when the behavior
        /// is used on a service endpoint, and it only writes the action to the console.
        /// </summary>
        public object AfterReceiveRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            Console.WriteLine("++++++++++ STSDispatchInspector.AfterReceiveRequest ++++++++++");
            Console.WriteLine("{0}", request.Headers.Action);
            Console.WriteLine("---------- STSDispatchInspector.AfterReceiveRequest ----------");
            return null;
        }

        public void BeforeSendReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            if (reply == null)
            {
                throw new ArgumentNullException("reply");
            }

            Console.WriteLine("++++++++++ STSDispatchInspector.BeforeSendReply ++++++++++");
            Console.WriteLine("{0}", reply.Headers.Action);
            Console.WriteLine("---------- STSDispatchInspector.BeforeSendReply ----------");
        }
    }
    
    /// <summary>
    /// IEndpointBehaviorインターフェイスの実装処理。
    /// </summary>
    public class STSClientBehavior : IEndpointBehavior
    {
        private bool m_securityHeader;

        //EPIJade.SAMLToken using one-time work by ClientSamlHttpBinding
        private string assertionID;

        /// <summary>
        /// Being protected, this constructor makes outside callers use the constructor that takes
        /// the security-header flag.
        /// </summary>
        protected STSClientBehavior() { }

        public STSClientBehavior(bool i_securityHeader)
        {
            m_securityHeader = i_securityHeader;
        }

        //EPIJade.SAMLToken using one-time work by ClientSamlHttpBinding
        public string AssertionID
        {
            get
            {
                return assertionID;
            }

            set
            {
                assertionID = value;
            }
         }

        /// <summary>
        /// No binding parameters are added; this method only logs the endpoint.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            Console.WriteLine("++++++++++ STSClientBehavior.AddBindingParameters ++++++++++");
            Console.WriteLine("{0}", endpoint);
            Console.WriteLine("---------- STSClientBehavior.AddBindingParameters ----------");
        }

        /// <summary>
        /// WCF calls this when it applies the behavior to a client. The AssertionID and flag are
        /// copied into a new inspector at this point, so AssertionID must be set before then; later
        /// changes to the behavior do not reach the inspector.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            if (clientRuntime == null)
            {
                throw new ArgumentNullException("clientRuntime");
            }

            STSClientInspector inspector = new STSClientInspector();
            //EPIJade.SAMLToken using one-time work by ClientSamlHttpBinding
            inspector.AssertionID = assertionID;
            inspector.SecurityHeader = m_securityHeader;
            clientRuntime.MessageInspectors.Add(inspector);

            // Each client operation gets its own tempInspector, and null entries are skipped.
            foreach (ClientOperation operation in clientRuntime.Operations)
            {
                if (operation != null)
                {
                    operation.ParameterInspectors.Add(new tempInspector());
                }
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            if (endpointDispatcher == null)
            {
                throw new ArgumentNullException("endpointDispatcher");
            }

            // The service-side counterpart: it adds the logging dispatch inspector and a parameter
            // inspector to each operation.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new STSDispatchInspector());

            foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
            {
                if (operation != null)
                {
                    operation.ParameterInspectors.Add(new tempInspector());
                }
            }
        }

        /// <summary>
        /// Performs no checks; it only logs the endpoint.
        /// </summary>
        public void Validate(ServiceEndpoint endpoint)
        {
            Console.WriteLine("++++++++++ STSClientBehavior.Validate ++++++++++");
            Console.WriteLine("{0}", endpoint);
            Console.WriteLine("---------- STSClientBehavior.Validate ----------");
        }
    }

    /// <summary>
    /// カスタムバインディングの定義処理。
    /// </summary>
    public class ClientSamlHttpBinding : WSHttpBinding
    {
        private bool m_proxy;

        private bool m_mtom;

        private bool m_ssl;

        private bool m_keepalive;

        /// <summary>
        /// When set, this caller-supplied encoding element replaces the text or MTOM choice in
        /// CreateBindingElements.
        /// </summary>
        private MessageEncodingBindingElement m_customBindingElement;

        protected ClientSamlHttpBinding() { }

        /// <summary>
        /// The base class is built with message security, but the CreateBindingElements override
        /// below returns its own list of only an encoding element and a transport. The timeout is
        /// in milliseconds; for example, 30000 gives a 30-second send timeout.
        /// </summary>
        public ClientSamlHttpBinding(int i_timeout, bool i_proxy, bool i_mtom, bool i_ssl, bool i_keepalive)
            : base(SecurityMode.Message) 
        {
            this.SendTimeout = System.TimeSpan.FromMilliseconds(i_timeout);
            m_proxy = i_proxy;
            m_mtom = i_mtom;
            m_ssl = i_ssl;
            m_keepalive = i_keepalive;
        }

        /// <summary>
        /// With a custom encoding element, m_mtom keeps its default of false and is not consulted,
        /// because the custom element takes precedence.
        /// </summary>
        public ClientSamlHttpBinding(int i_timeout, bool i_proxy, MessageEncodingBindingElement i_customBindingElement, bool i_ssl, bool i_keepalive)
            : base(SecurityMode.Message)
        {
            this.SendTimeout = System.TimeSpan.FromMilliseconds(i_timeout);
            m_proxy = i_proxy;
            m_ssl = i_ssl;
            m_keepalive = i_keepalive;
            m_customBindingElement = i_customBindingElement;
        }

        /// <summary>
        /// The scheme follows m_ssl, so it always matches the transport element that
        /// CreateBindingElements creates.
        /// </summary>
        public override string Scheme
        {
            get
            {
                string scheme = "http";
                if (m_ssl)
                {
                    scheme = "https";
                }
                return scheme;
            }
        }

        /// <summary>
        /// Builds a two-element stack from this binding's fields on every call: first the encoding,
        /// then the HTTP or HTTPS transport.
        /// </summary>
        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection bindingElements = new BindingElementCollection();

            System.ServiceModel.Channels.HttpTransportBindingElement transport = null;
            if (!m_ssl)
            {
                transport = new System.ServiceModel.Channels.HttpTransportBindingElement();
            }
            else
            {
                // HttpsTransportBindingElement derives from HttpTransportBindingElement, so the
                // settings below apply to either transport.
                transport = new System.ServiceModel.Channels.HttpsTransportBindingElement();
            }
            transport.KeepAliveEnabled = m_keepalive;
            transport.UseDefaultWebProxy = m_proxy;
            // Both size limits are Int32.MaxValue (2147483647), so replies are not rejected for
            // size.
            transport.MaxBufferSize = Int32.MaxValue;
            transport.MaxReceivedMessageSize = 2147483647;

            System.ServiceModel.Channels.BindingElement binding = null;
            // The encoding is chosen in this order: the custom element if one was given, otherwise
            // text when MTOM is off, otherwise MTOM.
            if (m_customBindingElement != null)
            {
                binding = m_customBindingElement;
            }
            else if (!m_mtom)
            {
                System.ServiceModel.Channels.TextMessageEncodingBindingElement enc =
                    new System.ServiceModel.Channels.TextMessageEncodingBindingElement();

                // Text encoding uses SOAP 1.2 with WS-Addressing August 2004 and writes UTF-8.
                enc.MessageVersion = System.ServiceModel.Channels.MessageVersion.Soap12WSAddressingAugust2004;
                enc.WriteEncoding = System.Text.Encoding.UTF8;
                binding = enc;
            }
            else
            {
                System.ServiceModel.Channels.MtomMessageEncodingBindingElement enc =
                    new System.ServiceModel.Channels.MtomMessageEncodingBindingElement();

                enc.MessageVersion = MessageVersion.Soap12WSAddressingAugust2004;
                enc.WriteEncoding = System.Text.Encoding.UTF8;
                // The MTOM buffer is limited to 640 * 1024 = 655360 bytes.
                enc.MaxBufferSize = 640 * 1024;

                binding = enc;
            }

            // WCF expects the transport to be the last element of the stack, so the encoding is
            // added first.
            bindingElements.Add(binding);
            bindingElements.Add(transport);
            
            return bindingElements;
        }
    }
}
