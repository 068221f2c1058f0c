// Job 14: friends (list with lobby status), party invite, social requests and inbox, player report.
using System.Collections.Generic;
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

    [Fact]
    public void Inbox_ShowsRequestsFromApi_AcceptAnswersAndRemovesRow()
    {
        MetaScene.Reset();
        Messenger<string, ResponseDelegate>.AddListener(MetaScene.Api, "EndAPI:GetSocialRequests", (ref string b, ref ResponseDelegate cb) =>
            cb(new GetSocialRequestsResponse { success = true, SocialRequests = new[] {
                new SocialRequest { requestID = "r1", from = "p1", title = "A gift", message = "m", type = Constants.SocialRequestType.gift, data = "{}" } } }));
        var answers = MetaScene.Record<string, QuavaVoAPI.SocialRequestAction, ResponseDelegate>("EndAPI:AcceptSocialRequest");
        var closed = MetaScene.Record(MsgKeys.CloseInbox);
        InboxItemThumbnail rowPrefab = null;
        PlayerLoop.MakePrefab("row", go =>
        {
            go.AddComponent<UIListItemContainer>();
            rowPrefab = go.AddComponent<InboxItemThumbnail>();
            rowPrefab.m_Title = MetaScene.Add<SpriteText>("title", go);
            rowPrefab.m_AcceptButton = MetaScene.Add<UIButton>("accept", go);
        });
        GameObject go2 = MetaScene.Asleep("inbox");
        var inbox = go2.AddComponent<PanelInbox>();
        inbox.m_AskRequestOptionID = 0;
        inbox.m_InboxScrollList = MetaScene.Add<UIScrollList>("scroll", go2);
        inbox.m_ItemGeneric = rowPrefab;
        // Inbox requests are answered where they come from the Facebook SDK (mobile).
        object platform = MetaScene.Static(typeof(PlatformExtraInfo), "s_PlatformOverride", PlatformExtraInfo.Platform.ANDROID);
        MetaScene.Wake(go2);
        UnityEngine.PlayerLoop.RunFrames(1);   // the first fetch is invoked at once

        var row = inbox.m_InboxScrollList.GetItem(0).gameObject.GetComponent<InboxItemThumbnail>();
        Assert.Equal("A gift", row.m_Title.Text);
        MetaScene.Tap(row.m_AcceptButton);
        MetaScene.Static(typeof(PlatformExtraInfo), "s_PlatformOverride", platform);
        Assert.Equal(("r1", QuavaVoAPI.SocialRequestAction.Accept), (answers[0].Item1, answers[0].Item2));
        Assert.Equal(0, inbox.m_InboxScrollList.Count);
        Assert.Single(closed);
    }

    [Fact]
    public void PlayerReport_NeedsAReason_ThenSendsReportOnPlayer()
    {
        MetaScene.Reset();
        var reports = MetaScene.Record<PlayerReportData>("EndAPI:PlayerReport");
        UIComboBoxEntry entryPrefab = PlayerLoop.MakePrefab("entry", go => MetaScene.Add<SpriteText>("t", go)).AddComponent<UIComboBoxEntry>();
        entryPrefab.m_SelectMessage = "PlayerReportSubtypeEntrySelected";
        GameObject go2 = MetaScene.Asleep("report");
        var report = go2.AddComponent<PanelPlayerReport>();
        report.m_ReportType = PanelPlayerReport.ReportType.REPORT_PLAYER;
        report.m_SubtypeValues = new[] { "Cheating", "Abuse" };
        report.m_SubtypeDropdownValues = new PanelPlayerReport.DropdownValues { m_DropdownSelectionText = MetaScene.Add<SpriteText>("sel", go2),
            m_DropdownEntryPrefab = entryPrefab, m_DropdownParent = new GameObject("entries"), m_DropdownPanelManager = MetaScene.Add<UIPanelManager>("dd", go2) };
        UIButton send = MetaScene.Button(report, "PlayerReport_Send", go2);
        var reportButton = MetaScene.Add<ButtonReportPlayer>("reportBob");
        reportButton.SetAccountInfo(42, "Bob");
        MetaScene.Wake(go2);

        reportButton.SendMessage("OnPressed");
        MetaScene.Tap(send);
        Assert.Empty(reports);
        report.m_SubtypeDropdownValues.m_DropdownParent.GetComponentsInChildren<UIComboBoxEntry>()[1].SendMessage("OnSelect");
        Assert.Equal("Abuse", report.m_SubtypeDropdownValues.m_DropdownSelectionText.Text);
        MetaScene.Tap(send);
        Assert.Equal((42L, (byte)1, (short)1), (reports[0].ReportedEndAccountID, reports[0].Type, reports[0].Subtype));
    }
}
