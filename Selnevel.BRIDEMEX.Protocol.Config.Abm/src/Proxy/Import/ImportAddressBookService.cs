namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import
{
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Serialization;
    using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;

    /// <summary>
    /// ImportAddressBook service of the device. The address-only operations hand back the raw
    /// reply, which ImportAddressBookPortClient checks for a fault and reads itself.
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", ConfigurationName = "Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import.ImportAddressBookPort")]
    public interface ImportAddressBookPort
    {
        [OperationContract(Action = "ImportAddressBook", ReplyAction = "*")]
        [XmlSerializerFormat()]
        ImportAddressBookResponse ImportAddressBook(ImportAddressBookRequest request);

        [OperationContract(Action = "overwriteAddressOnly", ReplyAction = "*")]
        [XmlSerializerFormat()]
        Message overwriteAddressOnly(overwriteAddressOnlyRequest request);

        [OperationContract(Action = "appendAddressOnly", ReplyAction = "*")]
        [XmlSerializerFormat()]
        Message appendAddressOnly(appendAddressOnlyRequest request);

        [OperationContract(Action = "getState", ReplyAction = "*")]
        [XmlSerializerFormat()]
        Message getState(getStateRequest getStateRequest);

        [OperationContract(Action = "getServiceVersion", ReplyAction = "*")]
        [XmlSerializerFormat()]
        Message getServiceVersion(getServiceVersionRequest getServiceVersionRequest);
    }

    [MessageContract(WrapperName = "ImportAddressBookResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/ImportAddressBook", IsWrapped = true)]
    public class ImportAddressBookResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", Order = 0)]
        public ushort Result;
    }

    [MessageContract(IsWrapped = false)]
    public class overwriteAddressOnlyRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", Order = 0)]
        [XmlElement(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
        public overwriteAddressOnly overwriteAddressOnly;
    }

    [MessageContract(IsWrapped = false)]
    public class appendAddressOnlyRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", Order = 0)]
        [XmlElement(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
        public appendAddressOnly appendAddressOnly;
    }

    [MessageContract(WrapperName = "getState", WrapperNamespace = "http://www.selnevel.com/ns/active/ImportAddressBook", IsWrapped = true)]
    public class getStateRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", Order = 0)]
        public ushort jobNumber;
    }

    [MessageContract(WrapperName = "getServiceVersion", WrapperNamespace = "http://www.selnevel.com/ns/active/ImportAddressBook", IsWrapped = true)]
    public class getServiceVersionRequest
    {
    }

    /// <summary>
    /// Reference to the address book file: href names the SwA attachment part (cid:...).
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
    public class addressBookFile
    {
        [XmlAttribute(DataType = "anyURI")]
        public string href;

        [XmlAttribute()]
        public TargetDatabaseType targetDatabase;

        [XmlIgnore()]
        public bool targetDatabaseSpecified;

        [XmlAttribute()]
        public WinCodePage WCP;

        [XmlIgnore()]
        public bool WCPSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
    public class overwriteAddressOnly
    {
        public addressBookFile addressBookFile;

        /// <summary>
        /// The file itself (base64); the same file also travels as the SwA attachment.
        /// </summary>
        public byte[] addressBookFileData;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
    public class appendAddressOnly
    {
        public addressBookFile addressBookFile;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
    [XmlRoot(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", IsNullable = false)]
    public class overwriteAddressOnlyResponse
    {
        public ushort jobNumber;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
    [XmlRoot(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", IsNullable = false)]
    public class appendAddressOnlyResponse
    {
        public ushort jobNumber;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
    [XmlRoot(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", IsNullable = false)]
    public class getStateResponse
    {
        public StateType state;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook")]
    [XmlRoot(Namespace = "http://www.selnevel.com/ns/active/ImportAddressBook", IsNullable = false)]
    public class getServiceVersionResponse
    {
        public long serviceVersion;
    }
}
