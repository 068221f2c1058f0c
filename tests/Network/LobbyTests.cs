// Beside CharacterSelectTests and OnlineSessionTests (which go through the start's roles): the client and the
// lobby server over a loopback P2P link in one process: a second login.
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
}
