namespace Selnevel.BRIDEMEX.MC.CdsService {
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.selnevel.com/ns/active/cds/", ConfigurationName="Selnevel.BRIDEMEX.MC.CdsService.CdsServiceSoap")]
    public interface CdsServiceSoap {

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/testCommunication")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        testCommunicationResponse testCommunication(testCommunicationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postVersionInfo")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        postVersionInfoResponse postVersionInfo(postVersionInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getDeliveryInfo")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        getDeliveryInfoResponse getDeliveryInfo(getDeliveryInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/confirmReservation")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        confirmReservationResponse confirmReservation(confirmReservationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getFirmDownloadInfo")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        getFirmDownloadInfoResponse getFirmDownloadInfo(getFirmDownloadInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postDownloadEnd")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        postDownloadEndResponse postDownloadEnd(postDownloadEndRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postUpdateStart")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        postUpdateStartResponse postUpdateStart(postUpdateStartRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postUpdateEnd")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        postUpdateEndResponse postUpdateEnd(postUpdateEndRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/postErrorInfo")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        postErrorInfoResponse postErrorInfo(postErrorInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getDeviceVersionInfo")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        getDeviceVersionInfoResponse getDeviceVersionInfo(getDeviceVersionInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.selnevel.com/ns/active/cds/getDeliveryStatusInfo")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        getDeliveryStatusInfoResponse getDeliveryStatusInfo(getDeliveryStatusInfoRequest request);
    }
}
