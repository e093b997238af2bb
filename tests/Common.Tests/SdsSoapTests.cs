using System.Collections.Generic;
using Selnevel.BRIDEMEX.Protocol.Config.Sds.Proxy;
using Stubs.AbmDevice;
using Xunit;

// Service lookup through Selnevel.BRIDEMEX.Protocol.Config.Sds's SDS inquiry client against the stand-in service directory: the two
// calls SdsClient makes (find_service by name, then get_serviceDetail by key).
public class SdsSoapTests
{
    [Fact]
    public void FindServiceThenDetail_GivesTheServicesAccessPoint()
    {
        var services = new Dictionary<string, string>
        {
            { "ImportAddressBook", "http://127.0.0.1:8000/active/ImportAddressBook" },
            { "ExportAddressBook", "http://127.0.0.1:8000/active/ExportAddressBook" },
        };
        using (var device = new SdsDeviceService(services))
        using (var inquire = new InquireSoap { Url = device.Url + "active/sds.actv" })
        {
            serviceList list = inquire.find_service(new find_service { name = new[] { new name { Value = "ExportAddressBook" } }, generic = "2.0", maxRows = 1000, maxRowsSpecified = true });
            Assert.Equal("ExportAddressBook", Assert.Single(list.serviceInfos).name[0].Value);

            serviceDetail detail = inquire.get_serviceDetail(new get_serviceDetail { generic = "2.0", serviceKey = new[] { list.serviceInfos[0].serviceKey } });
            Assert.Equal("http://127.0.0.1:8000/active/ExportAddressBook", ((accessPoint)detail.businessService[0].bindingTemplates[0].Item).Value);
        }
    }
}
