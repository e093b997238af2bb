namespace Selnevel.BRIDEMEX.Protocol.Config.Sds.Proxy
{
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Inquiry client of the device's SDS directory (UDDI version 2 inquiry API).
    /// </summary>
    [GeneratedCode("wsdl", "4.6.1590.0")]
    [System.ComponentModel.DesignerCategory("code")]
    [WebServiceBinding(Name = "InquireSoap", Namespace = "urn:uddi-org:inquiry_v2")]
    public class InquireSoap : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("serviceList", Namespace = "urn:uddi-org:api_v2")]
        public serviceList find_service([XmlElement(Namespace = "urn:uddi-org:api_v2")] find_service find_service)
        {
            object[] results = this.Invoke("find_service", new object[] { find_service });
            return (serviceList)results[0];
        }

        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("serviceDetail", Namespace = "urn:uddi-org:api_v2")]
        public serviceDetail get_serviceDetail([XmlElement(Namespace = "urn:uddi-org:api_v2")] get_serviceDetail get_serviceDetail)
        {
            object[] results = this.Invoke("get_serviceDetail", new object[] { get_serviceDetail });
            return (serviceDetail)results[0];
        }
    }

    [XmlType(Namespace = "urn:uddi-org:api_v2")]
    public class name
    {
        [XmlText()]
        public string Value;
    }

    [XmlType(AnonymousType = true, Namespace = "urn:uddi-org:api_v2")]
    public class find_service
    {
        [XmlElement("name")]
        public name[] name;

        [XmlAttribute()]
        public string generic;

        [XmlAttribute()]
        public int maxRows;

        [XmlIgnore()]
        public bool maxRowsSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = "urn:uddi-org:api_v2")]
    public class serviceList
    {
        [XmlArrayItem("serviceInfo", IsNullable = false)]
        public serviceInfo[] serviceInfos;
    }

    [XmlType(Namespace = "urn:uddi-org:api_v2")]
    public class serviceInfo
    {
        [XmlElement("name")]
        public name[] name;

        [XmlAttribute()]
        public string serviceKey;
    }

    [XmlType(AnonymousType = true, Namespace = "urn:uddi-org:api_v2")]
    public class get_serviceDetail
    {
        [XmlElement("serviceKey")]
        public string[] serviceKey;

        [XmlAttribute()]
        public string generic;
    }

    [XmlType(AnonymousType = true, Namespace = "urn:uddi-org:api_v2")]
    public class serviceDetail
    {
        [XmlElement("businessService")]
        public businessService[] businessService;
    }

    [XmlType(Namespace = "urn:uddi-org:api_v2")]
    public class businessService
    {
        [XmlElement("name")]
        public name[] name;

        [XmlArrayItem("bindingTemplate", IsNullable = false)]
        public bindingTemplate[] bindingTemplates;
    }

    [XmlType(Namespace = "urn:uddi-org:api_v2")]
    public class bindingTemplate
    {
        /// <summary>
        /// The access point of the binding (the schema's other choice, hostingRedirector, is not read).
        /// </summary>
        [XmlElement("accessPoint", typeof(accessPoint))]
        public object Item;
    }

    [XmlType(Namespace = "urn:uddi-org:api_v2")]
    public class accessPoint
    {
        [XmlText()]
        public string Value;
    }
}
