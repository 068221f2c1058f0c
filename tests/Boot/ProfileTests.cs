// Job 9: the player profile: paid rename through the edit panel and the API, match history, leaderboards.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootProfileTests : BootTest
{
    [Fact]
    public void Rename_ThePaidNameChangeIsConfirmedBought_AndTheNewHandleSaved()
    {
        BootScene.Reset();
        using var server = BootScene.SignIn("{\"OptionID\":4426,\"Type\":\"misc\",\"Name\":\"Rename\",\"PcCost\":50}", (path, q, body) =>
            path == "iap/purchase" ? "{\"success\":true,\"UserOptions\":[{\"OptionID\":4426,\"Count\":1,\"Unlocked\":true}]}" :
            path == "account/modify" ? "{\"success\":true,\"UserInfo\":{\"EndAccountID\":42,\"Handle\":\"" + (BootScene.Handle = System.Uri.UnescapeDataString(body.Substring(body.IndexOf("Handle=") + 7).Split('&')[0])) + "\"}}" : null,
            "\"PcBalance\":100");
        var boxes = BootScene.Boxes();
        var pilot = BootScene.Label(null);
        pilot.gameObject.AddComponent<SetPilotName>();
        var panel = new GameObject("LordEdit");
        panel.AddComponent<UIPanel>();
        var edit = panel.AddComponent<PanelLordEdit>();
        edit.m_EditName = new GameObject("name").AddComponent<UITextField>();
        var cont = new GameObject("continue").AddComponent<UIButton>();
        cont.scriptWithMethodToInvoke = edit;
        cont.methodToInvoke = "OnContinue";
        PlayerLoop.RunFrames(1);
        Assert.Equal("Bob", pilot.Text);

        edit.BringIn();
        Assert.Equal("Bob", edit.m_EditName.Text);
        BootScene.WithBadWords("{\"Words\":{\"darn\":\"****\"},\"Phrases\":{}}", () =>
        {
            edit.m_EditName.Text = "Darn";
            BootScene.Tap(cont);
            Assert.Equal("", Assert.Single(boxes).yes);
            edit.m_EditName.Text = "Zed";
            BootScene.Tap(cont);
        });
        Assert.Equal(("MessageBox_YesNo", "OnConfirmNameChange"), (boxes[1].id, boxes[1].yes));
        boxes[1].who.SendMessage(boxes[1].yes);

        Assert.True(BootScene.RunUntil(() => server.Count("account/modify") == 1 && QuavaVoAPIUtilities.GetCurrentUser().Handle == "Zed"));
        Assert.Equal("Zed", BootScene.Handle);
        string bought = server.Requests.Find(r => r.StartsWith("iap/purchase?"));
        Assert.Contains("OptionID=4426", bought);
        Assert.Contains("pAgent=PcStore", bought);
    }

    [Fact]
    public void Leaderboard_RowsComeInRankOrder_AndReopeningWithinTheRefreshTimeAsksNothing()
    {
        BootScene.Reset();
        using var server = BootScene.SignIn("", (path, q, b) => path == "games/dragon/leaderboard" ?
            "{\"success\":true,\"Leaders\":[{\"Rank\":2,\"Handle\":\"Amy\",\"Rating\":1500},{\"Rank\":1,\"Handle\":\"Zed\",\"Rating\":1700}]}" : null);
        var row = PlayerLoop.MakePrefab("row", go =>
        {
            go.AddComponent<UIListItemContainer>();
            go.AddComponent<LeaderboardEntry>().m_Handle = BootScene.Label(null, go.transform);
        });
        var go2 = new GameObject("leaderboard");
        go2.AddComponent<UIPanel>();
        var board = go2.AddComponent<PanelStatsLeaderboard>();
        board.m_ListEntryPrefab = row.GetComponent<LeaderboardEntry>();
        board.m_ScrollList = new GameObject("list").AddComponent<UIScrollList>();
        PlayerLoop.RunFrames(1);

        board.BringIn();
        Assert.True(BootScene.RunUntil(() => board.m_ScrollList.Count == 2));
        var names = new List<string>();
        for (int i = 0; i < 2; i++) names.Add(board.m_ScrollList.GetItem(i).gameObject.GetComponent<LeaderboardEntry>().m_Handle.Text);
        Assert.Equal(new[] { "Zed", "Amy" }, names);

        board.Dismiss();
        QuavaVoAPICache.FlushAll();
        board.BringIn();
        PlayerLoop.RunFrames(30);
        Assert.Equal(1, server.Count("games/dragon/leaderboard"));
    }

    [Fact]
    public void MatchHistory_DetailsShowTheAskedMatch_AndAReplyArrivingAfterCloseIsIgnored()
    {
        BootScene.Reset();
        using var server = BootScene.SignIn("", (path, q, b) => path != "games/dragon/match" ? null :
            "{\"success\":true,\"Match\":{\"MatchID\":" + q.Substring(q.IndexOf("matchID=") + 8).Split('&')[0] + ",\"WinningTeam\":1,\"MatchLength\":307}}");
        var go = new GameObject("details");
        var panel = go.AddComponent<UIPanel>();
        panel.deactivateAllOnDismiss = false;
        var details = go.AddComponent<PanelMatchDetails>();
        details.m_Team0Players = details.m_Team1Players = new PlayerMatchDetailThumbnail[0];
        details.m_Team1MatchWinnerText = "Red wins";
        details.m_TextMatchID = BootScene.Label(null, go.transform);
        details.m_TextMatchWinner = BootScene.Label(null, go.transform);
        details.m_TextMatchDuration = BootScene.Label(null, go.transform);
        PlayerLoop.RunFrames(1);
        void Show(long id) => Messenger<long>.BroadcastToAllListeners("DisplayMatchDetails", ref id);

        Show(77);
        Show(-1);
        BootScene.RunUntil(() => false, 100);
        Assert.Equal(1, server.Count("games/dragon/match"));
        Assert.Equal("", details.m_TextMatchID.Text);

        Show(78);
        Assert.True(BootScene.RunUntil(() => details.m_TextMatchID.Text == "Match 78"));
        Assert.Equal("Red wins", details.m_TextMatchWinner.Text);
        Assert.Equal("05:07", details.m_TextMatchDuration.Text);
    }
}
