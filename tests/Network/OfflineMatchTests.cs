// Job 22: an offline match against bots, from the offline queue through character select to the zone load.
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;
using Info = NetworkLobby_Client.PlayerInfo;

[Collection("Engine")]
public class NetOfflineMatchTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    [Fact]
    public void OfflineQueue_CharacterSelect_BeginMatch_FillsBotsAndRunsTheZone()
    {
        NetScene.World();
        var loaded = false;
        UnityEngine.PlayerLoop.RegisterScene("Zone-MOBA", () => { loaded = true; new GameObject("match").AddComponent<OfflineNetworkObject>(); });
        new GameObject("loader").AddComponent<SceneLoadHelper>();
        NetScene.Client(4520, false);
        var menus = NetScene.Hear<MainMenuManager.Menu>("DisplayMenu");
        var updates = NetScene.Hear<Info>("LobbyPlayerUpdated");
        UnityEngine.PlayerLoop.RunFrames(1);

        Messenger.BroadcastToAllListeners("RequestJoinOfflineQueue");
        Assert.True(OfflineManager.IsOfflineMode());
        Assert.Contains(MainMenuManager.Menu.CharacterSelect, menus);

        NetScene.Say("SetLobbyShipType", 1);
        Assert.Equal(1, updates.Last().SelectedShip);
        Messenger.BroadcastToAllListeners("BeginOfflineMatchImmediate");
        Assert.True(NetScene.Until(() => loaded, 300));

        var players = NetworkLobby_Client.sm_OfflinePlayerList.Values.ToList();
        Assert.Equal(10, players.Count);
        Assert.Equal(9, players.Count(p => p.ID < 0));
        Assert.Equal(5, players.Count(p => p.Team == 0));
        Assert.All(players.GroupBy(p => p.Team), team => Assert.Equal(team.Count(), team.Select(p => p.SelectedShip).Distinct().Count()));
        ArrayList nodes = null;
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref nodes);
        Assert.Same(NetScene.LocalNode(), nodes[0]);
    }

    [Fact]
    public void BasicTutorial_StartsOnReady_WithoutBots_And3v3ZonesFillThreeASide()
    {
        NetScene.World();
        NetScene.Client(4520, false);
        var scenes = NetScene.HearSceneLoads();
        Messenger.BroadcastToAllListeners("LoadTutorial");
        NetScene.Say("SetReadyForMatch", true);
        UnityEngine.PlayerLoop.RunFrames(2);
        Assert.Equal(new[] { PlatformExtraInfo.IsMobile(true) ? "Zone-MOBA-3v3_Tutorial" : "Zone-Tutorial" }, scenes);
        Assert.Single(NetworkLobby_Client.sm_OfflinePlayerList);

        NetScene.World();
        NetScene.Client(4520, false).m_SinglePlayerZoneName = "Zone-MOBA-3v3";
        scenes = NetScene.HearSceneLoads();
        Messenger.BroadcastToAllListeners("RequestJoinOfflineQueue");
        Messenger.BroadcastToAllListeners("BeginOfflineMatchImmediate");
        UnityEngine.PlayerLoop.RunFrames(2);
        Assert.Equal(new[] { "Zone-MOBA-3v3" }, scenes);
        Assert.Equal(6, NetworkLobby_Client.sm_OfflinePlayerList.Count);
    }
}
