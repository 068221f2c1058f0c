// Through the start's scenes: a party invite between two clients. The inviter enters the co-op pre-room (the lobby takes
// invites only from there) and presses its Steam friend's row once the lobby shows the friend online; the friend's box asks,
// its accept makes the party, and the friend shares the inviter's pre-room (its ship pick reaches the inviter too).
using System.Text.RegularExpressions;
using Xunit;

[Collection("Engine")]
public class PartyTests
{
    [Fact]
    public void AFriendInvitedFromThePreRoom_SeesTheInvite_Accepts_AndSharesThePreRoom()
    {
        using (var host = new RunHost())
        {
            host.Start("lobby");
            RunWorld ann = host.Start("client", 5001), bee = host.Start("client", 5002);
            ann.Call("Steam", "Ann", "5002:Bee");
            bee.Call("Steam", "Bee", "5001:Ann");
            Assert.True(host.Press("MainMenu.ConfirmedTeamWithAICoop", ann));
            Assert.True(host.Press("MainMenu.ShowTeamMenu", ann));
            Assert.True(host.Press("FriendRow(Clone).OnBtnParty", ann));   // once the lobby's status shows Bee online
            Assert.True(host.UntilLogged("Message box MessageBox_YesNo: Ann has invited you to a team."));
            Assert.True(host.Press("MessageBox_YesNo.OnAccept", bee));
            Assert.True(host.Until(() => Regex.IsMatch(host.Log, @"Party Join' From Lobby: \d+, Bee") && Regex.IsMatch(host.Log, @"Party Join' From Lobby: \d+, Ann")));
            Assert.True(host.Press("Ship1301.OnShipSelected", bee));
            Assert.True(host.Until(() => Regex.Matches(host.Log, @"Bee \(\d+\) Selected Ship 2").Count == 2));   // Bee's client and Ann's
        }
    }
}
