// Beside CharacterSelectTests and OnlineSessionTests (which go through the start's roles): the client and the
// lobby server over a loopback P2P link in one process: a second login; through the start's roles, the lobby's used-option notice.
using System.Collections;
using Xunit;

[Collection("Engine")]
public class NetLobbyTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static int Count(object lobby, string list) => NetScene.Field<IDictionary>(lobby, list).Count;

    static bool Connected(NetworkLobby_Client client)
    {
        bool connected = false;
        Messenger<bool>.Broadcast(client.gameObject, "IsConnectedToLobby", ref connected);
        return connected;
    }

    [Fact]
    public void ASecondLoginOfTheSameAccount_DropsTheFirst_WhichStaysOff()
    {
        NetScene.World();
        int port = NetScene.FreePort();
        var lobby = NetScene.Lobby(port, false);
        var first = NetScene.Client(port, true);
        Assert.True(NetScene.Until(() => Connected(first) && Count(lobby, "m_IdleClientList") == 1));
        var second = NetScene.Client(port, true);
        Assert.True(NetScene.Until(() => Connected(second) && !Connected(first)));
        NetScene.Run(120);
        Assert.False(Connected(first));
        Assert.True(Connected(second));
        Assert.Equal(1, Count(lobby, "m_IdleClientList"));
    }

    // Through the start's roles: an ore forged through the lobby, whose notice of the used option reaches the client: the notice's
    // update goes to the panels, the count the client's web API keeps is left to that API (as the notice's note means).
    [Fact]
    public void TheLobbysUsedOptionNotice_LeavesTheCachedCountAlone()
    {
        using var host = new RunHost();
        host.Start("lobby");
        RunWorld client = host.Start("client", 4343);
        foreach (string press in new[] { "ButtonDaily.OnPress", "PanelDaily.OnClaim", "MainMenu.OpenShopMenu", "Ember ore.OnBuyIgc", "PurchaseDialog(Clone).OnBuyWithIgc", "ButtonForge.OnPress", "Weapon6.OnForgeGoto" })
            Assert.True(host.Press(press, client), press);
        Assert.True(host.UntilLogged("Received Forge Loadout (6)"));
        Assert.Equal(1, (int)client.Call("OptionCount", 1120));
        Assert.True(host.Until(() => (bool)client.Call("Press", "EmberUnlocked.Forge")));
        Assert.True(host.UntilLogged("/forge/updateforgeloadout -> ok"));
        host.Until(() => false, 120);   // the lobby's UsedOption (1120) is in
        Assert.Equal(1, (int)client.Call("OptionCount", 1120));
    }
}
