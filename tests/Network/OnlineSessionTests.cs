// Through the start's scenes: two clients queue for a co-op match against bots; the lobby fills the room with bots,
// the game server hosts all ten, the ship one client flies moves on the other client's screen, the other's idle ship stays in its base,
// dies and comes back, both see the match end, and no role logs an exception; a bot's deposit beyond a short's range reaches a client whole.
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

            long idle = (long)b.Call("FlyMine", 0f);   // the other client's player stays idle: its ship stays in its base, even with enemies near
            float home = (float)b.Call("ShipX", idle);
            host.Until(() => false, 600);
            Assert.InRange((float)b.Call("ShipX", idle), home - 50f, home + 50f);
            server.Call("Hit", idle);   // its death, then its ship back after the respawn time
            Assert.True(host.Until(() => float.IsNaN((float)b.Call("ShipX", idle))));
            Assert.True(host.Until(() => !float.IsNaN((float)b.Call("ShipX", idle)), 900));

            a.Call("Say", "InitiateConcede");
            Assert.True(host.Until(() => host.Count("[panel] PanelConcede") == 2));
            Assert.True((bool)b.Call("Press", "PanelConcede.OnVoteAccept"));   // the team's majority surrenders: each client shows its defeat
            Assert.True(host.Until(() => host.Count("[panel] PanelDefeat") == 2));
            Assert.DoesNotContain("Exception", host.Log);   // none on the game server (the HUD it loads too) or the clients through the match
        }
    }

    [Fact]
    public void ABotsDepositAboveAShortsRange_ReachesTheClientWhole()
    {
        using (var host = new RunHost())
        {
            RunWorld client = host.Coop(out RunWorld server);
            Assert.True(host.Press("MainMenu.OnReady", client));
            long bot = 0;
            Assert.True(host.Until(() => (bot = (long)client.Call("MateBot")) != 0));
            // 1000 + 2000 + ... + 32000 gold deposited: level 7, whose depot holds 64000; then 33000 more deposited
            server.Call("SetDeposited", bot, 63000 + 33000);
            Assert.Equal(33000, (int)server.Call("Deposited", bot));
            Assert.True(host.Until(() => { client.Call("MateBot"); return (int)client.Call("Deposited", bot) >= 33000; }, 600), "client sees " + client.Call("Deposited", bot));
        }
    }
}
