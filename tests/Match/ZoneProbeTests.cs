using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class ZoneProbeTests
{
    readonly ITestOutputHelper o;
    public ZoneProbeTests(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Probe()
    {
        ZoneMatch.Load();
        foreach (PlayerNode p in ZoneMatch.Players()) o.WriteLine(p.Metrics.Handle + " me=" + p.m_IsMe + " t" + p.Metrics.Team + " ship=" + ZoneMatch.Ship(p));
        foreach (string e in MatchScene.Errors) o.WriteLine(e);
        Assert.NotNull(ZoneMatch.Me);
    }
}
