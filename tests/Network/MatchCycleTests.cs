// Through the start's scenes: the game server's creep lanes send their first wave; the client's HUD follows its own ship (the hull's
// upgrade key spends a point; its score is the game server's); a client that leaves a running match (the options' exit, the leaver menu) rejoins it from the menu; the match ends (the team
// concedes: the client shows its defeat panel, whose Continue, once the game server has saved the match, leads straight to the scoreboard),
// the game server saves it to the backend (its player's award, Fully operational, unlocked on the account that day, its crystals paid once) and quits, and the fresh
// game server the host starts logs in to the lobby.
using System.Linq;
using System.Text.Json;
using Xunit;

[Collection("Engine")]
public class MatchCycleTests
{
    [Fact]
    public void ALeaverRejoins_TheEndedMatchIsSaved_ItsDefeatLeadsToTheScoreboard_AndARestartedGameServerLogsIn()
    {
        using (var host = new RunHost("--developer", "4242"))
        {
            System.DateTime day = System.DateTime.UtcNow.Date;   // the award is saved after this (a run across midnight UTC: this day or the next)
            RunWorld client = host.Coop(out RunWorld server);
            Assert.True(host.Press("MainMenu.OnReady", client));
            Assert.True(host.Until(() => (long)client.Call("FlyMine", 0f) != 0));
            Assert.True(host.Until(() => (int)client.Call("Creeps") > 0));   // the lanes' first wave, 5 s after the first player connected, seen by the client
            foreach (string press in new[] { "ChatInput.OnChatButtonClicked", "type:/level" })   // a developer's level up at the game server: an upgrade point
            {
                Assert.True(host.Until(() => (bool)client.Call("Press", press)), press);
                host.Until(() => false, 60);   // a press a second, as the start's
            }
            Assert.True(host.UntilLogged("GM Command (/level)"));
            // the hull's upgrade key: the HUD knows its own player and spends the point once it has come
            Assert.True(host.Until(() => (bool)client.Call("Press", "key:Alpha3") && ((string)client.Call("Hud")).Contains("hull 1")));
            // the HUD's score is the one the game server's stats carry (a multiplayer match's): its player's death there costs score
            long me = (long)client.Call("FlyMine", 0f);
            server.Call("Hit", me);
            int score = (int)server.Call("Score", me);
            Assert.NotEqual(0, score);
            Assert.True(host.Until(() => ((string)client.Call("Hud")).Contains(" score " + score + " ")));

            foreach (string press in new[] { "ButtonOptions.OnPress", "Quit.Tap", "Leave.Tap" })   // online the options' exit asks: the leaver menu's Leave
                Assert.True(host.Until(() => (bool)client.Call("Press", press)), press);
            Assert.True(host.UntilLogged("Leaving Match - Loading Main Menu"));
            Assert.True(host.Press("MainMenu.ConfirmedTeamWithAICoop", client));
            Assert.True(host.UntilLogged("Received 'Existing Match' From Lobby"));
            Assert.True(host.Press("MessageBox_YesNo.OnAccept", client));   // the box's Rejoin
            Assert.True(host.Until(() => host.Count("Match Has Started (IP") == 2 && (long)client.Call("FlyMine", 0f) != 0));

            client.Call("Say", "InitiateConcede");   // the client's end panel by its team (PanelDefeat): the online session test
            Assert.True(host.UntilLogged("Received Save To Save"));   // the panel's Continue shows
            Assert.True((bool)client.Call("Press", "PanelDefeat.OnDisplayMatchEndScoreboard"));
            Assert.True(host.UntilLogged("[panel] PanelScoreboard"));   // a loss under a minute: no reward to choose
            Assert.DoesNotContain("[panel] PanelRewardSelect", host.Log);
            Assert.True(host.UntilLogged("/metrics/dragon/savematch -> ok"));
            Assert.True(host.Until(() => (bool)server.Call("Quit"), 1200));
            using (var http = new System.Net.Http.HttpClient())   // the game server's save of its player's options keeps the award (Fully operational, option 46), dated by the save
            {
                JsonElement award = JsonDocument.Parse(http.GetStringAsync(host.Api + "games/dragon/playerachievements?ID=" + me).Result).RootElement
                    .GetProperty("Achievements").EnumerateArray().First(a => a.GetProperty("OptionID").GetInt32() == 46);
                Assert.True(award.GetProperty("IsUnlocked").GetBoolean());
                Assert.Contains(award.GetProperty("DateObtained").GetDateTime().Date, new[] { day, System.DateTime.UtcNow.Date });
                // and pays its 25 crystals once (a new account has none): a second save of it pays nothing
                System.Func<double> igc = () => JsonDocument.Parse(http.GetStringAsync(host.Api + "account?ID=" + me).Result).RootElement.GetProperty("UserInfo").GetProperty("IgcBalance").GetDouble();
                Assert.Equal(25, igc());
                http.GetStringAsync(host.Api + "account/saveoptions?agent=Server&ID=" + me + "&UserOptions=" + System.Uri.EscapeDataString("[{\"OptionID\":46,\"Count\":1,\"Unlocked\":true}]")).Wait();
                Assert.Equal(25, igc());
            }
            host.Start("server");
            Assert.True(host.Until(() => host.Count("Received Server Verification Info") == 2));
        }
    }
}
