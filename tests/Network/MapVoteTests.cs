// Job 23 (its job test: MapChoiceTests): the lobby's choice of a room's map from the players' preferences.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class NetMapVoteTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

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
