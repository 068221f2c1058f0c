// Job 32 (kills, bounties, kill feed): in the run/ zone the local ship kills an enemy bot; the kill is credited, the bot's bounty goes to
// the killer's deposit, and the HUD's kill feed shows it.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchKillTests
{
    [Fact]
    public void Zone_LocalShipKillsABot_BountyDeposited_FeedShowsIt()
    {
        using var zone = ZoneMatch.Load();
        PlayerNode me = ZoneMatch.Me, bot = null;
        PlayerLoop.RunUntil(() => (bot = ZoneMatch.Players().Find(p => p.m_IsBot && p.Metrics.Team != me.Metrics.Team && ZoneMatch.Ship(p) != null)) != null, 1200);
        var feed = new List<string>();
        Messenger<ChatEntry>.AddListener(MatchScene.Ears, MsgKeys.LogChatEntryLine, (ref ChatEntry e) => feed.Add(e.Text));
        var bounties = MatchScene.Record<BountyOnDeath.BountyParams>(MsgKeys.RewardTeamBounty);
        GameObject ship = ZoneMatch.Ship(me);

        var hit = new EnergyPool.AlterEnergyParams { EnergyType = EnergyPool.Type.HEALTH, EnergyDelta = -100000f, Instigator = ship, Team = me.Metrics.Team, DamageDisplay = "" };
        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(ZoneMatch.Ship(bot), "AlterEnergy", ref hit, true);
        MatchScene.Run(0.1f);

        Assert.Equal(300, Assert.Single(bounties).BountyAmount);
        int deposited = 0, needed = 0;
        Messenger<int, int>.Broadcast(ship, "GetDepositedScrap", ref deposited, ref needed);
        Assert.Equal(300, deposited);
        Assert.Contains("<destroyed>", Assert.Single(feed));
        Assert.Empty(MatchScene.Errors);
    }
}
