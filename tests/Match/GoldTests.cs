// Gold, deposit, levels, upgrades (pick up gold, carry it home, deposit it to level up and spend the point).
using UnityEngine;
using Xunit;

/// <summary>
/// The Engine collection makes xUnit run these tests one after another, since each one resets and
/// drives the same engine world.
/// </summary>
[Collection("Engine")]
public class MatchGoldTests
{
    // A ship on team 0 carrying up to 1000 gold, depositing 200 a second, levelling at 500 then 1000.
    static GameObject Ship(PlayerNode node)
    {
        // The ship is built inactive so that its team and level threshold are set before its
        // components wake, then it is activated in one step.
        GameObject ship = MatchScene.Inactive("ship");
        ship.AddComponent<SphereCollider>();
        ship.AddComponent<Spawnable>().m_Team = 0;
        ship.AddComponent<Stats>();
        ScrapPool pool = ship.AddComponent<ScrapPool>();
        pool.m_LevelThreshold = 500;
        ship.AddComponent<Collector>();
        ship.SetActive(true);
        Messenger<PlayerNode>.Broadcast(ship, "SetPlayerNode", ref node);   // as the spawner does
        Messenger<PlayerNode>.Broadcast(ship, "RestoreStats", ref node);
        return ship;
    }

    /// <summary>
    /// The gold is active at once, so a ship overlapping its position can pick it up on the next
    /// frames.
    /// </summary>
    static void Gold(int worth, Vector3 at)
    {
        var gold = MatchScene.Add<ScrapCollectable>("gold");
        gold.m_Worth = worth;
        gold.transform.position = at;
    }

    /// <summary>
    /// The depot gets a trigger collider, but the tests send OnTriggerEnter and OnTriggerExit to it
    /// by hand instead of waiting for physics contacts.
    /// </summary>
    static Depot Home(int team)
    {
        Depot depot = MatchScene.Inactive("depot").AddComponent<Depot>();
        depot.m_Team = team;
        depot.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        depot.gameObject.SetActive(true);
        return depot;
    }

    // The run/ zone: the local ship picks up the gold source's gold, carries it into its base's depot, levels up on the deposit and spends
    // the upgrade point with the first slot's upgrade key, pressed while flying.
    [Fact]
    public void Zone_GoldCarriedHomeAndDeposited_LevelsTheShipUp_TheUpgradeKeySpendsThePoint()
    {
        using var zone = ZoneMatch.Load();
        GameObject ship = ZoneMatch.Ship(ZoneMatch.Me);
        var levels = MatchScene.Record<int>(MsgKeys.PlayerLevelUp);
        int carried = 0, capacity = 0;
        // The ScrapAltered listener keeps the ship's latest cargo and capacity, which both the
        // pickup loop and the deposit check read.
        Messenger<int, int>.AddListener(ship, "ScrapAltered", (ref int c, ref int max) => { carried = c; capacity = max; });
        // On each frame the ship jumps onto whatever gold lies in the zone, until the cargo
        // reports full with a capacity above zero or 3600 frames pass.
        PlayerLoop.RunUntil(() =>
        {
            ScrapCollectable gold = Object.FindObjectOfType<ScrapCollectable>();
            if (gold != null) ship.transform.position = gold.transform.position;
            return carried == capacity && capacity > 0;
        }, 3600);
        Assert.Equal(1000, carried);

        // The depot is chosen by the local player's team, because the other team's depot takes
        // nothing.
        Depot home = System.Array.Find(Object.FindObjectsOfType<Depot>(), d => d.m_Team == ZoneMatch.Me.Metrics.Team);
        ship.transform.position = home.transform.position;
        // Emptying 1000 gold at 200 a second takes 5 s, and the extra 0.2 s covers rounding the
        // time up to whole frames.
        MatchScene.Run(5.2f);   // 200 a second
        Assert.Equal(0, carried);
        // A single level-up, to level 2, is recorded for the whole 1000 deposited.
        Assert.Equal(new[] { 2 }, levels);
        Assert.Equal(1, ZoneMatch.Me.Metrics.UpgradePoints);

        Input.SetKey(KeyCode.UpArrow, true);   // flying out of the depot
        MatchScene.Run(0.5f);
        Input.SetKey(KeyCode.Alpha1, true);   // the first slot's upgrade key, while flying
        MatchScene.Run(0.1f);
        Input.SetKey(KeyCode.Alpha1, false);
        Input.SetKey(KeyCode.UpArrow, false);
        Assert.Equal(0, ZoneMatch.Me.Metrics.UpgradePoints);
        Assert.Equal(2, ship.GetComponent<Hardpoints>().GetLoadout(0).GetUpgradeLevel());
        Assert.Empty(MatchScene.Errors);
    }

    [Fact]
    public void Gold_BonusScalesGains_FullCargoLeavesPickups_AndEnemyDepotsTakeNothing()
    {
        MatchScene.Reset();
        GameObject ship = Ship(new PlayerNode());
        float bonus = 0.5f;
        Messenger<float>.Broadcast(ship, "AddATOMGain", ref bonus);
        Gold(600, Vector3.zero);
        MatchScene.Run(0.1f);
        float full = 0f;
        Messenger<float>.Broadcast(ship, "GetScrapPercent", ref full);
        Assert.Equal(0.9f, full, 3);   // 600 x 1.5 = 900 of 1000

        // With the bonus, 400 is worth 600, and 900 + 600 = 1500 is cut back to the capacity of
        // 1000.
        Gold(400, Vector3.one);
        MatchScene.Run(0.1f);   // clamped at the capacity
        // The cargo is now full, so this 50 stays where it lies and is the only collectable left.
        Gold(50, Vector3.zero);
        MatchScene.Run(0.1f);
        Assert.Single(Object.FindObjectsOfType<ScrapCollectable>());   // no room: left lying

        // The depot belongs to team 1 and the ship to team 0, so the cargo is still full after 2
        // s.
        Depot enemy = Home(1);
        enemy.SendMessage("OnTriggerEnter", ship.GetComponent<Collider>());
        MatchScene.Run(2f);
        Messenger<float>.Broadcast(ship, "GetScrapPercent", ref full);
        Assert.Equal(1f, full);
    }

    [Fact]
    public void Depot_HealsItsTeamFiveTimesFaster_ShieldsAnyoneInside_UntilTheyLeave()
    {
        MatchScene.Reset();
        Depot home = Home(0);
        GameObject friend = MatchCombatTests.Unit("friend", 0, 500f), enemy = MatchCombatTests.Unit("enemy", 1, 500f);
        foreach (GameObject u in new[] { friend, enemy }) u.GetComponent<EnergyPool>().m_CanHaveDepotInvulnerability = true;
        // The units get a short run before the depot triggers are sent to them.
        MatchScene.Run(0.1f);
        home.SendMessage("OnTriggerEnter", friend.GetComponent<Collider>());
        home.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
        float f0 = MatchCombatTests.Energy(friend, EnergyPool.Type.HEALTH), e0 = MatchCombatTests.Energy(enemy, EnergyPool.Type.HEALTH);
        MatchScene.Run(1f);
        Assert.Equal(f0 + 100f, MatchCombatTests.Energy(friend, EnergyPool.Type.HEALTH));   // 20 a second x 5
        Assert.Equal(e0 + 20f, MatchCombatTests.Energy(enemy, EnergyPool.Type.HEALTH));

        // Both units are inside the depot, so neither loses health to the -300 hits.
        MatchScene.Hit(friend, -300f); MatchScene.Hit(enemy, -300f);
        Assert.Equal(f0 + 100f, MatchCombatTests.Energy(friend, EnergyPool.Type.HEALTH));
        Assert.Equal(e0 + 20f, MatchCombatTests.Energy(enemy, EnergyPool.Type.HEALTH));

        home.SendMessage("OnTriggerExit", friend.GetComponent<Collider>());
        // Outside the depot the hit lands: f0 + 100 - 300 = f0 - 200.
        MatchScene.Hit(friend, -300f);
        Assert.Equal(f0 - 200f, MatchCombatTests.Energy(friend, EnergyPool.Type.HEALTH));
    }
}
