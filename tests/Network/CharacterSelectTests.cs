// Through the start's scenes: a client's character select sends its picks to the lobby server, which takes an owned
// ship, refuses an unowned one once, and in the room settles the avatar after one refusal (no resend loop); with the match's leaver panel,
// its leave during team setup asks first: stay keeps the player in, leave bans the player's own account for the next login.
using Xunit;

[Collection("Engine")]
public class CharacterSelectTests
{
    [Fact]
    public void CharacterSelect_SendsPicks_TheLobbyTakesOwnedOnes_AndRefusesOthersOnce()
    {
        using (var host = new RunHost())
        {
            RunWorld client = host.Coop(out _);
            Assert.True(host.Press("Ship1301.OnShipSelected", client));   // a free ship: registry index 2
            Assert.True(host.UntilLogged(") Selected Ship 2"));
            client.Call("SayInt", "SetLobbyShipType", 3);      // the store's ship 1302, not owned
            Assert.True(host.UntilLogged("Unable To Select Ship"));
            Assert.True(host.Press("MainMenu.OnReady", client));
            Assert.True(host.UntilLogged(") Selected Avatar 0"));
            host.Until(() => false, 120);
            Assert.Equal(1, host.Count("Unable To Select Ship"));
            Assert.Equal(1, host.Count("Unable To Select Avatar"));   // a new player's room asks for no avatar (-1): refused once, it falls back to 0
            Assert.Contains(") Selected Avatar 0", host.Log.Substring(host.Log.IndexOf("Unable To Select Avatar")));
        }
    }

    [Fact]
    public void LeavingTeamSetup_AsksFirst_StayKeepsThePlayerIn_LeaveBansTheNextLogin()
    {
        using (var host = new RunHost())
        {
            RunWorld client = host.Coop(out _);
            Assert.True(host.Press("LeaveRoom.Tap", client));
            Assert.True(host.UntilLogged("[panel] PanelLeaver"));
            Assert.True(host.Press("Stay.Tap", client));
            Assert.True(host.Press("LeaveRoom.Tap", client));
            Assert.Equal(0, host.Count("Left Queue"));
            Assert.True(host.Press("Leave.Tap", client));
            Assert.True(host.UntilLogged(") Left Queue"));
            Assert.True(host.UntilLogged("/account/AddDisciplineLog -> ok"));
            RunWorld next = host.Start("client", 4242);
            Assert.True(host.UntilLogged("Received 'Banned' From Lobby"));
            Assert.True(host.UntilLogged("Message box MessageBox_YesNo: You have been banned for 5 minutes for leaving during team setup."));
            Assert.True(host.Press("MainMenu.ConfirmedTeamWithAICoop", next));   // queueing is refused: the ban keeps the client off the lobby
            Assert.True(host.UntilLogged("There is no connection with the server"));
        }
    }
}
