// Job 19 through the start's scenes: a client's character select sends its picks to the lobby server, which takes an owned
// ship, refuses an unowned one once, and in the room settles the avatar with at most one refusal (no resend loop).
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
            Assert.True(host.Count("Unable To Select Avatar") <= 1);
        }
    }
}
