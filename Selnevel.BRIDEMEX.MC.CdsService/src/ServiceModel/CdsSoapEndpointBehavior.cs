using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Selnevel.BRIDEMEX.MC.CdsService.ServiceModel
{
    /// <summary>
    /// The behavior both CdsServiceSoap endpoints carry (the Manager's SelfHost): every request and its reply
    /// are written to the SoapLogger through SoapMessageRecordInspector.
    /// </summary>
    public class CdsSoapEndpointBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new SoapMessageRecordInspector());
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
