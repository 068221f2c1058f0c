// Kills, bounties, kill feed: in the run/ zone the local ship's shot kills an enemy bot; the player kill is credited (its streak
// counted), the bot's bounty goes to the killer's deposit, and the HUD's kill feed names the killer.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchKillTests
{
    [Fact]
    public void Zone_LocalShipKillsABot_KillCredited_BountyDeposited_FeedNamesTheKiller()
    {
        using var zone = ZoneMatch.Load();
        PlayerNode me = ZoneMatch.Me, bot = null;
        PlayerLoop.RunUntil(() => (bot = ZoneMatch.Players().Find(p => p.m_IsBot && p.Metrics.Team != me.Metrics.Team && ZoneMatch.Ship(p) != null)) != null, 1200);
        var feed = new List<string>();
        Messenger<ChatEntry>.AddListener(MatchScene.Ears, MsgKeys.LogChatEntryLine, (ref ChatEntry e) => feed.Add(System.Text.RegularExpressions.Regex.Replace(e.Text, @"\[#\w+#\]", "")));   // less its colours
        var bounties = MatchScene.Record<BountyOnDeath.BountyParams>(MsgKeys.RewardTeamBounty);
        GameObject ship = ZoneMatch.Ship(me);
        ship.transform.position = Vector3.zero;   // out of its depot, which locks the loadouts
        MatchScene.Run(0.1f);

        MatchCombatTests.Fire(ship);   // the ship's first loadout fires; its projectile lands a lethal hit
        Projectile shot = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.GetOriginatingGameObject() == ship);
        var hit = new EnergyPool.AlterEnergyParams { EnergyType = EnergyPool.Type.HEALTH, EnergyDelta = -100000f, Instigator = ship, ProjectileRef = shot, Team = me.Metrics.Team, DamageDisplay = "" };
        GameObject victim = ZoneMatch.Ship(bot);
        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(victim, "AlterEnergy", ref hit, true);
        MatchScene.Run(0.1f);

        Assert.Equal(1, me.Metrics.Totals.GetKills(Stats.OpponentType.Player));
        Assert.Equal(1, me.Metrics.Totals.CurrentKillStreak);
        Assert.Equal(1, me.Metrics.Totals.KillsWithShip);   // the dragon's own loadout's shot: a kill with the ship
        Assert.Equal(300, Assert.Single(bounties, b => b.DestroyedObject == victim).BountyAmount);   // (the bots fight on meanwhile)
        int deposited = 0, needed = 0;
        Messenger<int, int>.Broadcast(ship, "GetDepositedScrap", ref deposited, ref needed);
        Assert.Equal(300, deposited);
        Assert.Single(feed, f => f.StartsWith(me.Metrics.Handle + " <destroyed>"));
        Assert.Empty(MatchScene.Errors);
    }
}
