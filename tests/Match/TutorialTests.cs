// Job 34: tutorial (popups chained by sequence, a pointer shown only during its step, spawns held until a step allows them).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchTutorialTests
{
    static TutorialPopup Popup(string id, string next, float maxTime, bool first = false)
    {
        GameObject go = MatchScene.Inactive("popup-" + id);
        go.AddComponent<UIPanel>();
        TutorialPopup p = go.AddComponent<TutorialPopup>();
        p.m_SequenceID = id; p.m_NextSequence = next; p.m_IsFirstSequence = first;
        p.m_MaxTimeToDismiss = maxTime; p.m_MinTimeBeforeDismiss = 0f;
        return p;
    }

    [Fact]
    public void Tutorial_PopupsRunInSequence_PointerShowsDuringItsStep_SpawnsWaitForTheirStep()
    {
        MatchScene.Reset();
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
        try
        {
            MatchScene.Add<TutorialManager>("tutorial");
            GameObject ship = MatchScene.Inactive("ship");
            ship.AddComponent<SphereCollider>();
            ship.AddComponent<Spawnable>().m_Team = 0;
            ship.AddComponent<Player>();
            ship.SetActive(true);
            BatchSpawner spawner = MatchScene.Inactive("creeps").AddComponent<BatchSpawner>();
            spawner.m_SpawnsAI = true; spawner.m_MaxNumberAlive = 3; spawner.m_BatchSize = 3; spawner.m_SpawnTimeInterval = 0.5f;
            spawner.m_SpawnablePrefabs = new[] { PlayerLoop.MakePrefab("creep", go => go.AddComponent<Spawnable>()).GetComponent<Spawnable>() };
            spawner.gameObject.SetActive(true);
            Popup("welcome", "fight", 2f, first: true).gameObject.SetActive(true);
            TutorialPopup fight = Popup("fight", "", 0f);
            fight.m_EnableAISpawns = true; fight.m_GenericDismissEvent = "TutorialDepotEntered";
            fight.gameObject.SetActive(true);
            GameObject pointer = MatchScene.Inactive("pointer");
            Renderer arrow = MatchScene.Add<MeshRenderer>("arrow", pointer);
            var listener = pointer.AddComponent<TutorialListener>();
            listener.m_SequenceID = "fight"; listener.m_Visible = TutorialListener.Visibility.ONLY_DURING_SEQUENCE;
            pointer.SetActive(true);
            Depot home = MatchScene.Add<SphereCollider>("depot").gameObject.AddComponent<Depot>();
            var saved = MatchScene.Record<int, int, float, string>("EndAPI:SetOption");

            MatchScene.Run(1f);
            Assert.False(arrow.enabled);
            Assert.Single(Object.FindObjectsOfType<Spawnable>());   // only the ship: spawning held
            MatchScene.Run(1.5f);   // the welcome times out and hands over to "fight"
            Assert.True(arrow.enabled);
            MatchScene.Run(1f);
            Assert.Equal(4, Object.FindObjectsOfType<Spawnable>().Length);

            home.SendMessage("OnTriggerEnter", ship.GetComponent<Collider>());
            MatchScene.Run(0.1f);
            Assert.False(arrow.enabled);
            Messenger.BroadcastToAllListeners("MarkTutorialComplete");
            Assert.Equal(172, Assert.Single(saved).Item1);
            Assert.Empty(MatchScene.Errors);
        }
        finally { TutorialManager.SetTutorialActive(false); }
    }
}
