// Jobs 20 and 21: a game server logs in to the lobby, the lobby forms a room for a queued client, the server loads the
// zone the lobby names, acknowledges, and the lobby sends the client to the match.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using MatchTypes = NetworkLobbyBase.MatchTypes;

[Collection("Engine")]
public class NetGameServerTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static int Count(object lobby, string list) => NetScene.Field<IDictionary>(lobby, list).Count;

    [Fact]
    public void GameServer_Registers_LoadsTheLobbysZone_AndTheClientIsSentToIt()
    {
        NetScene.World();
        int port = NetScene.FreePort(), gamePort = NetScene.FreePort();
        var lobby = NetScene.Lobby(port, true);
        lobby.m_ServerToken = "s3cret";
        foreach (string zone in new[] { "Zone-MOBA", "Zone-Arena" }) UnityEngine.PlayerLoop.RegisterScene(zone, () => NetScene.Zone(gamePort));
        NetScene.GameServer(port, "s3cret");
        Assert.True(NetScene.Until(() => Count(lobby, "m_EmptyServerList") == 1));

        NetScene.Client(port, true);
        var scenes = NetScene.HearSceneLoads();
        Assert.True(NetScene.Until(() => { bool c = false; Messenger<bool>.BroadcastToAllListeners("IsConnectedToLobby", ref c); return c; }));
        NetScene.Say("RequestJoinQueue", MatchTypes.PVP);

        Assert.True(NetScene.Until(() => scenes.Count > 0, 1500));
        Assert.Equal(Application.loadedLevelName, scenes[0]);
        Assert.True(uLink.Network.isServer);
        Assert.Equal(gamePort, uLink.Network.listenPort);
        Assert.Equal(1, Count(lobby, "m_ActiveServerList"));
        Assert.Equal(1, NetworkObject.sm_Self.m_PlayerList.Count);
    }

    [Fact]
    public void AGameServerWithTheWrongToken_IsNotRegistered_SoNoRoomForms()
    {
        NetScene.World();
        int port = NetScene.FreePort();
        var lobby = NetScene.Lobby(port, true);
        lobby.m_ServerToken = "s3cret";
        NetScene.GameServer(port, "guess");
        NetScene.Client(port, true);
        var maps = NetScene.Hear<int>("NextMapUpdated");
        Assert.True(NetScene.Until(() => { bool c = false; Messenger<bool>.BroadcastToAllListeners("IsConnectedToLobby", ref c); return c; }));
        NetScene.Say("RequestJoinQueue", MatchTypes.PVP);
        Assert.True(NetScene.Until(() => Count(lobby, "m_QueuedClientList") == 1));
        NetScene.Run(420);
        Assert.Equal(0, Count(lobby, "m_EmptyServerList"));
        Assert.Equal(1, Count(lobby, "m_QueuedClientList"));
        Assert.Empty(maps);
    }
}
