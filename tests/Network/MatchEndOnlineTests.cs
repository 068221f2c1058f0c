// Job 35 online, through the start's scenes: the match ends (the team concedes) and the client shows its defeat panel; once the
// game server has saved the match the panel's Continue leads on, straight to the scoreboard (a loss under a minute has no reward to choose).
using Xunit;

[Collection("Engine")]
public class MatchEndOnlineTests
{
    [Fact]
    public void AConcededMatch_ShowsTheDefeatPanel_ThenTheScoreboardOnceSaved()
    {
        using (var host = new RunHost())
        {
            host.Start("lobby");
            host.Start("server");
            RunWorld client = host.Start("client", 4242);
            Assert.True(host.Press("MainMenu.ConfirmedTeamWithAICoop", client));
            Assert.True(host.Press("MainMenu.OnReady", client));
            Assert.True(host.Until(() => (long)client.Call("FlyMine", 0f) != 0));

            client.Call("Say", "InitiateConcede");
            Assert.True(host.UntilLogged("[panel] PanelDefeat"));
            Assert.True(host.UntilLogged("Received Save To Save"));   // the panel's Continue shows
            Assert.True((bool)client.Call("Press", "PanelDefeat.OnDisplayMatchEndScoreboard"));
            Assert.True(host.UntilLogged("[panel] PanelScoreboard"));
            Assert.DoesNotContain("[panel] PanelRewardSelect", host.Log);
        }
    }
}
