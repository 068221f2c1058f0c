// Job 23: map vote: the map list built from the zone options, a vote that picks the single-player map, and the
// lobby's choice of a room's map from the players' preferences.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class NetMapVoteTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static GameObject Row()
    {
        return UnityEngine.PlayerLoop.MakePrefab("map row", go =>
        {
            go.AddComponent<UIStateToggleBtn>();
            var row = go.AddComponent<MapVoteItemContainer>();
            row.m_DropDownEntry = go.AddComponent<PanelZoneDropdownEntry>();
            row.m_MapImage = go.AddComponent<WebUIImage>();
            row.m_MapTitle = go.AddComponent<SpriteText>();
            row.m_MapDescription = new GameObject("description").AddComponent<SpriteText>();
            row.m_MapDescription.transform.parent = go.transform;
        });
    }

    [Fact]
    public void DeveloperOffline_VotesAMapInThePanel_AndTheMatchLoadsThatZone()
    {
        NetScene.World(dev: true);
        var panel = new GameObject("map vote");
        panel.AddComponent<UIPanel>().deactivateAllOnDismiss = true;
        panel.AddComponent<MapVotePanel>();
        var list = new GameObject("maps");
        list.transform.parent = panel.transform;
        var maps = list.AddComponent<MapVoteScrollList>();
        maps.m_MapVoteScrollList = list.AddComponent<UIScrollList>();
        maps.m_MapVoteContainerPrefab = Row().GetComponent<MapVoteItemContainer>();
        panel.SetActive(false);
        panel.SetActive(true);
        NetScene.Client(4520, false);
        var scenes = NetScene.HearSceneLoads();
        UnityEngine.PlayerLoop.RunFrames(1);
        Assert.Equal(2, maps.m_MapVoteScrollList.Count);

        Messenger.BroadcastToAllListeners("RequestJoinOfflineQueue");
        Assert.True(panel.activeSelf);
        var rows = Enumerable.Range(0, 2).Select(i => ((Component)maps.m_MapVoteScrollList.GetItem(i)).GetComponent<MapVoteItemContainer>()).ToList();
        Assert.Equal(new[] { "zone900", "zone901" }, rows.Select(r => r.m_MapTitle.Text));
        rows[1].GetComponent<UIStateToggleBtn>().OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
        Assert.False(panel.activeSelf);

        Messenger.BroadcastToAllListeners("BeginOfflineMatchImmediate");
        UnityEngine.PlayerLoop.RunFrames(2);
        Assert.Equal(new[] { "Zone-Arena" }, scenes);
    }

    [Fact]
    public void Lobby_KeepsOnlyRealZonesOfAPreference_AndADevelopersPreferenceSetsTheRoomMap()
    {
        var api = NetScene.World(dev: true);
        foreach (int zone in new[] { 902, 903, 904 }) api.Add(zone, "zone", "Zone-" + zone);
        GlobalSettings.SetMapPreferences("555,903,x");
        try
        {
            int port = NetScene.FreePort();
            NetScene.Lobby(port, false);
            NetScene.Client(port, true);
            var maps = NetScene.Hear<int>("NextMapUpdated");
            Assert.True(NetScene.Until(() => { bool c = false; Messenger<bool>.BroadcastToAllListeners("IsConnectedToLobby", ref c); return c; }));
            NetScene.Say("RequestJoinQueue", NetworkLobbyBase.MatchTypes.PVP);
            Assert.True(NetScene.Until(() => maps.Count > 0, 900));
            Assert.Equal(903, maps[0]);
        }
        finally
        {
            GlobalSettings.SetMapPreferences(string.Empty);
        }
    }
}
