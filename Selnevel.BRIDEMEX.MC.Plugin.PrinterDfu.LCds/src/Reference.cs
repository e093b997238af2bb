namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class responseType {
        
        private string statusField;
        
        private string errorCodeField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class communicationResponseType {
        
        private string statusField;
        
        private string errorCodeField;
        
        private string dateTimeField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        public string dateTime {
            get {
                return this.dateTimeField;
            }
            set {
                this.dateTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class versionInfoRequestType {
        
        private string firmVersionField;
        
        private string partsIdField;
        
        private string partsModelField;
        
        private string firmVersionBelongToField;
        
        public string firmVersion {
            get {
                return this.firmVersionField;
            }
            set {
                this.firmVersionField = value;
            }
        }
        
        public string partsId {
            get {
                return this.partsIdField;
            }
            set {
                this.partsIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string partsModel {
            get {
                return this.partsModelField;
            }
            set {
                this.partsModelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string firmVersionBelongTo {
            get {
                return this.firmVersionBelongToField;
            }
            set {
                this.firmVersionBelongToField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class deliveryInfoResponseType {
        
        private string statusField;
        
        private string errorCodeField;
        
        private long deliveryIdField;
        
        private long slotIdField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        public long deliveryId {
            get {
                return this.deliveryIdField;
            }
            set {
                this.deliveryIdField = value;
            }
        }
        
        public long slotId {
            get {
                return this.slotIdField;
            }
            set {
                this.slotIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class reservationResponseType {
        
        private string statusField;
        
        private string errorCodeField;
        
        private string serialNumberField;
        
        private long deliveryIdField;
        
        private string firmIdField;
        
        private string reservationTermField;
        
        private string reservationTimeField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        public string serialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
            }
        }
        
        public long deliveryId {
            get {
                return this.deliveryIdField;
            }
            set {
                this.deliveryIdField = value;
            }
        }
        
        public string firmId {
            get {
                return this.firmIdField;
            }
            set {
                this.firmIdField = value;
            }
        }
        
        public string reservationTerm {
            get {
                return this.reservationTermField;
            }
            set {
                this.reservationTermField = value;
            }
        }
        
        public string reservationTime {
            get {
                return this.reservationTimeField;
            }
            set {
                this.reservationTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class firmDownloadInfoRequestType {
        
        private string manageNoField;
        
        public string manageNo {
            get {
                return this.manageNoField;
            }
            set {
                this.manageNoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class firmDownloadInfoResponseType {
        
        private string statusField;
        
        private string errorCodeField;
        
        private long deliveryIdField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        public long deliveryId {
            get {
                return this.deliveryIdField;
            }
            set {
                this.deliveryIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class downloadEndRequestType {
        
        private string manageNoField;
        
        private long deliveryIdField;
        
        public string manageNo {
            get {
                return this.manageNoField;
            }
            set {
                this.manageNoField = value;
            }
        }
        
        public long deliveryId {
            get {
                return this.deliveryIdField;
            }
            set {
                this.deliveryIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class updateEndRequestType {
        
        private string manageNoField;
        
        private long deliveryIdField;
        
        public string manageNo {
            get {
                return this.manageNoField;
            }
            set {
                this.manageNoField = value;
            }
        }
        
        public long deliveryId {
            get {
                return this.deliveryIdField;
            }
            set {
                this.deliveryIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class errorInfoRequestType {
        
        private string manageNoField;
        
        private string timeStampField;
        
        private string createInfoField;
        
        private string partsIdField;
        
        private string partsModelField;
        
        private string firmVersionField;
        
        private string errorManageNoField;
        
        private string errorCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string manageNo {
            get {
                return this.manageNoField;
            }
            set {
                this.manageNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string timeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string createInfo {
            get {
                return this.createInfoField;
            }
            set {
                this.createInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string partsId {
            get {
                return this.partsIdField;
            }
            set {
                this.partsIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string partsModel {
            get {
                return this.partsModelField;
            }
            set {
                this.partsModelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string firmVersion {
            get {
                return this.firmVersionField;
            }
            set {
                this.firmVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorManageNo {
            get {
                return this.errorManageNoField;
            }
            set {
                this.errorManageNoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class deviceVersionInfoResponseType {
        
        private string statusField;
        
        private string errorCodeField;
        
        private deviceVersionInfoType[] devicesField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("deviceVersionInfo")]
        public deviceVersionInfoType[] devices {
            get {
                return this.devicesField;
            }
            set {
                this.devicesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class deviceVersionInfoType {
        
        private string serialNumberField;
        
        private string hubPartsIdField;
        
        private string hubPartsModelField;
        
        private string hubCurrentVersionField;
        
        private string deviceFirmVersionField;
        
        private string deviceFirmVersionBelongToField;
        
        public string serialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string hubPartsId {
            get {
                return this.hubPartsIdField;
            }
            set {
                this.hubPartsIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string hubPartsModel {
            get {
                return this.hubPartsModelField;
            }
            set {
                this.hubPartsModelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string hubCurrentVersion {
            get {
                return this.hubCurrentVersionField;
            }
            set {
                this.hubCurrentVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string deviceFirmVersion {
            get {
                return this.deviceFirmVersionField;
            }
            set {
                this.deviceFirmVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string deviceFirmVersionBelongTo {
            get {
                return this.deviceFirmVersionBelongToField;
            }
            set {
                this.deviceFirmVersionBelongToField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class deliveryStatusInfoRequestType {
        
        private string serialNumberField;
        
        private string[] deliveryStatusField;
        
        public string serialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("status", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public string[] deliveryStatus {
            get {
                return this.deliveryStatusField;
            }
            set {
                this.deliveryStatusField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class deliveryStatusInfoResponseType {
        
        private string statusField;
        
        private string errorCodeField;
        
        private deliveryStatusInfoType[] deliveryStatusesField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("deliveryStatusInfo")]
        public deliveryStatusInfoType[] deliveryStatuses {
            get {
                return this.deliveryStatusesField;
            }
            set {
                this.deliveryStatusesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class deliveryStatusInfoType {
        
        private bool isMandatoryField;
        
        private string dateTimeField;
        
        private string firmVersionField;
        
        private string statusField;
        
        private string errorCodeField;
        
        public bool isMandatory {
            get {
                return this.isMandatoryField;
            }
            set {
                this.isMandatoryField = value;
            }
        }
        
        public string dateTime {
            get {
                return this.dateTimeField;
            }
            set {
                this.dateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string firmVersion {
            get {
                return this.firmVersionField;
            }
            set {
                this.firmVersionField = value;
            }
        }
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
    }
}
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="testCommunication", WrapperNamespace="http://www.selnevel.com/ns/active/cds/", IsWrapped=true)]
    public partial class testCommunicationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/cds/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string serialNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/cds/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=true)]
        public System.Nullable<bool> httpsEnabled;
        
        public testCommunicationRequest() {
        }
        
        public testCommunicationRequest(string serialNumber, System.Nullable<bool> httpsEnabled) {
            this.serialNumber = serialNumber;
            this.httpsEnabled = httpsEnabled;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="testCommunicationResponse", WrapperNamespace="http://www.selnevel.com/ns/active/cds/", IsWrapped=true)]
    public partial class testCommunicationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="testCommunicationResponse", Namespace="http://www.selnevel.com/ns/active/cds/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.communicationResponseType testCommunicationResponse1;
        
        public testCommunicationResponse() {
        }
        
        public testCommunicationResponse(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.communicationResponseType testCommunicationResponse1) {
            this.testCommunicationResponse1 = testCommunicationResponse1;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LCds.CdsServiceSoap", Namespace="http://www.selnevel.com/ns/active/cds/")]
    public interface CdsServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/testCommunication", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationResponse testCommunication(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/testCommunication", ReplyAction="*")]
        System.IAsyncResult BegintestCommunication(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest request, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationResponse EndtestCommunication(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postVersionInfo", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/postVersionInfo/Fault/TransactionException", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postVersionInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType versionInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/postVersionInfo", ReplyAction="*")]
        System.IAsyncResult BeginpostVersionInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType versionInfoRequest, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostVersionInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getDeliveryInfo", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/getDeliveryInfo/Fault/TransactionException", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryInfoResponseType getDeliveryInfo(string serialNumber);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/getDeliveryInfo", ReplyAction="*")]
        System.IAsyncResult BegingetDeliveryInfo(string serialNumber, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryInfoResponseType EndgetDeliveryInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/confirmReservation", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/confirmReservation/Fault/TransactionExceptio" +
            "n", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.reservationResponseType confirmReservation(string serialNumber, long deliveryId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/confirmReservation", ReplyAction="*")]
        System.IAsyncResult BeginconfirmReservation(string serialNumber, long deliveryId, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.reservationResponseType EndconfirmReservation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getFirmDownloadInfo", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/getFirmDownloadInfo/Fault/TransactionException" +
            "", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoResponseType getFirmDownloadInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType firmDownloadInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/getFirmDownloadInfo", ReplyAction="*")]
        System.IAsyncResult BegingetFirmDownloadInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType firmDownloadInfoRequest, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoResponseType EndgetFirmDownloadInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postDownloadEnd", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/postDownloadEnd/Fault/TransactionException", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postDownloadEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType downloadEndRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/postDownloadEnd", ReplyAction="*")]
        System.IAsyncResult BeginpostDownloadEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType downloadEndRequest, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostDownloadEnd(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postUpdateStart", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/postUpdateStart/Fault/TransactionException", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postUpdateStart(string serialNumber, long deliveryId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/postUpdateStart", ReplyAction="*")]
        System.IAsyncResult BeginpostUpdateStart(string serialNumber, long deliveryId, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostUpdateStart(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postUpdateEnd", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/postUpdateEnd/Fault/TransactionException", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postUpdateEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType updateEndRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/postUpdateEnd", ReplyAction="*")]
        System.IAsyncResult BeginpostUpdateEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType updateEndRequest, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostUpdateEnd(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postErrorInfo", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/postErrorInfo/Fault/TransactionException", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postErrorInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType errorInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/postErrorInfo", ReplyAction="*")]
        System.IAsyncResult BeginpostErrorInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType errorInfoRequest, System.AsyncCallback callback, object asyncState);
        
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostErrorInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getDeviceVersionInfo", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/getDeviceVersionInfo/Fault/TransactionExcepti" +
            "on", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="deviceVersionInfoResponseType")]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deviceVersionInfoResponseType getDeviceVersionInfo(string[] serialNumberList);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/getDeviceVersionInfo", ReplyAction="*")]
        System.IAsyncResult BegingetDeviceVersionInfo(string[] serialNumberList, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="deviceVersionInfoResponseType")]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deviceVersionInfoResponseType EndgetDeviceVersionInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getDeliveryStatusInfo", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.TransactionException), Action="http://www.selnevel.com/ns/active/cds/getDeliveryStatusInfo/Fault/TransactionExcept" +
            "ion", Name="TransactionException", Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Document, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="deliveryStatusInfoResponseType")]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoResponseType getDeliveryStatusInfo(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType deliveryStatusInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.selnevel.com/ns/active/cds/getDeliveryStatusInfo", ReplyAction="*")]
        System.IAsyncResult BegingetDeliveryStatusInfo(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType deliveryStatusInfoRequest, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="deliveryStatusInfoResponseType")]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoResponseType EndgetDeliveryStatusInfo(System.IAsyncResult result);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CdsServiceSoapClient : System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap {
        
        private BeginOperationDelegate onBegintestCommunicationDelegate;
        
        private EndOperationDelegate onEndtestCommunicationDelegate;
        
        private System.Threading.SendOrPostCallback ontestCommunicationCompletedDelegate;
        
        private BeginOperationDelegate onBeginpostVersionInfoDelegate;
        
        private EndOperationDelegate onEndpostVersionInfoDelegate;
        
        private System.Threading.SendOrPostCallback onpostVersionInfoCompletedDelegate;
        
        private BeginOperationDelegate onBegingetDeliveryInfoDelegate;
        
        private EndOperationDelegate onEndgetDeliveryInfoDelegate;
        
        private System.Threading.SendOrPostCallback ongetDeliveryInfoCompletedDelegate;
        
        private BeginOperationDelegate onBeginconfirmReservationDelegate;
        
        private EndOperationDelegate onEndconfirmReservationDelegate;
        
        private System.Threading.SendOrPostCallback onconfirmReservationCompletedDelegate;
        
        private BeginOperationDelegate onBegingetFirmDownloadInfoDelegate;
        
        private EndOperationDelegate onEndgetFirmDownloadInfoDelegate;
        
        private System.Threading.SendOrPostCallback ongetFirmDownloadInfoCompletedDelegate;
        
        private BeginOperationDelegate onBeginpostDownloadEndDelegate;
        
        private EndOperationDelegate onEndpostDownloadEndDelegate;
        
        private System.Threading.SendOrPostCallback onpostDownloadEndCompletedDelegate;
        
        private BeginOperationDelegate onBeginpostUpdateStartDelegate;
        
        private EndOperationDelegate onEndpostUpdateStartDelegate;
        
        private System.Threading.SendOrPostCallback onpostUpdateStartCompletedDelegate;
        
        private BeginOperationDelegate onBeginpostUpdateEndDelegate;
        
        private EndOperationDelegate onEndpostUpdateEndDelegate;
        
        private System.Threading.SendOrPostCallback onpostUpdateEndCompletedDelegate;
        
        private BeginOperationDelegate onBeginpostErrorInfoDelegate;
        
        private EndOperationDelegate onEndpostErrorInfoDelegate;
        
        private System.Threading.SendOrPostCallback onpostErrorInfoCompletedDelegate;
        
        private BeginOperationDelegate onBegingetDeviceVersionInfoDelegate;
        
        private EndOperationDelegate onEndgetDeviceVersionInfoDelegate;
        
        private System.Threading.SendOrPostCallback ongetDeviceVersionInfoCompletedDelegate;
        
        private BeginOperationDelegate onBegingetDeliveryStatusInfoDelegate;
        
        private EndOperationDelegate onEndgetDeliveryStatusInfoDelegate;
        
        private System.Threading.SendOrPostCallback ongetDeliveryStatusInfoCompletedDelegate;
        
        public CdsServiceSoapClient() {
        }
        
        public CdsServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CdsServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CdsServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CdsServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<testCommunicationCompletedEventArgs> testCommunicationCompleted;
        
        public event System.EventHandler<postVersionInfoCompletedEventArgs> postVersionInfoCompleted;
        
        public event System.EventHandler<getDeliveryInfoCompletedEventArgs> getDeliveryInfoCompleted;
        
        public event System.EventHandler<confirmReservationCompletedEventArgs> confirmReservationCompleted;
        
        public event System.EventHandler<getFirmDownloadInfoCompletedEventArgs> getFirmDownloadInfoCompleted;
        
        public event System.EventHandler<postDownloadEndCompletedEventArgs> postDownloadEndCompleted;
        
        public event System.EventHandler<postUpdateStartCompletedEventArgs> postUpdateStartCompleted;
        
        public event System.EventHandler<postUpdateEndCompletedEventArgs> postUpdateEndCompleted;
        
        public event System.EventHandler<postErrorInfoCompletedEventArgs> postErrorInfoCompleted;
        
        public event System.EventHandler<getDeviceVersionInfoCompletedEventArgs> getDeviceVersionInfoCompleted;
        
        public event System.EventHandler<getDeliveryStatusInfoCompletedEventArgs> getDeliveryStatusInfoCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationResponse Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap.testCommunication(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest request) {
            return base.Channel.testCommunication(request);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.communicationResponseType testCommunication(string serialNumber, System.Nullable<bool> httpsEnabled) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest inValue = new Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest();
            inValue.serialNumber = serialNumber;
            inValue.httpsEnabled = httpsEnabled;
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationResponse retVal = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap)(this)).testCommunication(inValue);
            return retVal.testCommunicationResponse1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap.BegintestCommunication(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegintestCommunication(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegintestCommunication(string serialNumber, System.Nullable<bool> httpsEnabled, System.AsyncCallback callback, object asyncState) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest inValue = new Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationRequest();
            inValue.serialNumber = serialNumber;
            inValue.httpsEnabled = httpsEnabled;
            return ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap)(this)).BegintestCommunication(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationResponse Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap.EndtestCommunication(System.IAsyncResult result) {
            return base.Channel.EndtestCommunication(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.communicationResponseType EndtestCommunication(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.testCommunicationResponse retVal = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap)(this)).EndtestCommunication(result);
            return retVal.testCommunicationResponse1;
        }
        
        private System.IAsyncResult OnBegintestCommunication(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            System.Nullable<bool> httpsEnabled = ((System.Nullable<bool>)(inValues[1]));
            return this.BegintestCommunication(serialNumber, httpsEnabled, callback, asyncState);
        }
        
        private object[] OnEndtestCommunication(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.communicationResponseType retVal = this.EndtestCommunication(result);
            return new object[] {
                    retVal};
        }
        
        private void OntestCommunicationCompleted(object state) {
            if ((this.testCommunicationCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.testCommunicationCompleted(this, new testCommunicationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void testCommunicationAsync(string serialNumber, System.Nullable<bool> httpsEnabled) {
            this.testCommunicationAsync(serialNumber, httpsEnabled, null);
        }
        
        public void testCommunicationAsync(string serialNumber, System.Nullable<bool> httpsEnabled, object userState) {
            if ((this.onBegintestCommunicationDelegate == null)) {
                this.onBegintestCommunicationDelegate = new BeginOperationDelegate(this.OnBegintestCommunication);
            }
            if ((this.onEndtestCommunicationDelegate == null)) {
                this.onEndtestCommunicationDelegate = new EndOperationDelegate(this.OnEndtestCommunication);
            }
            if ((this.ontestCommunicationCompletedDelegate == null)) {
                this.ontestCommunicationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OntestCommunicationCompleted);
            }
            base.InvokeAsync(this.onBegintestCommunicationDelegate, new object[] {
                        serialNumber,
                        httpsEnabled}, this.onEndtestCommunicationDelegate, this.ontestCommunicationCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postVersionInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType versionInfoRequest) {
            return base.Channel.postVersionInfo(serialNumber, versionInfoRequest);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginpostVersionInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType versionInfoRequest, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginpostVersionInfo(serialNumber, versionInfoRequest, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostVersionInfo(System.IAsyncResult result) {
            return base.Channel.EndpostVersionInfo(result);
        }
        
        private System.IAsyncResult OnBeginpostVersionInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType versionInfoRequest = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType)(inValues[1]));
            return this.BeginpostVersionInfo(serialNumber, versionInfoRequest, callback, asyncState);
        }
        
        private object[] OnEndpostVersionInfo(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType retVal = this.EndpostVersionInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnpostVersionInfoCompleted(object state) {
            if ((this.postVersionInfoCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.postVersionInfoCompleted(this, new postVersionInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void postVersionInfoAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType versionInfoRequest) {
            this.postVersionInfoAsync(serialNumber, versionInfoRequest, null);
        }
        
        public void postVersionInfoAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.versionInfoRequestType versionInfoRequest, object userState) {
            if ((this.onBeginpostVersionInfoDelegate == null)) {
                this.onBeginpostVersionInfoDelegate = new BeginOperationDelegate(this.OnBeginpostVersionInfo);
            }
            if ((this.onEndpostVersionInfoDelegate == null)) {
                this.onEndpostVersionInfoDelegate = new EndOperationDelegate(this.OnEndpostVersionInfo);
            }
            if ((this.onpostVersionInfoCompletedDelegate == null)) {
                this.onpostVersionInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnpostVersionInfoCompleted);
            }
            base.InvokeAsync(this.onBeginpostVersionInfoDelegate, new object[] {
                        serialNumber,
                        versionInfoRequest}, this.onEndpostVersionInfoDelegate, this.onpostVersionInfoCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryInfoResponseType getDeliveryInfo(string serialNumber) {
            return base.Channel.getDeliveryInfo(serialNumber);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDeliveryInfo(string serialNumber, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDeliveryInfo(serialNumber, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryInfoResponseType EndgetDeliveryInfo(System.IAsyncResult result) {
            return base.Channel.EndgetDeliveryInfo(result);
        }
        
        private System.IAsyncResult OnBegingetDeliveryInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            return this.BegingetDeliveryInfo(serialNumber, callback, asyncState);
        }
        
        private object[] OnEndgetDeliveryInfo(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryInfoResponseType retVal = this.EndgetDeliveryInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetDeliveryInfoCompleted(object state) {
            if ((this.getDeliveryInfoCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getDeliveryInfoCompleted(this, new getDeliveryInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getDeliveryInfoAsync(string serialNumber) {
            this.getDeliveryInfoAsync(serialNumber, null);
        }
        
        public void getDeliveryInfoAsync(string serialNumber, object userState) {
            if ((this.onBegingetDeliveryInfoDelegate == null)) {
                this.onBegingetDeliveryInfoDelegate = new BeginOperationDelegate(this.OnBegingetDeliveryInfo);
            }
            if ((this.onEndgetDeliveryInfoDelegate == null)) {
                this.onEndgetDeliveryInfoDelegate = new EndOperationDelegate(this.OnEndgetDeliveryInfo);
            }
            if ((this.ongetDeliveryInfoCompletedDelegate == null)) {
                this.ongetDeliveryInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDeliveryInfoCompleted);
            }
            base.InvokeAsync(this.onBegingetDeliveryInfoDelegate, new object[] {
                        serialNumber}, this.onEndgetDeliveryInfoDelegate, this.ongetDeliveryInfoCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.reservationResponseType confirmReservation(string serialNumber, long deliveryId) {
            return base.Channel.confirmReservation(serialNumber, deliveryId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginconfirmReservation(string serialNumber, long deliveryId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginconfirmReservation(serialNumber, deliveryId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.reservationResponseType EndconfirmReservation(System.IAsyncResult result) {
            return base.Channel.EndconfirmReservation(result);
        }
        
        private System.IAsyncResult OnBeginconfirmReservation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            long deliveryId = ((long)(inValues[1]));
            return this.BeginconfirmReservation(serialNumber, deliveryId, callback, asyncState);
        }
        
        private object[] OnEndconfirmReservation(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.reservationResponseType retVal = this.EndconfirmReservation(result);
            return new object[] {
                    retVal};
        }
        
        private void OnconfirmReservationCompleted(object state) {
            if ((this.confirmReservationCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.confirmReservationCompleted(this, new confirmReservationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void confirmReservationAsync(string serialNumber, long deliveryId) {
            this.confirmReservationAsync(serialNumber, deliveryId, null);
        }
        
        public void confirmReservationAsync(string serialNumber, long deliveryId, object userState) {
            if ((this.onBeginconfirmReservationDelegate == null)) {
                this.onBeginconfirmReservationDelegate = new BeginOperationDelegate(this.OnBeginconfirmReservation);
            }
            if ((this.onEndconfirmReservationDelegate == null)) {
                this.onEndconfirmReservationDelegate = new EndOperationDelegate(this.OnEndconfirmReservation);
            }
            if ((this.onconfirmReservationCompletedDelegate == null)) {
                this.onconfirmReservationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnconfirmReservationCompleted);
            }
            base.InvokeAsync(this.onBeginconfirmReservationDelegate, new object[] {
                        serialNumber,
                        deliveryId}, this.onEndconfirmReservationDelegate, this.onconfirmReservationCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoResponseType getFirmDownloadInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType firmDownloadInfoRequest) {
            return base.Channel.getFirmDownloadInfo(serialNumber, firmDownloadInfoRequest);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetFirmDownloadInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType firmDownloadInfoRequest, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetFirmDownloadInfo(serialNumber, firmDownloadInfoRequest, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoResponseType EndgetFirmDownloadInfo(System.IAsyncResult result) {
            return base.Channel.EndgetFirmDownloadInfo(result);
        }
        
        private System.IAsyncResult OnBegingetFirmDownloadInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType firmDownloadInfoRequest = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType)(inValues[1]));
            return this.BegingetFirmDownloadInfo(serialNumber, firmDownloadInfoRequest, callback, asyncState);
        }
        
        private object[] OnEndgetFirmDownloadInfo(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoResponseType retVal = this.EndgetFirmDownloadInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetFirmDownloadInfoCompleted(object state) {
            if ((this.getFirmDownloadInfoCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getFirmDownloadInfoCompleted(this, new getFirmDownloadInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getFirmDownloadInfoAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType firmDownloadInfoRequest) {
            this.getFirmDownloadInfoAsync(serialNumber, firmDownloadInfoRequest, null);
        }
        
        public void getFirmDownloadInfoAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.firmDownloadInfoRequestType firmDownloadInfoRequest, object userState) {
            if ((this.onBegingetFirmDownloadInfoDelegate == null)) {
                this.onBegingetFirmDownloadInfoDelegate = new BeginOperationDelegate(this.OnBegingetFirmDownloadInfo);
            }
            if ((this.onEndgetFirmDownloadInfoDelegate == null)) {
                this.onEndgetFirmDownloadInfoDelegate = new EndOperationDelegate(this.OnEndgetFirmDownloadInfo);
            }
            if ((this.ongetFirmDownloadInfoCompletedDelegate == null)) {
                this.ongetFirmDownloadInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetFirmDownloadInfoCompleted);
            }
            base.InvokeAsync(this.onBegingetFirmDownloadInfoDelegate, new object[] {
                        serialNumber,
                        firmDownloadInfoRequest}, this.onEndgetFirmDownloadInfoDelegate, this.ongetFirmDownloadInfoCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postDownloadEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType downloadEndRequest) {
            return base.Channel.postDownloadEnd(serialNumber, downloadEndRequest);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginpostDownloadEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType downloadEndRequest, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginpostDownloadEnd(serialNumber, downloadEndRequest, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostDownloadEnd(System.IAsyncResult result) {
            return base.Channel.EndpostDownloadEnd(result);
        }
        
        private System.IAsyncResult OnBeginpostDownloadEnd(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType downloadEndRequest = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType)(inValues[1]));
            return this.BeginpostDownloadEnd(serialNumber, downloadEndRequest, callback, asyncState);
        }
        
        private object[] OnEndpostDownloadEnd(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType retVal = this.EndpostDownloadEnd(result);
            return new object[] {
                    retVal};
        }
        
        private void OnpostDownloadEndCompleted(object state) {
            if ((this.postDownloadEndCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.postDownloadEndCompleted(this, new postDownloadEndCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void postDownloadEndAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType downloadEndRequest) {
            this.postDownloadEndAsync(serialNumber, downloadEndRequest, null);
        }
        
        public void postDownloadEndAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.downloadEndRequestType downloadEndRequest, object userState) {
            if ((this.onBeginpostDownloadEndDelegate == null)) {
                this.onBeginpostDownloadEndDelegate = new BeginOperationDelegate(this.OnBeginpostDownloadEnd);
            }
            if ((this.onEndpostDownloadEndDelegate == null)) {
                this.onEndpostDownloadEndDelegate = new EndOperationDelegate(this.OnEndpostDownloadEnd);
            }
            if ((this.onpostDownloadEndCompletedDelegate == null)) {
                this.onpostDownloadEndCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnpostDownloadEndCompleted);
            }
            base.InvokeAsync(this.onBeginpostDownloadEndDelegate, new object[] {
                        serialNumber,
                        downloadEndRequest}, this.onEndpostDownloadEndDelegate, this.onpostDownloadEndCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postUpdateStart(string serialNumber, long deliveryId) {
            return base.Channel.postUpdateStart(serialNumber, deliveryId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginpostUpdateStart(string serialNumber, long deliveryId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginpostUpdateStart(serialNumber, deliveryId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostUpdateStart(System.IAsyncResult result) {
            return base.Channel.EndpostUpdateStart(result);
        }
        
        private System.IAsyncResult OnBeginpostUpdateStart(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            long deliveryId = ((long)(inValues[1]));
            return this.BeginpostUpdateStart(serialNumber, deliveryId, callback, asyncState);
        }
        
        private object[] OnEndpostUpdateStart(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType retVal = this.EndpostUpdateStart(result);
            return new object[] {
                    retVal};
        }
        
        private void OnpostUpdateStartCompleted(object state) {
            if ((this.postUpdateStartCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.postUpdateStartCompleted(this, new postUpdateStartCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void postUpdateStartAsync(string serialNumber, long deliveryId) {
            this.postUpdateStartAsync(serialNumber, deliveryId, null);
        }
        
        public void postUpdateStartAsync(string serialNumber, long deliveryId, object userState) {
            if ((this.onBeginpostUpdateStartDelegate == null)) {
                this.onBeginpostUpdateStartDelegate = new BeginOperationDelegate(this.OnBeginpostUpdateStart);
            }
            if ((this.onEndpostUpdateStartDelegate == null)) {
                this.onEndpostUpdateStartDelegate = new EndOperationDelegate(this.OnEndpostUpdateStart);
            }
            if ((this.onpostUpdateStartCompletedDelegate == null)) {
                this.onpostUpdateStartCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnpostUpdateStartCompleted);
            }
            base.InvokeAsync(this.onBeginpostUpdateStartDelegate, new object[] {
                        serialNumber,
                        deliveryId}, this.onEndpostUpdateStartDelegate, this.onpostUpdateStartCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postUpdateEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType updateEndRequest) {
            return base.Channel.postUpdateEnd(serialNumber, updateEndRequest);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginpostUpdateEnd(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType updateEndRequest, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginpostUpdateEnd(serialNumber, updateEndRequest, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostUpdateEnd(System.IAsyncResult result) {
            return base.Channel.EndpostUpdateEnd(result);
        }
        
        private System.IAsyncResult OnBeginpostUpdateEnd(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType updateEndRequest = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType)(inValues[1]));
            return this.BeginpostUpdateEnd(serialNumber, updateEndRequest, callback, asyncState);
        }
        
        private object[] OnEndpostUpdateEnd(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType retVal = this.EndpostUpdateEnd(result);
            return new object[] {
                    retVal};
        }
        
        private void OnpostUpdateEndCompleted(object state) {
            if ((this.postUpdateEndCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.postUpdateEndCompleted(this, new postUpdateEndCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void postUpdateEndAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType updateEndRequest) {
            this.postUpdateEndAsync(serialNumber, updateEndRequest, null);
        }
        
        public void postUpdateEndAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.updateEndRequestType updateEndRequest, object userState) {
            if ((this.onBeginpostUpdateEndDelegate == null)) {
                this.onBeginpostUpdateEndDelegate = new BeginOperationDelegate(this.OnBeginpostUpdateEnd);
            }
            if ((this.onEndpostUpdateEndDelegate == null)) {
                this.onEndpostUpdateEndDelegate = new EndOperationDelegate(this.OnEndpostUpdateEnd);
            }
            if ((this.onpostUpdateEndCompletedDelegate == null)) {
                this.onpostUpdateEndCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnpostUpdateEndCompleted);
            }
            base.InvokeAsync(this.onBeginpostUpdateEndDelegate, new object[] {
                        serialNumber,
                        updateEndRequest}, this.onEndpostUpdateEndDelegate, this.onpostUpdateEndCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType postErrorInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType errorInfoRequest) {
            return base.Channel.postErrorInfo(serialNumber, errorInfoRequest);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginpostErrorInfo(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType errorInfoRequest, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginpostErrorInfo(serialNumber, errorInfoRequest, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType EndpostErrorInfo(System.IAsyncResult result) {
            return base.Channel.EndpostErrorInfo(result);
        }
        
        private System.IAsyncResult OnBeginpostErrorInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serialNumber = ((string)(inValues[0]));
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType errorInfoRequest = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType)(inValues[1]));
            return this.BeginpostErrorInfo(serialNumber, errorInfoRequest, callback, asyncState);
        }
        
        private object[] OnEndpostErrorInfo(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.responseType retVal = this.EndpostErrorInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnpostErrorInfoCompleted(object state) {
            if ((this.postErrorInfoCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.postErrorInfoCompleted(this, new postErrorInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void postErrorInfoAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType errorInfoRequest) {
            this.postErrorInfoAsync(serialNumber, errorInfoRequest, null);
        }
        
        public void postErrorInfoAsync(string serialNumber, Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.errorInfoRequestType errorInfoRequest, object userState) {
            if ((this.onBeginpostErrorInfoDelegate == null)) {
                this.onBeginpostErrorInfoDelegate = new BeginOperationDelegate(this.OnBeginpostErrorInfo);
            }
            if ((this.onEndpostErrorInfoDelegate == null)) {
                this.onEndpostErrorInfoDelegate = new EndOperationDelegate(this.OnEndpostErrorInfo);
            }
            if ((this.onpostErrorInfoCompletedDelegate == null)) {
                this.onpostErrorInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnpostErrorInfoCompleted);
            }
            base.InvokeAsync(this.onBeginpostErrorInfoDelegate, new object[] {
                        serialNumber,
                        errorInfoRequest}, this.onEndpostErrorInfoDelegate, this.onpostErrorInfoCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deviceVersionInfoResponseType getDeviceVersionInfo(string[] serialNumberList) {
            return base.Channel.getDeviceVersionInfo(serialNumberList);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDeviceVersionInfo(string[] serialNumberList, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDeviceVersionInfo(serialNumberList, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deviceVersionInfoResponseType EndgetDeviceVersionInfo(System.IAsyncResult result) {
            return base.Channel.EndgetDeviceVersionInfo(result);
        }
        
        private System.IAsyncResult OnBegingetDeviceVersionInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string[] serialNumberList = ((string[])(inValues[0]));
            return this.BegingetDeviceVersionInfo(serialNumberList, callback, asyncState);
        }
        
        private object[] OnEndgetDeviceVersionInfo(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deviceVersionInfoResponseType retVal = this.EndgetDeviceVersionInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetDeviceVersionInfoCompleted(object state) {
            if ((this.getDeviceVersionInfoCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getDeviceVersionInfoCompleted(this, new getDeviceVersionInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getDeviceVersionInfoAsync(string[] serialNumberList) {
            this.getDeviceVersionInfoAsync(serialNumberList, null);
        }
        
        public void getDeviceVersionInfoAsync(string[] serialNumberList, object userState) {
            if ((this.onBegingetDeviceVersionInfoDelegate == null)) {
                this.onBegingetDeviceVersionInfoDelegate = new BeginOperationDelegate(this.OnBegingetDeviceVersionInfo);
            }
            if ((this.onEndgetDeviceVersionInfoDelegate == null)) {
                this.onEndgetDeviceVersionInfoDelegate = new EndOperationDelegate(this.OnEndgetDeviceVersionInfo);
            }
            if ((this.ongetDeviceVersionInfoCompletedDelegate == null)) {
                this.ongetDeviceVersionInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDeviceVersionInfoCompleted);
            }
            base.InvokeAsync(this.onBegingetDeviceVersionInfoDelegate, new object[] {
                        serialNumberList}, this.onEndgetDeviceVersionInfoDelegate, this.ongetDeviceVersionInfoCompletedDelegate, userState);
        }
        
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoResponseType getDeliveryStatusInfo(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType deliveryStatusInfoRequest) {
            return base.Channel.getDeliveryStatusInfo(deliveryStatusInfoRequest);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BegingetDeliveryStatusInfo(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType deliveryStatusInfoRequest, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDeliveryStatusInfo(deliveryStatusInfoRequest, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoResponseType EndgetDeliveryStatusInfo(System.IAsyncResult result) {
            return base.Channel.EndgetDeliveryStatusInfo(result);
        }
        
        private System.IAsyncResult OnBegingetDeliveryStatusInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType deliveryStatusInfoRequest = ((Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType)(inValues[0]));
            return this.BegingetDeliveryStatusInfo(deliveryStatusInfoRequest, callback, asyncState);
        }
        
        private object[] OnEndgetDeliveryStatusInfo(System.IAsyncResult result) {
            Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoResponseType retVal = this.EndgetDeliveryStatusInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetDeliveryStatusInfoCompleted(object state) {
            if ((this.getDeliveryStatusInfoCompleted != null)) {
                System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getDeliveryStatusInfoCompleted(this, new getDeliveryStatusInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getDeliveryStatusInfoAsync(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType deliveryStatusInfoRequest) {
            this.getDeliveryStatusInfoAsync(deliveryStatusInfoRequest, null);
        }
        
        public void getDeliveryStatusInfoAsync(Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.deliveryStatusInfoRequestType deliveryStatusInfoRequest, object userState) {
            if ((this.onBegingetDeliveryStatusInfoDelegate == null)) {
                this.onBegingetDeliveryStatusInfoDelegate = new BeginOperationDelegate(this.OnBegingetDeliveryStatusInfo);
            }
            if ((this.onEndgetDeliveryStatusInfoDelegate == null)) {
                this.onEndgetDeliveryStatusInfoDelegate = new EndOperationDelegate(this.OnEndgetDeliveryStatusInfo);
            }
            if ((this.ongetDeliveryStatusInfoCompletedDelegate == null)) {
                this.ongetDeliveryStatusInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDeliveryStatusInfoCompleted);
            }
            base.InvokeAsync(this.onBegingetDeliveryStatusInfoDelegate, new object[] {
                        deliveryStatusInfoRequest}, this.onEndgetDeliveryStatusInfoDelegate, this.ongetDeliveryStatusInfoCompletedDelegate, userState);
        }
    }
}
