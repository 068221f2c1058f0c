// Through the start's scenes: an account the backend marks developer gets the map vote panel on entering a queue; the
// map row it taps becomes its preference, the room's map, and the zone the game server loads.
using Xunit;

[Collection("Engine")]
public class MapChoiceTests
{
    [Fact]
    public void ADeveloper_TapsAMapInTheVotePanel_AndTheGameServerLoadsThatZone()
    {
        using (var host = new RunHost("--developer", "4242"))
        {
            host.Start("lobby");
            host.Start("server");
            RunWorld dev = host.Start("client", 4242);
            Assert.True(host.Press("MainMenu.ConfirmedTeamWithAICoop", dev));
            Assert.True(host.Press("MapRow(Clone).Tap", dev));   // the first row: zone 1320, Zone-MOBA-3v3
            Assert.True(host.Press("MainMenu.OnReady", dev));
            Assert.True(host.UntilLogged("Received LoadZone request from Lobby ("));
            Assert.Contains("Received LoadZone request from Lobby (Zone-MOBA-3v3)", host.Log);
            Assert.Contains("(Map ID of Room: 1320)", host.Log);
        }
    }
}
