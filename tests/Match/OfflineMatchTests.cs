// Offline match with bots: from the menu (single player, then ready) the lobby client fills the room with nine bots (no team
// repeats a ship or weapon), the battle zone loads, and the bots' ships spawn and fly.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchOfflineTests
{
    [Fact]
    public void FromTheMenu_NineBotsFillBothTeams_TheirShipsSpawnAndFly()
    {
        using var zone = ZoneMatch.Load();
        Assert.Equal("Zone-MOBA", Application.loadedLevelName);
        // The bases' spawners bring their bots up one a second, and the first may fall in a fight before the last is up: count each bot once.
        var spawned = new HashSet<PlayerNode>();
        Assert.True(PlayerLoop.RunUntil(() =>
        {
            spawned.UnionWith(ZoneMatch.Players().FindAll(p => p.m_IsBot && ZoneMatch.Ship(p) != null));
            return spawned.Count(p => p.Metrics.Team == 0) == 4 + ZoneMatch.Me.Metrics.Team && spawned.Count(p => p.Metrics.Team == 1) == 5 - ZoneMatch.Me.Metrics.Team;
        }, 1200));
        Assert.Equal(10, ZoneMatch.Players().Count);
        foreach (var team in ZoneMatch.Players().GroupBy(p => p.Metrics.Team))
            Assert.True(team.Select(p => p.Metrics.ShipType).Distinct().Count() == 5 && team.Select(p => p.Metrics.WeaponType).Distinct().Count() == 5, "a team repeats a ship or weapon");
        var bots = ZoneMatch.Bots(0);
        bots.AddRange(ZoneMatch.Bots(1));
        Vector3[] home = bots.ConvertAll(b => b.transform.position).ToArray();
        MatchScene.Run(3f);
        Assert.True(bots.FindAll(b => (b.transform.position - home[bots.IndexOf(b)]).magnitude > 10f).Count >= bots.Count / 2, "the bots did not fly");
        Assert.Empty(MatchScene.Errors);
    }
}
