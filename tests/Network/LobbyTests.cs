// Jobs 19 and 20 (their job tests go through the start's roles: CharacterSelectTests, OnlineSessionTests): the client and the
// lobby server over a loopback P2P link in one process: a second login, refused and changed pre-room picks.
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;
using Info = NetworkLobby_Client.PlayerInfo;
using MatchTypes = NetworkLobbyBase.MatchTypes;

[Collection("Engine")]
public class NetLobbyTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static bool Ask(string key)
    {
        bool answer = false;
        Messenger<bool>.BroadcastToAllListeners(key, ref answer);
        return answer;
    }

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

    [Fact]
    public void PreRoomPicks_RefuseUnknownAndLockedShips_AndAChangedPickUnreadies()
    {
        var api = NetScene.World();
        api.Options[102].AutoSet = false;
        int port = NetScene.FreePort();
        var lobby = NetScene.Lobby(port, false);
        NetScene.Client(port, true);
        var updates = new System.Collections.Generic.List<(int SelectedShip, bool Ready)>();
        Messenger<Info>.AddListener(NetScene.Keep("ear"), "LobbyPlayerUpdated", (ref Info i) => updates.Add((i.SelectedShip, i.Ready)));
        var menus = NetScene.Hear<MainMenuManager.Menu>("DisplayMenu");
        Assert.True(NetScene.Until(() => Ask("IsConnectedToLobby")));
        NetScene.Say("RequestJoinPreRoom", MatchTypes.PVP);
        Assert.True(NetScene.Until(() => menus.Contains(MainMenuManager.Menu.CharacterSelect)));

        NetScene.Say("SetLobbyShipType", 5);
        NetScene.Say("SetLobbyShipType", 2);
        NetScene.Say("SetLobbyShipType", 1);
        Assert.True(NetScene.Until(() => updates.Any(u => u.SelectedShip == 1)));
        Assert.DoesNotContain(updates, u => u.SelectedShip == 5 || u.SelectedShip == 2);

        NetScene.Say("SetReadyForMatch", true);
        NetScene.Say("SetLobbyShipType", 0);
        System.Threading.Thread.Sleep(50);
        Assert.True(NetScene.Until(() => updates.Last().SelectedShip == 0 && updates.Any(u => u.Ready)));
        NetScene.Run(90);
        Assert.False(updates.Last().Ready);
        Assert.Equal(1, Count(lobby, "m_ClientsInPreRoom"));
        Assert.False(Ask("GetIsInQueue"));
    }
}
