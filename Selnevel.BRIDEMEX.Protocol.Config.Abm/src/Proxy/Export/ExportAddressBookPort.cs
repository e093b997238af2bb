namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export
{
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Serialization;
    using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;

    /// <summary>
    /// ExportAddressBook service of the device. The reply is handed back raw; the client reads the
    /// body and takes the file from the SwA attachment.
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.selnevel.com/ns/active/ExportAddressBook", ConfigurationName = "Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export.ExportAddressBookPort")]
    public interface ExportAddressBookPort
    {
        [OperationContract(Action = "exportAddressOnly", ReplyAction = "*")]
        [XmlSerializerFormat()]
        Message exportAddressOnly(exportAddressOnlyRequest request);
    }

    [MessageContract(WrapperName = "exportAddressOnly", WrapperNamespace = "http://www.selnevel.com/ns/active/ExportAddressBook", IsWrapped = true)]
    public class exportAddressOnlyRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/ExportAddressBook", Order = 0)]
        public TargetDatabaseType targetDatabase;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ExportAddressBook")]
    [XmlRoot(Namespace = "http://www.selnevel.com/ns/active/ExportAddressBook", IsNullable = false)]
    public class exportAddressOnlyResponse
    {
        /// <summary>
        /// Same attributes (href, targetDatabase, WCP) as the import's file reference.
        /// </summary>
        public Import.addressBookFile addressBookFile;

        /// <summary>
        /// The exported file, taken from the SwA attachment after the body is read.
        /// </summary>
        [XmlIgnore()]
        public byte[] addressBookFileData;
    }
}
