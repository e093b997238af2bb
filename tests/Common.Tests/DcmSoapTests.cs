using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy;
using Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF;
using Stubs.DcmDevice;
using Xunit;

public class DcmSoapTests
{
    // Selnevel.BRIDEMEX.Protocol.Config.Dcm's generated client over Selnevel.BRIDEMEX.Protocol.Config.Swa's SwA encoder, as DcmClient builds it (calls inside an OperationContextScope).
    private static DCMPortClient Client(string i_url)
    {
        return new DCMPortClient(new CustomBinding(new SwaEncodingBindingElement(), new HttpTransportBindingElement()), new EndpointAddress(i_url));
    }

    [Fact]
    public void ExportDataAOpensJobWhoseStateListsEachRequestedCommand()
    {
        using (var device = new DcmDeviceService(18090))
        {
            var client = Client(device.Url);
            using (new OperationContextScope(client.InnerChannel))
            {
            ushort job = client.exportDataA(new[] { "address_book_settings", "fax_settings" }, "pw", new[] { "COMPRESSION_CRYPT_TYPE_PBE2" }, null);
            status state = client.getState(job);
            Assert.Equal("normalEnd", state.jobStatus);
            Assert.Equal(new[] { "address_book_settings:complete", "fax_settings:notSupported" }, state.eachSettingsStatus.Select(s => s.CmdID + ":" + s.Value));
            Assert.True(state.settingsReflectionStatusSpecified);
            }
        }
    }
}
