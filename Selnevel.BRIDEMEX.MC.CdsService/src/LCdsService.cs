using Selnevel.BRIDEMEX.MC.CdsService.WS;
using NLog;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;

namespace Selnevel.BRIDEMEX.MC.CdsService
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "testCommunicationResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class testCommunicationResponse
    {
        [MessageBodyMember(Name = "testCommunicationResponse", Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public communicationResponseType testCommunicationResponse1;

        public testCommunicationResponse()
        {
        }

        public testCommunicationResponse(communicationResponseType testCommunicationResponse1)
        {
            this.testCommunicationResponse1 = testCommunicationResponse1;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postVersionInfo", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postVersionInfoRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public versionInfoRequestType versionInfoRequest;

        public postVersionInfoRequest()
        {
        }

        public postVersionInfoRequest(string serialNumber, versionInfoRequestType versionInfoRequest)
        {
            this.serialNumber = serialNumber;
            this.versionInfoRequest = versionInfoRequest;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postVersionInfoResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postVersionInfoResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public responseType versionInfoResponse;

        public postVersionInfoResponse()
        {
        }

        public postVersionInfoResponse(responseType versionInfoResponse)
        {
            this.versionInfoResponse = versionInfoResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getDeliveryInfo", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getDeliveryInfoRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        public getDeliveryInfoRequest()
        {
        }

        public getDeliveryInfoRequest(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getDeliveryInfoResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getDeliveryInfoResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public deliveryInfoResponseType deliveryInfoResponse;

        public getDeliveryInfoResponse()
        {
        }

        public getDeliveryInfoResponse(deliveryInfoResponseType deliveryInfoResponse)
        {
            this.deliveryInfoResponse = deliveryInfoResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "confirmReservation", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class confirmReservationRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public long deliveryId;

        public confirmReservationRequest()
        {
        }

        public confirmReservationRequest(string serialNumber, long deliveryId)
        {
            this.serialNumber = serialNumber;
            this.deliveryId = deliveryId;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "confirmReservationResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class confirmReservationResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public reservationResponseType reservationResponse;

        public confirmReservationResponse()
        {
        }

        public confirmReservationResponse(reservationResponseType reservationResponse)
        {
            this.reservationResponse = reservationResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getFirmDownloadInfo", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getFirmDownloadInfoRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public firmDownloadInfoRequestType firmDownloadInfoRequest;

        public getFirmDownloadInfoRequest()
        {
        }

        public getFirmDownloadInfoRequest(string serialNumber, firmDownloadInfoRequestType firmDownloadInfoRequest)
        {
            this.serialNumber = serialNumber;
            this.firmDownloadInfoRequest = firmDownloadInfoRequest;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getFirmDownloadInfoResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getFirmDownloadInfoResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public firmDownloadInfoResponseType firmDownloadInfoResponse;

        public getFirmDownloadInfoResponse()
        {
        }

        public getFirmDownloadInfoResponse(firmDownloadInfoResponseType firmDownloadInfoResponse)
        {
            this.firmDownloadInfoResponse = firmDownloadInfoResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postDownloadEnd", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postDownloadEndRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public downloadEndRequestType downloadEndRequest;

        public postDownloadEndRequest()
        {
        }

        public postDownloadEndRequest(string serialNumber, downloadEndRequestType downloadEndRequest)
        {
            this.serialNumber = serialNumber;
            this.downloadEndRequest = downloadEndRequest;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postDownloadEndResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postDownloadEndResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public responseType downloadEndResponse;

        public postDownloadEndResponse()
        {
        }

        public postDownloadEndResponse(responseType downloadEndResponse)
        {
            this.downloadEndResponse = downloadEndResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postUpdateStart", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postUpdateStartRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public long deliveryId;

        public postUpdateStartRequest()
        {
        }

        public postUpdateStartRequest(string serialNumber, long deliveryId)
        {
            this.serialNumber = serialNumber;
            this.deliveryId = deliveryId;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postUpdateStartResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postUpdateStartResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public responseType updateStartResponse;

        public postUpdateStartResponse()
        {
        }

        public postUpdateStartResponse(responseType updateStartResponse)
        {
            this.updateStartResponse = updateStartResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postUpdateEnd", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postUpdateEndRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public updateEndRequestType updateEndRequest;

        public postUpdateEndRequest()
        {
        }

        public postUpdateEndRequest(string serialNumber, updateEndRequestType updateEndRequest)
        {
            this.serialNumber = serialNumber;
            this.updateEndRequest = updateEndRequest;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postUpdateEndResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postUpdateEndResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public responseType updateEndResponse;

        public postUpdateEndResponse()
        {
        }

        public postUpdateEndResponse(responseType updateEndResponse)
        {
            this.updateEndResponse = updateEndResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postErrorInfo", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postErrorInfoRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public errorInfoRequestType errorInfoRequest;

        public postErrorInfoRequest()
        {
        }

        public postErrorInfoRequest(string serialNumber, errorInfoRequestType errorInfoRequest)
        {
            this.serialNumber = serialNumber;
            this.errorInfoRequest = errorInfoRequest;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "postErrorInfoResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class postErrorInfoResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public responseType errorInfoResponse;

        public postErrorInfoResponse()
        {
        }

        public postErrorInfoResponse(responseType errorInfoResponse)
        {
            this.errorInfoResponse = errorInfoResponse;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getDeviceVersionInfo", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getDeviceVersionInfoRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string[] serialNumberList;

        public getDeviceVersionInfoRequest()
        {
        }

        public getDeviceVersionInfoRequest(string[] serialNumberList)
        {
            this.serialNumberList = serialNumberList;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getDeviceVersionInfoResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getDeviceVersionInfoResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public deviceVersionInfoResponseType deviceVersionInfoResponseType;

        public getDeviceVersionInfoResponse()
        {
        }

        public getDeviceVersionInfoResponse(deviceVersionInfoResponseType deviceVersionInfoResponseType)
        {
            this.deviceVersionInfoResponseType = deviceVersionInfoResponseType;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getDeliveryStatusInfo", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getDeliveryStatusInfoRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public deliveryStatusInfoRequestType deliveryStatusInfoRequest;

        public getDeliveryStatusInfoRequest()
        {
        }

        public getDeliveryStatusInfoRequest(deliveryStatusInfoRequestType deliveryStatusInfoRequest)
        {
            this.deliveryStatusInfoRequest = deliveryStatusInfoRequest;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "getDeliveryStatusInfoResponse", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class getDeliveryStatusInfoResponse
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public deliveryStatusInfoResponseType deliveryStatusInfoResponseType;

        public getDeliveryStatusInfoResponse()
        {
        }

        public getDeliveryStatusInfoResponse(deliveryStatusInfoResponseType deliveryStatusInfoResponseType)
        {
            this.deliveryStatusInfoResponseType = deliveryStatusInfoResponseType;
        }
    }

    [ServiceBehavior(Namespace = @"http://www.selnevel.com/ns/active/cds/", AddressFilterMode = AddressFilterMode.Any)]
    public partial class LCdsService : CdsServiceSoap
    {
        public confirmReservationResponse confirmReservation(confirmReservationRequest request)
        {
            s_logger.Trace("IFStart : confirmReservation : {0}", DateTime.Now.ToString());
            confirmReservationResponse result = new confirmReservationResponse(new ConfirmReservation(request.serialNumber, request.deliveryId).Execute());
            s_logger.Trace("IFEnd   : confirmReservation : {0}", DateTime.Now.ToString());
            return result;
        }

        public getDeliveryInfoResponse getDeliveryInfo(getDeliveryInfoRequest request)
        {
            s_logger.Trace("IFStart : getDeliveryInfo : {0}", DateTime.Now.ToString());
            getDeliveryInfoResponse result = new getDeliveryInfoResponse(new GetDeliveryInfo(request.serialNumber).Execute());
            s_logger.Trace("IFEnd   : getDeliveryInfo : {0}", DateTime.Now.ToString());
            return result;
        }

        public getFirmDownloadInfoResponse getFirmDownloadInfo(getFirmDownloadInfoRequest request)
        {
            s_logger.Trace("IFStart : getFirmDownloadInfo : {0}", DateTime.Now.ToString());
            getFirmDownloadInfoResponse result = new getFirmDownloadInfoResponse(new GetFirmDownloadInfo(request?.serialNumber, request?.firmDownloadInfoRequest).Execute());
            s_logger.Trace("IFEnd   : getFirmDownloadInfo : {0}", DateTime.Now.ToString());
            return result;
        }

        public postDownloadEndResponse postDownloadEnd(postDownloadEndRequest request)
        {
            s_logger.Trace("IFStart : postDownloadEnd : {0}", DateTime.Now.ToString());
            postDownloadEndResponse result = new postDownloadEndResponse(new PostDownloadEnd(request?.serialNumber).Execute(request?.downloadEndRequest));
            s_logger.Trace("IFEnd   : postDownloadEnd : {0}", DateTime.Now.ToString());
            return result;
        }

        public postErrorInfoResponse postErrorInfo(postErrorInfoRequest request)
        {
            s_logger.Trace("IFStart : postErrorInfo : {0}", DateTime.Now.ToString());
            postErrorInfoResponse result = new postErrorInfoResponse(new PostErrorInfo(request?.serialNumber).Execute(request?.errorInfoRequest).PressTimeStamp());
            s_logger.Trace("IFEnd   : postErrorInfo : {0}", DateTime.Now.ToString());
            return result;
        }

        public postUpdateEndResponse postUpdateEnd(postUpdateEndRequest request)
        {
            s_logger.Trace("IFStart : postUpdateEnd : {0}", DateTime.Now.ToString());
            postUpdateEndResponse result = new postUpdateEndResponse(new PostUpdateEnd(request?.serialNumber, request?.updateEndRequest).Execute().PressTimeStamp());
            s_logger.Trace("IFEnd   : postUpdateEnd : {0}", DateTime.Now.ToString());
            return result;
        }

        public postUpdateStartResponse postUpdateStart(postUpdateStartRequest request)
        {
            s_logger.Trace("IFStart : postUpdateStart : {0}", DateTime.Now.ToString());
            postUpdateStartResponse result = new postUpdateStartResponse(new PostUpdateStart(request?.serialNumber).Execute(request?.deliveryId ?? 0));
            s_logger.Trace("IFEnd   : postUpdateStart : {0}", DateTime.Now.ToString());
            return result;
        }

        public postVersionInfoResponse postVersionInfo(postVersionInfoRequest request)
        {
            s_logger.Trace("IFStart : postVersionInfo : {0}", DateTime.Now.ToString());
            postVersionInfoResponse result = new postVersionInfoResponse(new PostVersionInfo(request?.serialNumber, request?.versionInfoRequest).Execute().PressTimeStamp());
            s_logger.Trace("IFEnd   : postVersionInfo : {0}", DateTime.Now.ToString());
            return result;
        }

        public testCommunicationResponse testCommunication(testCommunicationRequest request)
        {
            s_logger.Trace("IFStart : testCommunication : {0}", DateTime.Now.ToString());
            var testCommunication = new TestCommunication(request?.serialNumber);
            var result = testCommunication.Execute(request?.httpsEnabled);
            s_logger.Trace("IFEnd   : testCommunication : {0}", DateTime.Now.ToString());
            return new testCommunicationResponse(result);
        }

        #region private variables

#pragma warning disable IDE1006
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        #endregion private variables
    }
}
