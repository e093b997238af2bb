namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds {
    using System;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds.CdsServiceSoap", Namespace="http://cds.vendor.example/ns/active/cds/")]
    public interface CdsServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/testCommunication", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="testCommunicationResponse")]
        testCommunicationResponse testCommunication(testCommunicationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/testCommunication", ReplyAction="*")]
        System.IAsyncResult BegintestCommunication(testCommunicationRequest request, System.AsyncCallback callback, object asyncState);
        
        testCommunicationResponse EndtestCommunication(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/postVersionInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="versionInfoResponse")]
        responseType postVersionInfo(string serialNumber, versionInfoRequestType versionInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/postVersionInfo", ReplyAction="*")]
        System.IAsyncResult BeginpostVersionInfo(string serialNumber, versionInfoRequestType versionInfoRequest, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="versionInfoResponse")]
        responseType EndpostVersionInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/getDeliveryInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="deliveryInfoResponse")]
        deliveryInfoResponseType getDeliveryInfo(string serialNumber);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/getDeliveryInfo", ReplyAction="*")]
        System.IAsyncResult BegingetDeliveryInfo(string serialNumber, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="deliveryInfoResponse")]
        deliveryInfoResponseType EndgetDeliveryInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/confirmReservation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="reservationResponse")]
        reservationResponseType confirmReservation(string serialNumber, long deliveryId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/confirmReservation", ReplyAction="*")]
        System.IAsyncResult BeginconfirmReservation(string serialNumber, long deliveryId, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="reservationResponse")]
        reservationResponseType EndconfirmReservation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/getFirmDownloadInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="firmDownloadInfoResponse")]
        firmDownloadInfoResponseType getFirmDownloadInfo(string serialNumber, firmDownloadInfoRequestType firmDownloadInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/getFirmDownloadInfo", ReplyAction="*")]
        System.IAsyncResult BegingetFirmDownloadInfo(string serialNumber, firmDownloadInfoRequestType firmDownloadInfoRequest, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="firmDownloadInfoResponse")]
        firmDownloadInfoResponseType EndgetFirmDownloadInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/postDownloadEnd", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="downloadEndResponse")]
        responseType postDownloadEnd(string serialNumber, downloadEndRequestType downloadEndRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/postDownloadEnd", ReplyAction="*")]
        System.IAsyncResult BeginpostDownloadEnd(string serialNumber, downloadEndRequestType downloadEndRequest, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="downloadEndResponse")]
        responseType EndpostDownloadEnd(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/postUpdateStart", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="updateStartResponse")]
        responseType postUpdateStart(string serialNumber, long deliveryId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/postUpdateStart", ReplyAction="*")]
        System.IAsyncResult BeginpostUpdateStart(string serialNumber, long deliveryId, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="updateStartResponse")]
        responseType EndpostUpdateStart(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/postUpdateEnd", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="updateEndResponse")]
        responseType postUpdateEnd(string serialNumber, updateEndRequestType updateEndRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/postUpdateEnd", ReplyAction="*")]
        System.IAsyncResult BeginpostUpdateEnd(string serialNumber, updateEndRequestType updateEndRequest, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="updateEndResponse")]
        responseType EndpostUpdateEnd(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/postErrorInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="errorInfoResponse")]
        responseType postErrorInfo(string serialNumber, errorInfoRequestType errorInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/postErrorInfo", ReplyAction="*")]
        System.IAsyncResult BeginpostErrorInfo(string serialNumber, errorInfoRequestType errorInfoRequest, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="errorInfoResponse")]
        responseType EndpostErrorInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/getDeviceVersionInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="deviceVersionInfoResponseType")]
        deviceVersionInfoResponseType getDeviceVersionInfo(string[] serialNumberList);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/getDeviceVersionInfo", ReplyAction="*")]
        System.IAsyncResult BegingetDeviceVersionInfo(string[] serialNumberList, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="deviceVersionInfoResponseType")]
        deviceVersionInfoResponseType EndgetDeviceVersionInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://cds.vendor.example/ns/active/cds/getDeliveryStatusInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="deliveryStatusInfoResponseType")]
        deliveryStatusInfoResponseType getDeliveryStatusInfo(deliveryStatusInfoRequestType deliveryStatusInfoRequest);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cds.vendor.example/ns/active/cds/getDeliveryStatusInfo", ReplyAction="*")]
        System.IAsyncResult BegingetDeliveryStatusInfo(deliveryStatusInfoRequestType deliveryStatusInfoRequest, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="deliveryStatusInfoResponseType")]
        deliveryStatusInfoResponseType EndgetDeliveryStatusInfo(System.IAsyncResult result);
    }
}
