// Job 28: bots and AI navigation (a lane spawner sends a creep whose AI pilot flies it at its target).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchBotTests
{
    [Fact]
    public void Bot_SpawnedCreepPathsTowardItsLaneTarget()
    {
        MatchScene.Reset();
        GameObject tower = MatchCombatTests.Unit("tower", 0, 1000f);
        tower.transform.position = new Vector3(80f, 30f, 0f);
        Spawnable creep = PlayerLoop.MakePrefab("creep", go =>
        {
            go.AddComponent<Rigidbody>().drag = 2f;
            go.AddComponent<SphereCollider>().radius = 1f;
            go.AddComponent<Spawnable>();
            go.AddComponent<EnergyPool>();
            go.AddComponent<Thruster>().m_MaxNormalSpeed = 20f;
            go.AddComponent<AIControl>();
        }).GetComponent<Spawnable>();
        BatchSpawner lane = MatchScene.Inactive("lane").AddComponent<BatchSpawner>();
        lane.m_SpawnablePrefabs = new[] { creep };
        lane.m_Team = 1; lane.m_MaxNumberAlive = 1; lane.m_SpawnTimeInterval = 1f;
        lane.m_Targets = new[] { tower.transform };
        lane.gameObject.SetActive(true);
        MatchScene.Run(0.1f);
        AIControl pilot = Object.FindObjectOfType<AIControl>();
        float start = Vector3.Distance(pilot.transform.position, tower.transform.position);

        MatchScene.Run(4f);
        float now = Vector3.Distance(pilot.transform.position, tower.transform.position);
        Assert.True(now < start - 40f, start + " -> " + now);

        bool pause = true;   // as the game mode does at game over
        Messenger<bool>.BroadcastToAllListeners("PauseAI", ref pause);
        MatchScene.Run(3f);
        Assert.True(pilot.GetComponent<Rigidbody>().velocity.magnitude < 1f);
        Assert.Empty(MatchScene.Errors);
    }
}
