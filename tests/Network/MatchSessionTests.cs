// Beside OnlineSessionTests: a login the lobby did not announce is refused.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class NetMatchSessionTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static List<PanelLoading.Parameters> Join(NetOtherWorld server, int gamePort, string token)
    {
        NetScene.World(7);
        JavaScriptCommunicator.m_UserInfo.Token = token;
        var loading = NetScene.Hear<PanelLoading.Parameters>("UpdateLoadingShip");
        NetworkObject.SetServerIPandPort("127.0.0.1", gamePort);
        NetScene.Zone(0);
        return loading;
    }

    static bool Pump(NetOtherWorld server, System.Func<bool> cond, int frames = 400)
    {
        // The server lives in its own world, so it gets one frame per client frame.
        return NetScene.Until(() => { server.Call("Frame"); return cond(); }, frames);
    }

    [Fact]
    public void ALoginTheLobbyDidNotAnnounce_IsDropped_AndTheClientReturnsToTheMenu()
    {
        int gamePort = NetScene.FreePort();
        using (var server = new NetOtherWorld())
        {
            // The server is given "tok7" and the client logs in with "forged", so this login was
            // never announced.
            server.Call("Start", gamePort, 7L, "tok7", 1);
            // The client joins only once the server reports Paused.
            Assert.True(Pump(server, () => (bool)server.Call("Paused")));
            var loading = Join(server, gamePort, "forged");
            BootScenes.Register(new BootScenes.Options());   // the run/ menu scene the client returns to
            // Connected first, then dropped, so the refusal comes after a real connection rather
            // than from a failed connect.
            Assert.True(Pump(server, () => uLink.Network.isClient));
            Assert.True(Pump(server, () => Application.loadedLevelName == "UI - Main Menu"));
            Assert.Equal(uLink.NetworkPeerType.Disconnected, uLink.Network.peerType);
            // No ship-loading update means the client never got past the login.
            Assert.Empty(loading);
        }
    }
}
