// Bots and AI navigation (in the run/ zone a bot sees an enemy through its visibility trigger, fires at it, and flees home when hurt).
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchBotTests
{
    static Transform LiveTarget(AIControl bot)
    {
        Transform target = null;
        Messenger<Transform>.Broadcast(bot.gameObject, "GetLiveTarget", ref target);
        return target;
    }

    static void Shielded(AIControl bot, bool on)
    {
        EnergyPool.Type health = EnergyPool.Type.HEALTH;
        Messenger<EnergyPool.Type, bool>.Broadcast(bot.gameObject, MsgKeys.SetInvulnerable, ref health, ref on);
    }

    [Fact]
    public void Bots_InTheZone_TargetAnEnemyInSight_FireAtIt_AndFleeHomeWhenHurt()
    {
        using var zone = ZoneMatch.Load();
        AIControl bot = null;
        Assert.True(PlayerLoop.RunUntil(() => (bot = ZoneMatch.Bots(0).Find(b => LiveTarget(b) != null)) != null, 60 * 60), "no bot took a target");
        Assert.NotEqual(0, LiveTarget(bot).GetComponent<Spawnable>().m_Team);
        Shielded(bot, true);   // kept alive through the test
        var fired = new List<int>();
        Messenger<int, bool, bool>.AddListener(bot.gameObject, "FireLoadoutTrigger", (ref int slot, ref bool on, ref bool ignore) => { if (on) fired.Add(slot); });
        MatchScene.Run(2f);
        Assert.NotEmpty(fired);

        Transform home = GameObject.Find("Base0").transform;
        Shielded(bot, false);
        MatchScene.Hit(bot.gameObject, 200f - MatchCombatTests.Energy(bot.gameObject, EnergyPool.Type.HEALTH));   // down to a fifth of its health
        Shielded(bot, true);
        float before = Vector3.Distance(bot.transform.position, home.position);
        MatchScene.Run(3f);
        Assert.True(Vector3.Distance(bot.transform.position, home.position) < before - 50f, "not fleeing home");
        Assert.Empty(MatchScene.Errors);
    }
}
