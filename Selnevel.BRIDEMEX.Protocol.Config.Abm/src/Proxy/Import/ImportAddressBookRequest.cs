namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;

    /// <summary>
    /// Message Contract.
    /// </summary>
    [DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped = false)]
    public class ImportAddressBookRequest
    {
        /// <remarks/>
        [MessageBodyMemberAttribute(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", Order = 0)]
        public Proxy.Import.ImportAddressBook ImportAddressBook;

        /// <remarks/>
        public ImportAddressBookRequest()
        {

        }


        /// <remarks/>
        public ImportAddressBookRequest(Proxy.Import.ImportAddressBook ImportAddressBook) {
            this.ImportAddressBook = ImportAddressBook;
        }
    }
}
