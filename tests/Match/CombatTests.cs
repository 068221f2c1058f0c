// Combat (loadouts, projectiles, health and mana) and kills (assists, bounties): in the run/ zone the ships shoot
// each other down with their hardpoints' launchers; a ship fires its launcher, the projectile hits an enemy unit, and the kill pays the bounty.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchCombatTests
{
    /// <summary>
    /// A trigger projectile whose hit deals its damage as energy damage.
    /// </summary>
    internal static GameObject Fireball(float damage) => PlayerLoop.MakePrefab("fireball", go =>
    {
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().isTrigger = true;
        var p = go.AddComponent<Projectile>();
        p.m_EnergyDamage = damage; p.m_IsTrigger = true; p.m_Speed = 20f; p.m_Lifetime = 5f;
    });

    // A ship (team 0) with 200 mana whose primary slot is a launcher costing 50 mana.
    public static GameObject Ship(GameObject projectile)
    {
        GameObject launcher = PlayerLoop.MakePrefab("breath", go =>
        {
            var l = go.AddComponent<LoadoutLauncher>();
            l.m_ProjectilePrefab = projectile.GetComponent<Projectile>();
            l.m_EnergyCostType = EnergyPool.Type.MANA; l.m_EnergyCostPerShot = 50f; l.m_Cooldown = 1f;
        });
        // The ship is built inactive so every component is set before it wakes; it is activated
        // once all are added.
        GameObject ship = MatchScene.Inactive("ship");
        ship.AddComponent<Spawnable>().m_Team = 0;
        var mana = ship.AddComponent<EnergyPool>();
        mana.m_EnergyType = EnergyPool.Type.MANA; mana.m_Current = mana.m_Max = 200f; mana.m_RegenerationAmount = 0f;
        ship.AddComponent<Hardpoints>().m_LoadoutPrefabs = new[] { launcher.GetComponent<Loadout>() };
        ship.SetActive(true);
        return ship;
    }

    public static GameObject Unit(string name, int team, float health)
    {
        GameObject unit = MatchScene.Inactive(name);
        unit.AddComponent<SphereCollider>();
        unit.AddComponent<Spawnable>().m_Team = team;
        var pool = unit.AddComponent<EnergyPool>();
        // Max 1000 caps healing: a heal above it leaves the pool at 1000.
        pool.m_Current = health; pool.m_Max = 1000f;
        unit.AddComponent<AggroList>();
        unit.SetActive(true);
        return unit;
    }

    public static float Energy(GameObject go, EnergyPool.Type type)
    {
        // Stays -1 when no pool of that type answers.
        float e = -1f;
        Messenger<EnergyPool.Type, float>.Broadcast(go, "GetCurrentEnergy", ref type, ref e, true);
        return e;
    }

    public static Projectile Fire(GameObject ship, int slot = 0)
    {
        // A press then a release, so each call fires at most one shot; null is returned when no
        // projectile is flying.
        bool on = true, ignore = false;
        Messenger<int, bool, bool>.Broadcast(ship, "FireLoadoutTrigger", ref slot, ref on, ref ignore);
        on = false;
        Messenger<int, bool, bool>.Broadcast(ship, "FireLoadoutTrigger", ref slot, ref on, ref ignore);
        Projectile[] flying = Object.FindObjectsOfType<Projectile>();
        return flying.Length > 0 ? flying[flying.Length - 1] : null;
    }

    [Fact]
    public void Combat_InTheZone_ShipsCarryFourLoadouts_ShootEachOtherDown_AndDamageDealtIsCounted()
    {
        using var zone = ZoneMatch.Load();
        Hardpoints hardpoints = ZoneMatch.Ship(ZoneMatch.Me).GetComponent<Hardpoints>();
        Assert.All(new[] { 0, 1, 2, 3 }, slot => Assert.IsType<LoadoutLauncher>(hardpoints.GetLoadout(slot)));
        var kills = new List<(GameObject dead, GameObject killer)>();
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(MatchScene.Ears, MsgKeys.EnergyPoolDepleted,
            (ref GameObject dead, ref GameObject killer, ref PlayerNode node, ref GameObject bullet) => kills.Add((dead, killer)));

        // Slots 1-3 fire once an upgrade point has learned them: with all ships up, each gains three levels (as the debug menu's level-up of all
        // players gives them), whose points the bots spend on their slots.
        Assert.True(PlayerLoop.RunUntil(() => ZoneMatch.Players().TrueForAll(p => ZoneMatch.Ship(p) != null), 60 * 60), "not all ships up");
        // Three GainLevel broadcasts give every ship three levels and the points for slots 1-3.
        for (int i = 0; i < 3; i++) Messenger.BroadcastToAllListeners("GainLevel");

        // m_CanBePlayer tells ships from other units, so only a ship killed by a ship counts.
        bool shotDown(GameObject go) => go != null && go.GetComponent<Spawnable>().m_CanBePlayer;
        Assert.True(PlayerLoop.RunUntil(() => kills.Exists(k => shotDown(k.dead) && shotDown(k.killer)), 60 * 60), "no ship shot down another");
        System.Collections.ArrayList players = null;
        Messenger<System.Collections.ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
        Assert.Contains(players.Cast<PlayerNode>(), p => p.Metrics.Totals.DamageDealt > 0);
        Assert.All(players.Cast<PlayerNode>(), p => Assert.Equal(0, p.Metrics.Totals.DamageHealed));   // hits are damage dealt, not negative healing
        Assert.Empty(MatchScene.Errors);
    }

    [Fact]
    public void Loadout_WaitsForCooldown_AndNeedsMoreManaThanItsCost_PoolRegensAfterAQuietInterval()
    {
        MatchScene.Reset();
        GameObject ship = Ship(Fireball(10f));
        // This second pool is health, which regenerates 20 per second after a quiet interval.
        var health = ship.AddComponent<EnergyPool>();   // 20 per second by default
        health.m_Current = 900f;
        // A short run lets the pools and hardpoints start before firing.
        MatchScene.Run(0.1f);

        // 200 - 50 = 150.
        Fire(ship); Fire(ship);
        Assert.Equal(150f, Energy(ship, EnergyPool.Type.MANA));   // the second press is inside the cooldown
        // After each cooldown: 150 to 100, 100 to 50, then 50 stays because the shot needs more
        // mana than its 50 cost.
        foreach (float left in new[] { 100f, 50f, 50f })   // at 50 left a 50 shot is refused
        {
            MatchScene.Run(1.05f);
            Fire(ship);
            Assert.Equal(left, Energy(ship, EnergyPool.Type.MANA));
        }

        MatchScene.Hit(ship, -100f);
        float hurt = Energy(ship, EnergyPool.Type.HEALTH);
        // 0.9 s after the hit there is no regen yet; 1.1 s after it, one tick of 20 has come in.
        MatchScene.Run(0.9f);
        Assert.Equal(hurt, Energy(ship, EnergyPool.Type.HEALTH));   // a hit restarts the interval
        MatchScene.Run(0.2f);
        Assert.Equal(hurt + 20f, Energy(ship, EnergyPool.Type.HEALTH));
        // A positive hit heals, capped at the pool's max.
        MatchScene.Hit(ship, 5000f);
        Assert.Equal(1000f, Energy(ship, EnergyPool.Type.HEALTH));
    }

    [Fact]
    public void Kill_CreditsRecentDamagersAsAssists_NotTheKillerNorStaleHits()
    {
        MatchScene.Reset();
        GameObject enemy = Unit("enemy", 1, 1000f);
        // The unit is deactivated while BountyOnDeath is added so its bounty levels are set before
        // it wakes.
        enemy.SetActive(false);
        enemy.AddComponent<BountyOnDeath>().bountyLevels = new[] { 40 };
        enemy.SetActive(true);
        GameObject stale = Unit("stale", 0, 1000f), helper = Unit("helper", 0, 1000f), killer = Unit("killer", 0, 1000f);
        var bounties = MatchScene.Record<BountyOnDeath.BountyParams>(MsgKeys.RewardTeamBounty);
        MatchScene.Run(0.1f);

        MatchScene.Hit(enemy, -300f, stale);
        // The stale hit's 300 falls out of the 10 s window and earns no assist.
        MatchScene.Run(11f);   // older than the 10 s decay
        MatchScene.Hit(enemy, -200f, helper);
        MatchScene.Hit(enemy, -100f, killer);
        // Killer's 700 is the highest recent damage, and its hit brings the enemy down.
        MatchScene.Hit(enemy, -600f, killer);
        MatchScene.Run(0.1f);

        BountyOnDeath.BountyParams paid = Assert.Single(bounties);
        Assert.Equal(killer, paid.DestroyingPlayer);   // the highest recent damager
        Assert.Equal(new[] { helper }, paid.DestroyingAssists.ConvertAll(d => d.Damager));
        Assert.Equal(40, paid.BountyAmount);   // no level answer: the first entry
    }

    [Fact]
    public void StatusEffect_SlowOnHit_DoesNotStack_ARepeatHitRefreshesIt_ThenItWearsOff()
    {
        MatchScene.Reset();
        GameObject frost = Fireball(10f);
        StatusEffect slowPrefab = PlayerLoop.MakePrefab("slow", go =>
        {
            var s = go.AddComponent<StatusEffectMovementAdjust>();
            s.m_TopSpeedAdjust = -0.5f; s.m_Duration = 2f;
        }).GetComponent<StatusEffect>();
        frost.GetComponent<Projectile>().m_TargetStatusEffects = new[] { slowPrefab };
        GameObject ship = Ship(frost);
        Thruster enemy = MatchFlightTests.Ship();
        enemy.gameObject.AddComponent<Spawnable>().m_Team = 1;
        enemy.gameObject.AddComponent<SphereCollider>();
        enemy.gameObject.AddComponent<EnergyPool>();
        Rigidbody body = enemy.GetComponent<Rigidbody>();
        MatchFlightTests.Steer(enemy, 3f, false);
        // Before any hit the enemy flies at about 80.
        Assert.InRange(body.velocity.magnitude, 78f, 80.01f);

        // The trigger is sent straight to the projectile so the hit lands without aiming.
        Fire(ship).SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
        MatchFlightTests.Steer(enemy, 1.1f, false);
        // The second hit lands 1.1 s after the first, inside the 2 s duration.
        Fire(ship).SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());   // a second slow while slowed
        MatchFlightTests.Steer(enemy, 1.5f, false);
        // 2.6 s after the first hit a lone slow would have ended at 2 s, so the slow was
        // refreshed; half speed shows it did not stack.
        Assert.InRange(body.velocity.magnitude, 38f, 40.01f);   // half speed, not a quarter: 2.6 s after the first hit
        MatchFlightTests.Steer(enemy, 3f, false);
        // 4.5 s after the second hit the 2 s slow has worn off and full speed is back.
        Assert.InRange(body.velocity.magnitude, 78f, 80.01f);
        Assert.Empty(MatchScene.Errors);
    }
}
