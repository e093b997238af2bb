using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy;
using Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF;
using Stubs.DcmDevice;
using Xunit;

public class DcmSoapTests
{
    // The SwA encoder (057) needs OperationContext.Current inside the encoder, which Mono's HTTP
    // channel does not carry to its worker threads; so the messages go through the text encoder
    // SwaEncoder hands plain SOAP to (same SOAP version), with 053's generated client.
    private static DCMPortClient Client(string i_url)
    {
        var binding = new CustomBinding(new TextMessageEncodingBindingElement(SwaEncoderConstants.SoapMessageVersion, Encoding.UTF8), new HttpTransportBindingElement());
        return new DCMPortClient(binding, new EndpointAddress(i_url));
    }

    [Fact]
    public void ExportDataAOpensJobWhoseStateListsEachRequestedCommand()
    {
        using (var device = new DcmDeviceService(18090))
        {
            var client = Client(device.Url);
            ushort job = client.exportDataA(new[] { "0001", "0009" }, "pw", new[] { "COMPRESSION_CRYPT_TYPE_PBE2" }, null);
            status state = client.getState(job);
            Assert.Equal("normalEnd", state.jobStatus);
            Assert.Equal(new[] { "0001:complete", "0009:notSupported" }, state.eachSettingsStatus.Select(s => s.CmdID + ":" + s.Value));
            Assert.True(state.settingsReflectionStatusSpecified);
        }
    }
}
