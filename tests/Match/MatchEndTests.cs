// Job 35: match end (the core falls, the game mode ends the match, the winners see victory, the losers' panel stays away).
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchEndTests
{
    static UIButton Panel(bool victory)
    {
        GameObject go = MatchScene.Inactive(victory ? "victory" : "defeat");
        go.AddComponent<UIPanel>().deactivateAllOnDismiss = true;
        var p = go.AddComponent<PanelVictoryOrDefeat>();
        p.isVictory = victory; p.teamOverride = 0;
        UIButton next = MatchScene.Add<UIButton>("continue", go);
        next.scriptWithMethodToInvoke = p; next.methodToInvoke = "OnDisplayMatchEndScoreboard";
        p.m_ContinueButton = next.gameObject;
        go.SetActive(true);
        return next;
    }

    [Fact]
    public void MatchEnd_CoreFalls_WinnersSeeVictory_ThenContinueToRewards()
    {
        MatchScene.Reset();
        MatchScene.Answer("EndAPI:GetUserInfo", new UserRecord { EndAccountID = 42 });
        MatchScene.Add<GameModeDOTA>("gameMode");
        UIButton victory = Panel(true), defeat = Panel(false);
        GameObject core = MatchScene.Inactive("enemyCore");
        core.AddComponent<Spawnable>().m_Team = 1;
        core.AddComponent<EnergyPool>();
        core.AddComponent<KillGameOver>().m_WinningTeam = 0;
        core.SetActive(true);
        var over = MatchScene.Count("MatchOver");
        var rewards = MatchScene.Record<string, string>(MsgKeys.DisplayRewardSelectPanel);
        MatchScene.Run(0.5f);
        Assert.True(victory.IsHidden() && defeat.IsHidden());

        MatchScene.Hit(core, -5000f);
        MatchScene.Run(0.1f);
        Assert.Single(over);
        bool gameOver = false;
        Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref gameOver);
        Assert.True(gameOver);
        Assert.False(victory.IsHidden());   // the winners' panel came in and offers Continue
        Assert.True(defeat.IsHidden());

        MatchScene.Tap(victory);
        Assert.False(victory.transform.parent.gameObject.activeSelf);
        Assert.Single(rewards);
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
