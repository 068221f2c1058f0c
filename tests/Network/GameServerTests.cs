// Beside MapChoiceTests and OnlineSessionTests (which go through the start's roles): a game server with the
// wrong token is not registered.
using System.Collections;
using UnityEngine;
using Xunit;
using MatchTypes = NetworkLobbyBase.MatchTypes;

[Collection("Engine")]
public class NetGameServerTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static int Count(object lobby, string list) => NetScene.Field<IDictionary>(lobby, list).Count;

    [Fact]
    public void AGameServerWithTheWrongToken_IsNotRegistered_SoNoRoomForms()
    {
        NetScene.World();
        int port = NetScene.FreePort();
        var lobby = NetScene.Lobby(port, true);
        // The lobby expects "s3cret" and the game server offers "guess"; this mismatch is the case
        // under test.
        lobby.m_ServerToken = "s3cret";
        NetScene.GameServer(port, "guess");
        NetScene.Client(port, true);
        var maps = NetScene.Hear<int>("NextMapUpdated");
        Assert.True(NetScene.Until(() => { bool c = false; Messenger<bool>.BroadcastToAllListeners("IsConnectedToLobby", ref c); return c; }));
        NetScene.Say("RequestJoinQueue", MatchTypes.PVP);
        // Wait until the join is queued, so the later queue count of 1 shows the player was never
        // taken into a room.
        Assert.True(NetScene.Until(() => Count(lobby, "m_QueuedClientList") == 1));
        // A fixed run rather than Until, because the checks below are that nothing happens: after
        // 420 frames the player is still queued and no empty server was ever listed.
        NetScene.Run(420);
        Assert.Equal(0, Count(lobby, "m_EmptyServerList"));
        Assert.Equal(1, Count(lobby, "m_QueuedClientList"));
        Assert.Empty(maps);
    }
}
