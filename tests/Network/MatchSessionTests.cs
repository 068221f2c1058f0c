// Job 25 (its job test: OnlineSessionTests): a login the lobby did not announce is refused; a leaving player confirms in the
// leaver menu.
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
        return NetScene.Until(() => { server.Call("Frame"); return cond(); }, frames);
    }

    [Fact]
    public void ALoginTheLobbyDidNotAnnounce_IsDropped_AndTheClientReturnsToTheMenu()
    {
        int gamePort = NetScene.FreePort();
        using (var server = new NetOtherWorld())
        {
            server.Call("Start", gamePort, 7L, "tok7", 1);
            Assert.True(Pump(server, () => (bool)server.Call("Paused")));
            var loading = Join(server, gamePort, "forged");
            bool inMenu = false;
            UnityEngine.PlayerLoop.RegisterScene("UI - Main Menu", () => inMenu = true);
            Assert.True(Pump(server, () => uLink.Network.isClient));
            Assert.True(Pump(server, () => inMenu));
            Assert.Equal(uLink.NetworkPeerType.Disconnected, uLink.Network.peerType);
            Assert.Empty(loading);
        }
    }

    [Fact]
    public void ALeavingPlayer_ConfirmsInTheLeaverMenu_AndTheServerSeesItGo()
    {
        int gamePort = NetScene.FreePort();
        using (var server = new NetOtherWorld())
        {
            server.Call("Start", gamePort, 7L, "tok7", 1);
            Assert.True(Pump(server, () => (bool)server.Call("Paused")));
            Join(server, gamePort, "tok7");
            bool inMenu = false;
            UnityEngine.PlayerLoop.RegisterScene("UI - Main Menu", () => inMenu = true);
            Assert.True(Pump(server, () => (bool)server.Call("PlayerConnected", 7L)));

            UIPanel leaverMenu;
            var exit = NetScene.ExitButton(0f, out leaverMenu);
            NetScene.Tap(exit);
            UnityEngine.PlayerLoop.RunFrames(2);
            Assert.True(leaverMenu.gameObject.activeSelf);
            Assert.True(uLink.Network.isClient);
            new GameObject("ban me").AddComponent<UserPressedBanMe>().OnPress();
            Assert.True(Pump(server, () => inMenu && !(bool)server.Call("PlayerConnected", 7L)));
            Assert.False(leaverMenu.gameObject.activeSelf);
            Assert.Equal(uLink.NetworkPeerType.Disconnected, uLink.Network.peerType);
        }
    }
}
