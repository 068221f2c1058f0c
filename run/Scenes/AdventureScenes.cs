// Start program: adventure — the menu's world map with its act buttons, the act's stage list, the stage's challenge panel, and the
// act scenes a stage loads: "Act<N>-BG" (a zone with the lives, challenges and the sub-map loader) and its sub-maps "Act<N>-<stage>".
using UnityEngine;
using static SceneKit;
using static MenuPanels;
using Menu = MainMenuManager.Menu;
using Entry = MainMenuManager.PanelEntry;

public static class AdventureScenes
{
    /// <summary>The acts of the backend's catalogue (options 1210-1212: act 1 with stages 1 and 2) and the world map's option (1200).</summary>
    static readonly int[] Acts = { 1 };
    const int Stages = 2, WorldMapOption = 1200;

    public static void Register()
    {
        foreach (int act in Acts)
        {
            int a = act;
            Scene("Act" + a + "-BG", () => Stage(a));
            for (int stage = 1; stage <= Stages; stage++) Scene("Act" + a + "-" + stage, SubMap);
        }
    }

    // The challenges a stage's options name ("time@90", "require@ids"); the default label "finish" is finishing the stage.
    static void Challenges(GameObject parent) => Add<ChallengeManager>(Obj("ChallengeManager", parent), m => m.m_ChallengeList = new[]
    {
        new ChallengeManager.ChallengeEntry { label = "time", challenge = Prefab<ChallengeTime>("ChallengeTime", c => c.m_TitleLocalizeTag = "UIAdventure_ChallengeTime") },
        new ChallengeManager.ChallengeEntry { label = "require", challenge = Prefab<ChallengeRequire>("ChallengeRequire", c => c.m_TitleLocalizeTag = "UIAdventure_ChallengeRequire") },
    });

    /// <summary>The adventure page: the world map (its background option) with a button per act, and the challenges the stage picks parse.</summary>
    public static void Map(MainMenuManager mm, GameObject p)
    {
        GameObject map = Obj("WorldMap", p);
        Add<WebUIImage>(map);
        Add<PanelWorldMap>(map, w => w.OptionID = WorldMapOption);
        foreach (int act in Acts)
        {
            GameObject button = Obj("Act" + act, map);   // a press: Act<N>.BringInActStages
            Add<UIButton>(button);
            Add<BringInActPanel>(button, b => b.m_ActNumber = act);
            Add<ActMapDisplay>(button, d => d.m_ActNumber = act);
        }
        Add<PanelAdventureMode>(p, a => a.PanelsToActivate = new[] { Add<UIPanel>(map) });
        Challenges(null);   // a root of the scene: the manager keeps its object from scene to scene (DontDestroyOnLoad keeps the root, under the page the whole menu)
        // The act's page and the stage's challenge panel stay awake out of view: each hears the broadcast that brings it in.
        GameObject ui = p.transform.parent.gameObject;
        GameObject actPanel = Obj("PanelAct", ui);
        mm.m_UIPanels[(int)Menu.Act] = new Entry { label = Menu.Act.ToString(), scenePanel = Add<UIPanel>(actPanel), type = Entry.Type.POPUP };
        Add<PanelAct>(actPanel, a =>
        {
            a.m_ActTitle = Label("Title", actPanel);
            a.m_ActStageList = Add<ActStageList>(Obj("Stages", actPanel), l =>
            {
                l.m_ScrollList = Add<UIScrollList>(Obj("List", l.gameObject));
                l.m_ItemPrefab = Prefab<ActStageItem>("ActStage", s =>
                {
                    s.m_StageTitle = Label("Title", s.gameObject); s.m_StarProgress = Label("Stars", s.gameObject); s.m_UnlockPcCost = Label("Cost", s.gameObject);
                    s.m_PlayMode = new[] { Add<UIButton>(Obj("Play", s.gameObject), b => { b.scriptWithMethodToInvoke = s; b.methodToInvoke = "LoadStage"; }).gameObject }; s.m_UnlockMode = new[] { Obj("Unlock", s.gameObject) }; s.m_LockStatus = new[] { Obj("Locked", s.gameObject) };
                });
            });
        });
        GameObject challengePanel = Obj("PanelActChallenge", ui);
        Add<UIPanel>(challengePanel);
        Add<PanelActChallenge>(challengePanel, c =>
        {
            c.m_TitleText = Label("Title", challengePanel);
            c.m_ChallengeList = Add<UIScrollList>(Obj("Challenges", challengePanel));
            c.m_DifficultyBtns = new[] { Add<UIRadioBtn>(Obj("Easy", challengePanel)), Add<UIRadioBtn>(Obj("Normal", challengePanel)), Add<UIRadioBtn>(Obj("Hard", challengePanel)) };
            c.m_ChallengeButtonPrefab = Prefab<PanelActChallengeButton>("ChallengeButton", b =>
            {
                Add<UIListItemContainer>(b.gameObject);
                b.m_TitleText = Label("Title", b.gameObject); b.m_OwnershipText = Label("Ownership", b.gameObject);
                b.m_ShowUnlocked = new[] { Obj("Play", b.gameObject) }; b.m_ShowLocked = new[] { Obj("Locked", b.gameObject) }; b.m_ShowDontOwn = new[] { Obj("BuyNow", b.gameObject) };
            });
        });
    }

    // An act's zone: a match without bot spawners, whose tutorial manager (no basic tutorial's steps) starts the chosen challenge; the hearts with the
    // died, out-of-lives and time-failed panels (each with resume/continue/exit), the purchase box a continue short of premium currency opens, and the
    // loader of the stage's sub-map.
    static void Stage(int act)
    {
        ZoneScenes.Match<GameModeDOTA>(true, () => Add<TutorialManager>("TutorialManager"));
        Challenges(null);
        Add<LoadSubMap>("LoadSubMap");
        GameObject ui = Obj("AdventureUI");
        Add<HeartKeeper>(ui, h =>
        {
            h.m_Hearts = new GameObject[h.m_NumberOfLives];
            for (int i = 0; i < h.m_Hearts.Length; i++) Add<MeshRenderer>(h.m_Hearts[i] = Obj("Heart" + (i + 1), ui));
            UIPanel Box(string name) { UIPanel box = HudScenes.Panel(name, ui); box.deactivateAllOnDismiss = true; box.gameObject.SetActive(false); return box; }
            h.m_DiedPanel = Box("Died"); h.m_OutOfLivesPanel = Box("OutOfLives"); h.m_TimeFailedPanel = Box("TimeFailed");
            h.m_DefeatMessage = Label("Defeat", ui); h.m_ReviveMessage = Label("Revive", ui);
        });
        PurchaseDialog(HudScenes.Panel("PurchaseDialog", ui));
    }

    static readonly System.Collections.Generic.Dictionary<string, string> s_Lists = new System.Collections.Generic.Dictionary<string, string>();

    /// <summary>What the act's page and the stage's challenge panel list, printed when it changes: each stage's title and state
    /// (play, unlock for its cost, locked) and each challenge's title and state (play, buy now, locked); and a stage's lives left.</summary>
    public static void Show()
    {
        string Shown(GameObject[] objects, string what) => System.Array.Exists(objects, o => o.activeSelf) ? what : null;
        void List<T>(string panel, System.Converter<T, string> row) where T : Component
        {
            GameObject p = GameObject.Find(panel);
            T[] items = p == null || !p.activeInHierarchy ? new T[0] : p.GetComponentsInChildren<T>();
            string line = items.Length == 0 ? null : string.Join(", ", System.Array.ConvertAll(items, row));
            if (line != (s_Lists.TryGetValue(panel, out string was) ? was : null) && (s_Lists[panel] = line) != null) System.Console.WriteLine("[panel] " + panel + " " + line);
        }
        List<HeartKeeper>("AdventureUI", h => "lives " + System.Array.FindAll(h.m_Hearts, heart => heart.GetComponent<Renderer>().enabled).Length + " of " + h.m_Hearts.Length);
        List<ActStageItem>("PanelAct", s => s.m_StageTitle.Text + " (" + (Shown(s.m_PlayMode, "play") ?? Shown(s.m_UnlockMode, "unlock " + s.m_UnlockPcCost.Text) ?? "locked") + ")");
        List<PanelActChallengeButton>("PanelActChallenge", b => b.m_TitleText.Text + " (" + (Shown(b.m_ShowUnlocked, "play") ?? Shown(b.m_ShowDontOwn, "buy now") ?? "locked") + ")");
    }

    /// <summary>Whether a stage's died, out-of-lives or time-failed panel waits for the player (the start program's presses then go on).</summary>
    public static bool PanelUp() => System.Array.Exists(Object.FindObjectsOfType<HeartKeeper>(),
        h => h.m_DiedPanel.gameObject.activeInHierarchy || h.m_OutOfLivesPanel.gameObject.activeInHierarchy || h.m_TimeFailedPanel.gameObject.activeInHierarchy);

    /// <summary>Whether the player could press on an object: the stage's lives (AdventureUI) only while one of its panels is up.</summary>
    public static bool InView(string name) => name != "AdventureUI" || PanelUp();

    // A stage's own part of the map: its chest, opened (its boosts rewarded) when the stage's scenario shows it on completion.
    static void SubMap()
    {
        GameObject stage = Obj("Stage"), chest = Obj("StageChest", stage);
        Add<BoostCollectable>(chest);
        chest.SetActive(false);
        ObjectiveScenes.Scenario(stage, chest);
    }
}
