namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import
{
    using System.Diagnostics;
    using System.Xml.Serialization;

    /// <summary>
    /// <para>To interpret AddressBook XSD</para>
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/ImportAddressBook")]
    public class ImportAddressBook
    {
        private long serviceVersionField;

        private AddressBook addressBookField;

        private Filter filterField;

        private SendRegular sendRegularField;

        /// <remarks/>
        [XmlElementAttribute(Order=0)]
        public long ServiceVersion
        {
            get
            {
                return this.serviceVersionField;
            }
            set
            {
                this.serviceVersionField = value;
            }
        }

        [XmlElementAttribute(Order = 1)]
        public AddressBook AddressBook
        {
            get
            {
                return this.addressBookField;
            }
            set
            {
                this.addressBookField = value;
            }
        }

        [XmlElementAttribute(Order = 2)]
        public Filter Filter
        {
            get
            {
                return this.filterField;
            }
            set
            {
                this.filterField = value;
            }
        }

        [XmlElementAttribute(Order = 3)]
        public SendRegular SendRegular
        {
            get
            {
                return this.sendRegularField;
            }
            set
            {
                this.sendRegularField = value;
            }
        }
    }
}
