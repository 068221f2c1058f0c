// Job 25: the online match session: the client's zone connects to the match server the lobby named, passes the
// version check, logs in with its lobby token and is told its loading team; a login the lobby did not announce is refused.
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
    public void Client_ConnectsToTheNamedServer_LogsInWithItsToken_AndLoadsOnItsTeam()
    {
        int gamePort = NetScene.FreePort();
        using (var server = new NetOtherWorld())
        {
            server.Call("Start", gamePort, 7L, "tok7", 1);
            Assert.True(Pump(server, () => (bool)server.Call("Paused")));
            var loading = Join(server, gamePort, "tok7");
            Assert.True(Pump(server, () => loading.Exists(p => p.curStatus == PanelLoading.LoadingStatus.READY)));
            Assert.True(uLink.Network.isClient);
            Assert.Equal("pilot7", loading[loading.Count - 1].name);
            Assert.Equal(0, loading[loading.Count - 1].team);
            Assert.Equal(1, NetScene.Field<int>(NetworkObject.sm_Self, "m_LoadingTeam"));
            Assert.True(Pump(server, () => server.Call("Ship", 7L) != null));
            Assert.True(Pump(server, () => NetworkObject.sm_Self.GetPlayerNodeFromUserID(7)?.m_SpawnedObject?.m_ShipInstance != null));
            var mine = NetworkObject.sm_Self.GetPlayerNodeFromUserID(7);
            Assert.True(mine.m_IsMe);
            Assert.Equal(server.Call("Ship", 7L), mine.m_SpawnedObject.m_ShipInstance.name + "/" + mine.m_SpawnedObject.m_NView.viewID.id);
        }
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

    [Fact]
    public void ASurrenderVote_PassedByTheTeam_EndsTheMatchAsItsLoss()
    {
        int gamePort = NetScene.FreePort();
        using (var server = new NetOtherWorld())
        {
            server.Call("Start", gamePort, 7L, "tok7", 1);
            Assert.True(Pump(server, () => (bool)server.Call("Paused")));
            Join(server, gamePort, "tok7");
            Assert.True(Pump(server, () => (bool)server.Call("PlayerConnected", 7L)));
            Assert.True(Pump(server, () => NetworkObject.sm_Self.GetPlayerNodeFromUserID(7)?.m_IsMe == true));
            var started = NetScene.Hear<bool>("ConcedeInitiated");
            var finished = new List<(bool ours, bool passed)>();
            Messenger<bool, bool>.AddListener(NetScene.Keep("ear"), "ConcedeFinish", (ref bool ours, ref bool passed) => finished.Add((ours, passed)));
            var winners = new List<int>();
            Messenger<int, string, string>.AddListener(NetScene.Keep("ear"), MsgKeys.DisplayVictoryOrDefeat, (ref int team, ref string s, ref string data) => winners.Add(team));

            Messenger.BroadcastToAllListeners("InitiateConcede");
            Assert.True(Pump(server, () => winners.Count > 0));
            Assert.Equal(new[] { true }, started);
            Assert.Equal(new[] { (true, true) }, finished);
            Assert.Equal(new[] { 0 }, winners);
        }
    }
}
