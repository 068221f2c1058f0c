// Friends (list with lobby status), party invite, social requests and inbox, player report.
using System.Collections.Generic;
using System.Linq;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaSocialTests
{
    static FriendRecord Friend(long id, string platformId, string handle) =>
        new FriendRecord { EndAccountID = id, PlatformUserID = platformId, Handle = handle, IsAppUser = true, IsFriend = true };

    [Fact]
    public void Friends_ListAsksLobbyForStatus_SortsOnlineFirst_AndInvitesToParty()
    {
        MetaScene.Reset();
        var friends = new FriendList { FriendInfo = new List<FriendRecord> { Friend(7, "p1", "Ann"), Friend(0, "p2", "Bob") } };
        Messenger<FriendList>.AddListener(MetaScene.Api, "EndAPI:GetFriends", (ref FriendList f) => f = friends);
        var byAccount = MetaScene.Record<long>("RequestLobbyPlayerStatus");
        var byPlatform = MetaScene.Record<string>("RequestLobbyPlayerStatusByPlatformID");
        var invites = MetaScene.Record<long>("RequestInviteToParty");
        MetaScene.Add<FriendsManager>("friends");
        FriendItem rowPrefab = null;
        GameObject prefab = PlayerLoop.MakePrefab("row", go =>
        {
            go.AddComponent<UIListItemContainer>();
            rowPrefab = go.AddComponent<FriendItem>();
            rowPrefab.m_FriendName = MetaScene.Add<SpriteText>("name", go);
            rowPrefab.m_BtnParty = MetaScene.Add<UIButton>("party", go);
        });
        GameObject listGo = MetaScene.Asleep("list");
        var list = listGo.AddComponent<FriendItemListGenerator>();
        list._ScrollList = MetaScene.Add<UIScrollList>("scroll", listGo);
        list._FriendItemPrefab = rowPrefab;
        MetaScene.Wake(listGo);

        Messenger.BroadcastToAllListeners("EndAPI:LoadFriendsComplete");
        Assert.Equal(2, list._ScrollList.Count);
        UnityEngine.PlayerLoop.RunFrames(11 * 60);   // status is asked every 10 s
        Assert.Equal(new[] { 7L }, byAccount);
        Assert.Equal(new[] { "p2" }, byPlatform);

        // The lobby's answers: Bob is online and free, Ann is offline.
        long id = 7; bool online = false, free = false; string pid = "p1", handle = "Ann";
        Messenger<long, bool, bool, string, string>.BroadcastToAllListeners("LobbyPlayerStatus", ref id, ref online, ref free, ref pid, ref handle);
        id = 9; online = true; free = true; pid = "p2"; handle = "Bobby";
        Messenger<long, bool, bool, string, string>.BroadcastToAllListeners("LobbyPlayerStatus", ref id, ref online, ref free, ref pid, ref handle);
        var top = list._ScrollList.GetItem(0).gameObject.GetComponent<FriendItem>();
        Assert.EndsWith("Bobby", top.m_FriendName.Text);

        MetaScene.Tap(top.m_BtnParty);
        MetaScene.Tap(list._ScrollList.GetItem(1).gameObject.GetComponent<FriendItem>().m_BtnParty);   // offline: no invite
        Assert.Equal(new[] { 9L }, invites);
    }

    // The start program's menu over the backend stand-in: three Steam friends not in the game get the game invite through the web API, the
    // first one without an account yet; on his next start one's inbox shows it and he accepts it there, and the first one's first start shows
    // it too; a player is reported.
    [Fact]
    public void FriendInvite_IsSentShownAndAccepted_ThroughTheWebApi_AndAPlayerIsReported()
    {
        try
        {
            MenuBoot.SignIn(4444);   // Cy and Di have accounts
            MenuBoot.SignIn(4445, sameBackend: true);
            SocialScenes.SteamFriend("4443:Bo", false);   // has never started the game
            SocialScenes.SteamFriend("4444:Cy", false);   // not in the game now: only the game invite lists them
            SocialScenes.SteamFriend("4445:Di", false);
            MenuBoot.SignIn(4242, sameBackend: true);
            var sent = new List<Dictionary<string, string>>();
            Messenger<JavaScriptCommunicator.SocialRequest, Dictionary<string, string>, QuavaVoAPI.SocialRequestSource>.AddListener(new GameObject("ears"), "EndAPI:LogSocialRequest",
                (ref JavaScriptCommunicator.SocialRequest r, ref Dictionary<string, string> to, ref QuavaVoAPI.SocialRequestSource source) => sent.Add(to));
            MenuBoot.Press("MainMenu.RequestFriend");
            MenuBoot.Press("SendSource(Clone).OnListButton");
            MenuBoot.Press("SendSource(Clone).OnListButton");
            MenuBoot.Press("SendSource(Clone).OnListButton");
            MenuBoot.Press("PanelSendRequest.OnSend");
            Assert.Equal(new[] { "4443", "4444", "4445" }, Assert.Single(sent).Keys);
            MenuBoot.RunUntil(() => false, 60);   // the request on its way

            ManagedSteam.SteamFriends.FriendIDs.Clear();
            MenuBoot.SignIn(4444, sameBackend: true);
            MenuBoot.Press("MainMenu.ShowInboxMenu");
            Assert.True(MenuBoot.RunUntil(() => GameObject.Find("InboxRow(Clone)") != null));
            MenuBoot.Press("InboxRow(Clone).OnAcceptButton");
            Assert.True(MenuBoot.RunUntil(() => GameObject.Find("InboxRow(Clone)") == null));
            MenuBoot.SignIn(4443, sameBackend: true);   // his first start: the invite kept for him is in his inbox
            MenuBoot.Press("MainMenu.ShowInboxMenu");
            Assert.True(MenuBoot.RunUntil(() => GameObject.Find("InboxRow(Clone)") != null));

            var reports = new List<PlayerReportData>();
            Messenger<PlayerReportData>.AddListener(new GameObject("ears"), "EndAPI:PlayerReport", (ref PlayerReportData r) => reports.Add(r));
            long id = 1002; string handle = "Bob";
            Messenger<string, long>.BroadcastToAllListeners("OpenPlayerReport", ref handle, ref id);
            MenuBoot.Press("PlayerReport.PlayerReport_Send");   // no reason yet: nothing sent
            MenuBoot.Press("ReasonEntry(Clone).OnSelect");
            MenuBoot.Press("PlayerReport.PlayerReport_Send");
            Assert.Equal((1002L, (byte)1, (short)0), (Assert.Single(reports).ReportedEndAccountID, reports[0].Type, reports[0].Subtype));
        }
        finally
        {
            MenuBoot.Cleanup();
            ManagedSteam.SteamFriends.FriendIDs.Clear();
            ManagedSteam.SteamFriends.PersonaNames.Clear();
            ManagedSteam.SteamFriends.FriendGames.Clear();
        }
    }
}
