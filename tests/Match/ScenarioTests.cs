// Scripted scenarios and triggers (ContentTrigger volumes and actions driving Scenario objectives).
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchScenarioTests
{
    static ScenarioObjective Objective(string name, int required, ScenarioObjective.ObjectiveTypeEnum type = ScenarioObjective.ObjectiveTypeEnum.Triggered, bool locked = false)
    {
        var o = MatchScene.Add<ScenarioObjective>(name);
        o.m_ObjectiveName = name; o.m_RequiredCount = required; o.m_Type = type; o.m_Locked = locked;
        // An objective without unlocks holds an empty array rather than null.
        o.m_UnlockedObjectives = new ScenarioObjective[0];
        return o;
    }

    static Scenario NewScenario(bool endsMatch, params ScenarioObjective[] objectives)
    {
        // Fields are set while the object is inactive, so they are in place before it wakes on
        // activation.
        var s = MatchScene.Inactive("scenario").AddComponent<Scenario>();
        // ScenarioComplete reports this option ID; the test checks for 77.
        s.m_Objectives = objectives; s.m_EndsMatch = endsMatch; s.m_ScenarioOptionID = 77;
        s.gameObject.SetActive(true);
        return s;
    }

    static ContentTrigger Trigger(string name, ContentTrigger.TriggerType type, params ContentTrigger.TriggerAction[] actions)
    {
        // Same order as the scenario: configure while inactive, then activate.
        var t = MatchScene.Inactive(name).AddComponent<ContentTrigger>();
        t.m_Type = type; t.m_TriggerActions = new List<ContentTrigger.TriggerAction>(actions);
        t.gameObject.SetActive(true);
        return t;
    }

    static ContentTrigger.TriggerAction Act(ContentTrigger.TriggerActionType type, params GameObject[] targets)
        => new ContentTrigger.TriggerAction { m_TriggerType = type, m_TargetGameObjects = new List<GameObject>(targets), m_ObjectiveIncrementAmount = 1 };

    static Collider Ship(int team)
    {
        var ship = MatchScene.Add<SphereCollider>("ship");
        ship.gameObject.AddComponent<Spawnable>().m_Team = team;
        return ship;
    }

    static SphereCollider Volume(ContentTrigger trigger)
    {
        // The volume is a child trigger collider that points back to its ContentTrigger.
        var v = MatchScene.Add<SphereCollider>("volume", trigger.gameObject);
        v.isTrigger = true;
        v.gameObject.AddComponent<ContentTriggerCollider>().m_myContentTrigger = trigger;
        return v;
    }

    // The run/ adventure stage (Act1-BG with its sub-map Act1-1), from the menu's act map: the ship crossing the middle wakes the beacon's
    // guards; gold delivered home unlocks the beacon; the local ship flying into the beacon by the enemy's base completes the scenario, whose
    // popup ends the match won and reports the stage; then the chest shows.
    [Fact]
    public void Stage_GoldDelivered_ThenTheShipReachesTheBeacon_StageWon_ChestShown()
    {
        // The adventure map names and the tutorial flag are static, so they are cleared even if an
        // assert fails.
        try
        {
            using var zone = ZoneMatch.Load("ButtonAdventure.OnPress", "Act1.BringInActStages", "ActStage(Clone).LoadStage", "ChallengeButton(Clone).LoadStage", "MainMenu.OnReady");
            GameObject ship = ZoneMatch.Ship(ZoneMatch.Me), chest = GameObject.Find("Stage").transform.Find("StageChest").gameObject;
            var complete = MatchScene.Record<int>("ScenarioComplete");
            var winners = MatchScene.Record<int>("NotifyWinningTeam");
            int reported = 0;
            Messenger<int, int, int, int, int, int>.AddListener(MatchScene.Ears, "EndAPI:RequestStageComplete", (ref int a, ref int b, ref int c, ref int d, ref int e, ref int f) => reported++);
            MatchScene.Run(1f);
            // Before the ship reaches the middle, no guard creeps exist.
            Assert.DoesNotContain(Object.FindObjectsOfType<KillTag>(), k => k.m_KillTagType == KillTag.KillTagType.DotaCreep);
            ship.transform.position = GameObject.Find("Middle").transform.position;   // crossing the middle wakes the beacon's guards
            MatchScene.Run(1f);
            Assert.Contains(Object.FindObjectsOfType<KillTag>(), k => k.m_KillTagType == KillTag.KillTagType.DotaCreep && k.GetComponent<Spawnable>().m_Team == 1);
            int bounty = 500;
            Messenger<int>.Broadcast(ship, MsgKeys.AlterDepositedScrap, ref bounty);   // as a kill's bounty pays it
            MatchScene.Run(0.5f);
            // Delivered gold only unlocks the beacon; the scenario is not complete yet.
            Assert.Empty(complete);

            // Each team's beacon is named by its team number.
            ship.transform.position = GameObject.Find("Beacon" + ZoneMatch.Me.Metrics.Team).transform.position;
            MatchScene.Run(0.5f);
            Assert.Single(complete);
            // The win is broadcast once for the local team, and the stage is reported exactly
            // once.
            Assert.Equal((ZoneMatch.Me.Metrics.Team, 1), (Assert.Single(winners), reported));
            Assert.True(Object.FindObjectOfType<GameMode>().m_GameOver);
            // The chest shows only after its delay.
            MatchScene.Run(2.5f);
            Assert.True(chest.activeSelf);
            Assert.Empty(MatchScene.Errors);
        }
        finally
        {
            GlobalSettings.sAdventureMapName = GlobalSettings.sSubMapName = string.Empty;
            TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
        }
    }

    [Fact]
    public void Scenario_LockedObjectivesWait_CollectCountsOnlyRises_AndMayNotEndMatch()
    {
        MatchScene.Reset();
        ScenarioObjective collect = Objective("Collect", 20, ScenarioObjective.ObjectiveTypeEnum.Collect);
        // The boss starts locked and is unlocked by completing Collect.
        ScenarioObjective boss = Objective("Boss", 1, locked: true);
        collect.m_UnlockedObjectives = new[] { boss };
        NewScenario(false, collect, boss);
        var added = MatchScene.Record<string, string, int, int>("AddObjective");
        var done = MatchScene.Record<string>("ObjectiveComplete");
        var complete = MatchScene.Record<int>("ScenarioComplete");
        var endMatch = MatchScene.Count("RequestEndMatch");
        MatchScene.Run(1f);

        GameObject bossGo = boss.gameObject; int one = 1;
        Messenger<GameObject, int>.BroadcastToAllListeners("IncrementObjective", ref bossGo, ref one);
        Assert.Equal(0, boss.m_CurrentCount);   // locked: ignored
        foreach (int carried in new[] { 10, 4, 9, 15 })   // 10, a drop to 4, then +5 and +6
        {
            int c = carried, cap = 100;
            Messenger<int, int>.BroadcastToAllListeners("LocalPlayerScrapAltered", ref c, ref cap);
        }
        // Only rises count: 10, the drop to 4 adds nothing, then +5 and +6 give 21.
        Assert.Equal(21, collect.m_CurrentCount);
        Assert.Equal(new[] { "Collect" }, done);
        // Unlocking Boss adds it as a new objective.
        Assert.Equal("Boss", Assert.Single(added).Item1);
        Assert.Empty(complete);   // the unlocked boss is still to do

        Messenger<GameObject, int>.BroadcastToAllListeners("IncrementObjective", ref bossGo, ref one);
        Assert.Equal(new[] { 77 }, complete);
        // This scenario does not end the match, so no end is requested.
        Assert.Empty(endMatch);
    }

    [Fact]
    public void ContentTrigger_IgnoresOtherTeams_RearmsWhenRepeating_AndFiresRemoteTriggers()
    {
        MatchScene.Reset();
        GameObject lamp = MatchScene.Inactive("lamp");
        ContentTrigger remote = Trigger("remote", ContentTrigger.TriggerType.Remote, Act(ContentTrigger.TriggerActionType.Activate, lamp));
        ContentTrigger repeating = Trigger("repeating", ContentTrigger.TriggerType.Collision,
            Act(ContentTrigger.TriggerActionType.FireTrigger, remote.gameObject), Act(ContentTrigger.TriggerActionType.ScenarioComplete));
        repeating.m_OneShotTrigger = false; repeating.m_triggerInterval = 2f;
        SphereCollider volume = Volume(repeating);
        var requested = MatchScene.Count("CompleteScenarioRequested");
        MatchScene.Run(0.1f);

        // A ship of team 1 does not set off the trigger.
        volume.SendMessage("OnTriggerEnter", Ship(1));
        MatchScene.Run(0.1f);
        Assert.Empty(requested);

        Collider ship = Ship(0);
        volume.SendMessage("OnTriggerEnter", ship);
        // A second enter within the 2 s interval is ignored, so only one completion is requested.
        volume.SendMessage("OnTriggerEnter", ship);
        MatchScene.Run(0.1f);
        Assert.Single(requested);
        Assert.True(lamp.activeSelf);
        // The remote trigger goes inactive after firing, while the repeating one stays active.
        Assert.False(remote.gameObject.activeSelf);
        Assert.True(repeating.gameObject.activeSelf);

        // After the interval the repeating trigger is armed again.
        MatchScene.Run(2f);
        volume.SendMessage("OnTriggerEnter", ship);
        MatchScene.Run(0.1f);
        Assert.Equal(2, requested.Count);
    }
}
