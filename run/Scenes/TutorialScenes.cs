// Start program: the basic tutorial's steps in the tutorial zones — the tutorial manager, the popups chained by sequence
// (welcome, fly through the gate, well done), the gate that shows during its step and reports the ship flying in, and the end that names the player's team the winner and closes the match.
using UnityEngine;
using static SceneKit;

public static class TutorialScenes
{
    public static void Steps()
    {
        TutorialManager manager = Add<TutorialManager>("TutorialManager", m => m.m_TutorialCompletionAchievement = Constants.Achievements.Proven);
        // 1. The welcome panel: Play (its listener's button) goes on, Skip asks first, then marks the tutorial done and leaves.
        TutorialPopup welcome = Popup("TutorialWelcome", "welcome", "fly", "WelcomePanelDismissed", 20f);
        welcome.m_IsFirstSequence = true;
        GameObject go = welcome.gameObject;
        Add<PanelTutorialWelcome>(go, w => w.m_EffectOnBringIn = HudScenes.Effect("WelcomeFX", 1f));
        Add<TutorialListener>(go, l => l.m_SequenceID = "welcome");
        Add<UIButton>(Obj("Play", go), b => { b.scriptWithMethodToInvoke = go.GetComponent<TutorialListener>(); b.methodToInvoke = "onStayWindowed"; });
        Add<UIButton>(Obj("Skip", go), b => { b.scriptWithMethodToInvoke = go.GetComponent<PanelTutorialWelcome>(); b.methodToInvoke = "Skip"; });
        BoxScenes.SceneBox("MessageBox_TutorialSkip");
        // 2. Fly through the gate at the middle of the map (shown only during this step); the step closes itself after a minute.
        Popup("PanelTutorialFly", "fly", "done", "TutorialGateReached", 60f);
        GameObject gate = Obj("TutorialGate");
        gate.transform.position = Vector3.zero;
        Add<BoxCollider>(gate, c => { c.isTrigger = true; c.size = new Vector3(40f, 200f, 20f); });
        Add<MeshRenderer>(gate);
        Add<TutorialListener>(gate, l => { l.m_SequenceID = "fly"; l.m_Visible = TutorialListener.Visibility.ONLY_DURING_SEQUENCE; l.m_TriggerEnterBroadcastMessage = "TutorialGateReached"; });
        // 3. Well done: the end's listener goes with its step; then, as a stage's end does, the player's team is named the winner and the match ends
        // (its end panel the victory's; the match end saves the tutorial as done).
        Popup("PanelTutorialDone", "done", "", "", 0f);
        Add<TutorialListener>("TutorialEnd", l => { l.m_SequenceID = "done"; l.m_DestroyAtSequence = true; l.m_MessageToBroadcastOnDeath = "TutorialEnd"; });
        Messenger.AddListener(manager.gameObject, "TutorialEnd", () =>
        {
            int team = -1;
            Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref team);
            Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref team);
            Messenger.BroadcastToAllListeners("RequestEndMatch");
        });
    }

    // A step: its panel, shown while the step runs; it closes on its dismiss event or after maxTime seconds (0: never), then starts the next.
    static TutorialPopup Popup(string name, string id, string next, string dismissEvent, float maxTime) =>
        Add<TutorialPopup>(HudScenes.Panel(name, null).gameObject, p =>
        {
            p.m_SequenceID = id; p.m_NextSequence = next; p.m_GenericDismissEvent = dismissEvent;
            p.m_MinTimeBeforeDismiss = 1f; p.m_MaxTimeToDismiss = maxTime;
        });
}
