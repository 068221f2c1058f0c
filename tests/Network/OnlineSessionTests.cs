// Job 25 through the start's scenes: two clients queue for a co-op match against bots; the lobby fills the room with bots,
// the game server hosts all ten, the ship one client flies moves on the other client's screen, and both see the match end.
using Xunit;

[Collection("Engine")]
public class OnlineSessionTests
{
    [Fact]
    public void TwoClients_InACoopRoomFilledWithBots_SeeEachOtherMove()
    {
        using (var host = new RunHost())
        {
            host.Start("lobby");
            RunWorld server = host.Start("server");
            RunWorld a = host.Start("client", 4242), b = host.Start("client", 4343);
            Assert.True(host.Press("MainMenu.ConfirmedTeamWithAICoop", a, b));
            Assert.True(host.Press("MainMenu.OnReady", a, b));
            Assert.True(host.Until(() => (int)server.Call("Players") == 10 && (long)a.Call("FlyMine", 0f) != 0 && (long)b.Call("FlyMine", 0f) != 0));

            long mine = (long)a.Call("FlyMine", 0f);
            float start = (float)b.Call("ShipX", mine);
            Assert.True(host.Until(() => { a.Call("FlyMine", 0.5f); return (float)b.Call("ShipX", mine) > start + 10f; }, 600));

            a.Call("Say", "InitiateConcede");
            Assert.True(host.Until(() => host.Count("[panel] PanelConcede") == 2));
            Assert.True((bool)b.Call("Press", "PanelConcede.OnVoteAccept"));   // the team's majority surrenders: each client shows its defeat
            Assert.True(host.Until(() => host.Count("[panel] PanelDefeat") == 2));
        }
    }
}
