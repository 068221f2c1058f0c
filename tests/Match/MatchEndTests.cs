// Job 35: match end — in the run/ zone the enemy core falls (its KillGameOver names the winner and ends the match); the winners'
// panel offers Continue, the reward choice shows the XP and crystals and sends the offline result with the chosen mark, and the
// scoreboard lists every player of the match.
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchEndTests
{
    static void Tap(string path) => MatchScene.Tap(GameObject.Find(path).GetComponent<UIButton>(), 3);

    [Fact]
    public void Zone_CoreFalls_VictoryThenRewardsThenScoreboard_ResultSentWithTheMark()
    {
        using var zone = ZoneMatch.Load();
        MatchScene.Answer("EndAPI:GetUserInfo", new UserRecord { EndAccountID = ZoneMatch.Me.Metrics.EndAccountID });
        MatchScene.Answer("EndAPI:GetLocalAccountID", ZoneMatch.Me.Metrics.EndAccountID);
        var sent = new System.Collections.Generic.List<(bool won, int mark)>();
        Messenger<bool, int, int, float, int, int>.AddListener(MatchScene.Ears, "EndAPI:RequestOfflineMatchFinish",
            (ref bool won, ref int score, ref int mark, ref float time, ref int ship, ref int weapon) => sent.Add((won, mark)));
        int winner = ZoneMatch.Me.Metrics.Team, players = ZoneMatch.Players().Count;
        Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref winner);
        Messenger.BroadcastToAllListeners("RequestEndMatch");
        MatchScene.Run(0.5f);

        Assert.False(GameObject.Find("PanelVictory/Continue").GetComponent<UIButton>().IsHidden());
        Assert.True(GameObject.Find("PanelDefeat/Continue").GetComponent<UIButton>().IsHidden());
        Tap("PanelVictory/Continue");
        Assert.Equal("25", GameObject.Find("PanelRewardSelect/Xp").GetComponent<SpriteText>().Text);   // a win under a minute
        Tap("PanelRewardSelect/BattleMark");
        Assert.Equal((true, 127), Assert.Single(sent));
        MatchScene.Run(2.5f);   // the scoreboard comes in after its delay
        Assert.Equal(players, GameObject.Find("PanelScoreboard/Table/Rows").GetComponent<UIScrollList>().Count);
        Assert.Empty(MatchScene.Errors);
    }

    static UITableRow Row(PlayerNode player)
    {
        GameObject go = MatchScene.Inactive("row " + player.Metrics.Handle);
        for (int i = 0; i < 13; i++)
        {
            UITableCell cell = MatchScene.Add<UITableCell>("cell" + i, go);
            cell.m_ColumnIndex = i;
            cell.gameObject.AddComponent<SpriteText>();
        }
        go.transform.Find("cell12").gameObject.AddComponent<UIButton>();   // add friend
        UITableRow row = go.AddComponent<UITableRow>();
        go.SetActive(true);
        row.SetData(player);
        return row;
    }

    [Fact]
    public void Scoreboard_RowsShowThePlayers_AndOfferAddFriendOnlyForStrangers()
    {
        MatchScene.Reset();
        MatchScene.Answer("EndAPI:IsUserLoaded", true);
        MatchScene.Answer("EndAPI:GetUserInfo", new UserRecord { EndAccountID = 42 });
        var friends = new FriendList { FriendInfo = new System.Collections.Generic.List<FriendRecord> { new FriendRecord { EndAccountID = 7, PlatformUserID = "p7", Handle = "Ann", IsAppUser = true, IsFriend = true } } };
        MatchScene.Answer("EndAPI:GetFriends", friends);
        MatchScene.Add<FriendsManager>("friends");
        MatchScene.Run(0.1f);
        Messenger.BroadcastToAllListeners("EndAPI:LoadFriendsComplete");
        long id = 7; bool online = true, free = true; string pid = "p7", handle = "Ann";   // the lobby's status reply
        Messenger<long, bool, bool, string, string>.BroadcastToAllListeners("LobbyPlayerStatus", ref id, ref online, ref free, ref pid, ref handle);

        UITableRow ann = Row(new PlayerNode { Metrics = { EndAccountID = 7, Handle = "Ann", Level = 6 } });
        UITableRow bob = Row(new PlayerNode { Metrics = { EndAccountID = 9, Handle = "Bob", Level = 4 } });
        Assert.Equal("Ann", ann.transform.Find("cell2").GetComponent<SpriteText>().Text);
        Assert.Equal("4", bob.transform.Find("cell1").GetComponent<SpriteText>().Text);
        Assert.False(ann.GetComponentInChildren<UIButton>().controlIsEnabled);   // already a friend
        Assert.True(bob.GetComponentInChildren<UIButton>().controlIsEnabled);
    }
}
