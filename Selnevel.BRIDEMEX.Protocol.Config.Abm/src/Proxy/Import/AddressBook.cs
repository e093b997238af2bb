namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;
    

    /// <summary>
    /// <para>To interpret AddressBook XSD</para>
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThrough()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/ImportAddressBook")]
    public class AddressBook {
        
        private string hrefField;
        
        private byte checkSumField;
        
        private WinCodePage wCPField;
        
        private bool wCPFieldSpecified;

        /// <remarks/>
        [XmlAttributeAttribute(DataType="anyURI")]
        public string href {
            get {
                return this.hrefField;
            }
            set {
                this.hrefField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute()]
        public byte checkSum {
            get {
                return this.checkSumField;
            }
            set {
                this.checkSumField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute()]
        public WinCodePage WCP {
            get {
                return this.wCPField;
            }
            set {
                this.wCPField = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool WCPSpecified {
            get {
                return this.wCPFieldSpecified;
            }
            set {
                this.wCPFieldSpecified = value;
            }
        }
    }
}
