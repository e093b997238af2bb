using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Xunit;

public class CommonsSharedTests
{
    [Fact]
    public void L10NFallsBackToEnglishThenToTheKey()
    {
        Assert.Equal("Device", L10N.X("base", "tasklog.target.Device", "ja-JP"));
        Assert.Equal("No region", L10N.X("base:device-count-by-region-panel.no-region", "en-US"));
        Assert.Equal("no.such.key", L10N.X("printer", "no.such.key", "en"));
    }

    [Fact]
    public void AddressRangeFromJsonCoversItsCidrBlock()
    {
        var from = NetUtils.IPv4AddressToLong(IPAddress.Parse("10.0.0.5"));
        var range = JsonConvert.DeserializeObject<AddressRange>("{\"from\":" + from + ",\"to\":-24}");
        Assert.Equal(NetUtils.IPv4AddressToLong(IPAddress.Parse("10.0.0.0")), range.FromAddr);
        Assert.Equal(NetUtils.IPv4AddressToLong(IPAddress.Parse("10.0.0.255")), range.ToAddr);
    }

    [Fact]
    public void IPv4AddressAsLongParsesBackAsTheSameAddress()
    {
        var address = IPAddress.Parse("10.1.2.3");
        var stored = NetUtils.IPv4AddressToLong(address);
        Assert.Equal(167838211L, stored);
        Assert.Equal(address, IPAddress.Parse(stored.ToString()));
        Assert.Equal(address, NetUtils.LongToIPv4Address(stored));
    }

    [Fact]
    public void UpdaterRunsTheStepsFromThePreviousVersionOn()
    {
        var run = new List<string>();
        new Updater(new[]
        {
            new UpdateDef("4.0.0", "4.0.1", () => run.Add("4.0.1")),
            new UpdateDef("4.0.1", "4.1.0", () => run.Add("4.1.0")),
            new UpdateDef("4.1.0", "4.1.1", () => run.Add("4.1.1")),
        }).Update("4.0.1");
        Assert.Equal(new[] { "4.1.0", "4.1.1" }, run);
    }
}
