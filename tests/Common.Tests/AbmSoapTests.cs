using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Export;
using Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy.Import;
using Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF;
using Stubs.AbmDevice;
using Xunit;

// Address-book import and export through Selnevel.BRIDEMEX.Protocol.Config.Abm's SOAP clients against the stand-in device service.
// The binding is Selnevel.BRIDEMEX.Protocol.Config.Swa's SwA encoder over HTTP, as Selnevel.BRIDEMEX.Protocol.Config.Abm's AbmClient builds it.
public class AbmSoapTests
{
    private static readonly Binding s_binding = new CustomBinding(
        new SwaEncodingBindingElement(),
        new HttpTransportBindingElement());

    private static ushort Overwrite(AbmDeviceService device, TargetDatabaseType db, WinCodePage wcp, byte[] data)
    {
        var client = new ImportAddressBookPortClient(s_binding, new EndpointAddress(device.Url + "active/ImportAddressBook"));
        using (new OperationContextScope(client.InnerChannel))
        {
            return client.overwriteAddressOnly(new overwriteAddressOnly
            {
                addressBookFile = new addressBookFile { href = "cid:addressBookAttachment=1@127.0.0.1", targetDatabase = db, targetDatabaseSpecified = true, WCP = wcp, WCPSpecified = true },
                addressBookFileData = data,
            });
        }
    }

    [Fact]
    public void ImportAddressBook_OverwriteThenGetState_JobSucceeds()
    {
        using (var device = new AbmDeviceService())
        {
            ushort job = Overwrite(device, TargetDatabaseType.AddressBook03, WinCodePage.SHIFT_JIS, new byte[] { 1, 2, 3 });

            var client = new ImportAddressBookPortClient(s_binding, new EndpointAddress(device.Url + "active/ImportAddressBook"));
            using (new OperationContextScope(client.InnerChannel))
            {
                Assert.Equal(StateType.C00, client.getState(job));
            }
        }
    }

    [Fact]
    public void ExportAddressBook_ReturnsTheImportedFileWithItsDatabaseAndCodePage()
    {
        using (var device = new AbmDeviceService())
        {
            Overwrite(device, TargetDatabaseType.OneTouch, WinCodePage.KS_C_5601, new byte[] { 9 });

            var client = new ExportAddressBookPortClient(s_binding, new EndpointAddress(device.Url + "active/ExportAddressBook"));
            using (new OperationContextScope(client.InnerChannel))
            {
                exportAddressOnlyResponse ret = client.exportAddressOnly(TargetDatabaseType.OneTouch);
                Assert.True(ret.addressBookFile.targetDatabaseSpecified);
                Assert.Equal(TargetDatabaseType.OneTouch, ret.addressBookFile.targetDatabase);
                Assert.Equal(WinCodePage.KS_C_5601, ret.addressBookFile.WCP);
                Assert.Equal(new byte[] { 9 }, ret.addressBookFileData);
            }
        }
    }
}
