// Waves, spawns, drops, lives (in the run/ zone each base sends creeps, a dead creep drops gold, the player respawns in its base;
// a spawner's batches grow with the level; lives run out).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchWaveTests
{
    static Spawnable Creep(float health, Spawnable drop) => PlayerLoop.MakePrefab("creep", go =>
    {
        go.AddComponent<SphereCollider>();
        go.AddComponent<Spawnable>();
        var pool = go.AddComponent<EnergyPool>();
        // Setting both current and max makes the creep start at full health.
        pool.m_Current = pool.m_Max = health;
        if (drop != null)
        {
            var d = go.AddComponent<DropOnDeath>();
            d.m_DropPrefab = drop; d.m_MaxDropCount = 2;
        }
    }).GetComponent<Spawnable>();

    static Spawnable GoldDrop() => PlayerLoop.MakePrefab("gold", go =>
    {
        go.AddComponent<Spawnable>();
        go.AddComponent<ScrapCollectable>().m_Worth = 50;
    }).GetComponent<Spawnable>();

    /// <summary>
    /// Spawnable also covers the gold drops. The name filter keeps them out, and both spellings are
    /// accepted.
    /// </summary>
    static List<Spawnable> Creeps() => new List<Spawnable>(System.Array.FindAll(Object.FindObjectsOfType<Spawnable>(), s => s.name.StartsWith("creep") || s.name.StartsWith("Creep")));

    [Fact]
    public void Waves_InTheZone_EachBaseSendsCreeps_ADeadCreepDropsGold_AndThePlayerRespawnsInItsBase()
    {
        using var zone = ZoneMatch.Load();
        MatchScene.Run(5f);
        List<Spawnable> creeps = Creeps();
        // After 5 s each of the two bases has two creeps out: sorted teams 0, 0, 1, 1.
        Assert.Equal(new[] { 0, 0, 1, 1 }, creeps.ConvertAll(c => c.m_Team).OrderBy(t => t));
        // The creep is moved to a known point so the drop can be checked there. The Vector2
        // compare ignores z.
        creeps[0].transform.position = new Vector3(7f, 3f, 0f);
        // The checks that follow rely on a -5000 hit killing its target.
        MatchScene.Hit(creeps[0].gameObject, -5000f);
        MatchScene.Run(0.1f);
        Assert.Contains(Object.FindObjectsOfType<ScrapCollectable>(), g => (Vector2)g.transform.position == new Vector2(7f, 3f));

        int team = ZoneMatch.Me.Metrics.Team;
        MatchScene.Hit(ZoneMatch.Ship(ZoneMatch.Me), -5000f);
        MatchScene.Run(0.5f);
        Assert.Null(ZoneMatch.Ship(ZoneMatch.Me));
        MatchScene.Run(1f);
        // Each base object is named "Base" plus its team number.
        Bounds home = GameObject.Find("Base" + team).collider.bounds;
        Vector3 at = ZoneMatch.Ship(ZoneMatch.Me).transform.position;
        // z is set to the base's centre, so only x and y must fall inside the base.
        Assert.True(home.Contains(new Vector3(at.x, at.y, home.center.z)), "respawned at " + at);
        Assert.Empty(MatchScene.Errors);
    }

    [Fact]
    public void Lives_ThePlayerRespawnsAfterTheDelay_UntilTheLivesRunOut()
    {
        MatchScene.Reset();
        MatchScene.Answer("EndAPI:IsUserLoaded", true);
        MatchScene.Answer("GetAchievementList", MatchScene.Add<AchievementList>("achievements"));
        var died = MatchScene.Count("LocalPlayerDied");
        LivesSpawner lives = MatchScene.Inactive("playerSpawn").AddComponent<LivesSpawner>();
        lives.m_UseShipList = false; lives.m_SpawnablePrefabs = new[] { Creep(500f, null) };
        // Each spawn uses a life. With two lives and one creep alive at a time, there is the first
        // spawn, one respawn and nothing after.
        lives.m_Team = 0; lives.m_MaxNumberAlive = 1; lives.m_NumLivesRemaining = 2; lives.m_RespawnTime = 1f;
        lives.gameObject.SetActive(true);
        MatchScene.Run(0.5f);
        Spawnable first = Assert.Single(Creeps());
        Assert.Equal(0, first.m_Team);

        MatchScene.Hit(first.gameObject, -5000f);
        // 0.5 s is shorter than the 1 s RespawnTime.
        MatchScene.Run(0.5f);
        Assert.Empty(Creeps());   // waiting out the respawn delay
        MatchScene.Run(1f);
        Spawnable second = Assert.Single(Creeps());
        // Both lives are spent by the two spawns.
        Assert.False(lives.LivesRemain());

        MatchScene.Hit(second.gameObject, -5000f);
        MatchScene.Run(2f);
        Assert.Empty(Creeps());   // no lives left
        Assert.Single(died);   // the last death ends play instead of announcing a respawn
        Assert.Empty(MatchScene.Errors);
    }

    static void Spawning(bool on, string tag)
    {
        Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref on, ref tag);
    }

    [Fact]
    public void Waves_GrowWithThePlayerLevel_StopAtTheAliveCap_AndPauseOnlyForTheirOwnTag()
    {
        MatchScene.Reset();
        BatchSpawner spawner = MatchScene.Inactive("lane").AddComponent<BatchSpawner>();
        spawner.m_SpawnablePrefabs = new[] { Creep(100f, null) };
        spawner.m_BatchSize = 2; spawner.m_BatchSizePerLevel = 1; spawner.m_NumBatchesToSpawn = -1;
        spawner.m_MaxNumberAlive = 3; spawner.m_NumberPerLevel = 1; spawner.m_SpawnTimeInterval = 1f;
        spawner.m_SpawnsAI = true; spawner.m_SpawnerTag = "lane";
        spawner.gameObject.SetActive(true);
        int level = 2;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.PlayerLevelUp, ref level);   // batches of 2 + 2, up to 3 + 2 alive

        MatchScene.Run(0.1f);
        // The first batch comes at once: 2 + 1 × 2 = 4.
        Assert.Equal(4, Creeps().Count);
        MatchScene.Run(1f);
        // The next interval would bring 4 more, but the cap of 3 + 1 × 2 = 5 allows only one.
        Assert.Equal(5, Creeps().Count);

        // A pause for another tag must not stop this spawner; only "lane" does.
        Spawning(false, "jungle");
        Spawning(false, "lane");
        MatchScene.Hit(Creeps()[0].gameObject, -5000f); MatchScene.Hit(Creeps()[1].gameObject, -5000f);
        MatchScene.Run(2f);
        // Two creeps killed: 5 − 2 = 3. Nothing refills over two intervals while paused.
        Assert.Equal(3, Creeps().Count);
        // An empty tag turns this spawner back on as well.
        Spawning(true, "");
        MatchScene.Run(1f);
        Assert.Equal(5, Creeps().Count);
    }
}
