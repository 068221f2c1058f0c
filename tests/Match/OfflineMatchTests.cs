// Job 22 (offline match with bots): from the menu (single player, then ready) the lobby client fills the room with nine bots, the battle
// zone loads, and each bot's ship spawns and flies.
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
        Assert.True(PlayerLoop.RunUntil(() => ZoneMatch.Bots(0).Count == 4 + ZoneMatch.Me.Metrics.Team && ZoneMatch.Bots(1).Count == 5 - ZoneMatch.Me.Metrics.Team, 1200));
        Assert.Equal(10, ZoneMatch.Players().Count);
        AIControl bot = ZoneMatch.Bots(0)[0];
        Vector3 home = bot.transform.position;
        MatchScene.Run(3f);
        Assert.True((bot.transform.position - home).magnitude > 10f);
        Assert.Empty(MatchScene.Errors);
    }
}
