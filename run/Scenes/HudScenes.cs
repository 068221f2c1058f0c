// Start program: the in-match HUD scene "UI - InGame" (values, clock, gold, radar and minimap, ability buttons with tooltips, the match end panels),
// the effect prefabs the HUD and the match spawn, the ship's and camera's parts that follow the player, and the boot's analytics, anti-cheat and fanfare pieces.
using System;
using UnityEngine;
using static SceneKit;

public static class HudScenes
{
    public static void Register() => Scene(ZoneScenes.Hud, InGame);

    static void InGame()
    {
        Add<UIManager>("UIManager");   // EZ GUI's input focus (the chat field's)
        GameObject ui = Obj("UIInGame");
        Add<UIInGame>(ui);
        // Score, kills, deaths, level, upgrade points and the respawn countdown: the StatsKeeper the game mode looks up by tag.
        GameObject stats = Obj("StatsKeeper", ui);
        stats.tag = "StatsKeeper";
        Add<StatsKeeper>(stats, s =>
        {
            s.m_ScoreUITextGauge = Gauge("Score", stats); s.m_NumKillsUITextGauge = Gauge("Kills", stats); s.m_NumDeathsUITextGauge = Gauge("Deaths", stats);
            s.m_LevelUITextGauge = Gauge("Level", stats); s.m_UpgradesUITextGauge = Gauge("Upgrades", stats);
            s.m_PanelRespawn = Panel("PanelRespawn", stats);
            s.m_RespawnTimeGauge = Add<UIGaugeTime>(Label("RespawnTime", s.m_PanelRespawn.gameObject).gameObject);
        });
        // The local ship's health and mana, the match clock, cargo and deposited gold.
        foreach (var (name, type) in new[] { ("Health", EnergyPool.Type.HEALTH), ("Mana", EnergyPool.Type.MANA) })
            Add<EnergyKeeper>(Obj(name, ui), k =>
            {
                k.m_IsPlayerHUD = true; k.m_EnergyTypeToMonitor = type; k.m_HideWhenInvulnerable = false;
                k.m_UIGaugeNumber = Gauge("Value", k.gameObject); k.m_UIProgressBar = Add<UIProgressBar>(Obj("Bar", k.gameObject));
            });
        GameObject clock = Label("Clock", ui).gameObject;
        Add<UIGaugeTime>(clock, g => g.m_CooldownMode = false);
        Add<GameTimerGauge>(clock);
        Add<ScrapKeeper>(Obj("Gold", ui), k =>
        {
            k.m_CargoUIGaugeNumber = Gauge("Cargo", k.gameObject); k.m_CargoUIProgressBar = Add<UIProgressBar>(Obj("CargoBar", k.gameObject));
            k.m_DepositedScrapUIGaugeNumber = Gauge("Deposited", k.gameObject); k.m_DepositedScrapUIProgressBar = Add<UIProgressBar>(Obj("DepositedBar", k.gameObject));
            k.m_DepositedScrapNeededUIGaugeNumber = Gauge("Needed", k.gameObject);
        });
        // The minimap: an orthographic camera over the whole map into a texture, shown on a panel that places the pings.
        Add<MinimapCamera>(Add<Camera>("MinimapCamera", c =>
        {
            c.orthographic = true; c.orthographicSize = 500f; c.targetTexture = new RenderTexture(256, 256, 0);
            c.transform.position = new Vector3(0f, 0f, -100f);
        }).gameObject);
        Add<PingDisplay>(Add<UIInteractivePanel>(Obj("Minimap", ui)).gameObject, p => { p._PingFX = Effect("PingFX", 5f); p.transform.localScale = new Vector3(20f, 20f, 1f); });
        // The ability buttons (a button per hardpoint: the ship's two, the weapon's two), each with its loadout's tooltip on hover.
        GameObject loadouts = Obj("PanelHUDLoadouts", ui);
        Add<PanelHUDLoadouts>(loadouts);
        for (int i = 0; i < 4; i++) Ability(loadouts, i);
        // The hull's upgrade button: a tap spends an upgrade point on the ship's next upgrade package.
        Add<UIButtonShipUpgrade>(Obj("ShipUpgrade", loadouts), b => b.m_GaugeUpgradeLevel = Gauge("Level", b.gameObject));
        Options(ui);
        // Chat in a match: the log of lines and the input field (Enter or the chat button opens it; slash commands go to the chat manager).
        GameObject chat = Obj("Chat", ui);
        ChatLineContainer line = Prefab("HudChatLine", go => Add<ChatLineContainer>(go, c => c.myText = Label("Text", go))).GetComponent<ChatLineContainer>();
        Add<ChatLog>(chat, l => { l.m_ChatScrollList = Add<UIScrollList>(Obj("Lines", chat)); l.chatLineContainerPrefab = line; });
        Add<ChatInputField>(Obj("ChatInput", chat), c => { c.myTextFieldChatInput = Add<UITextField>(Obj("Input", c.gameObject)); c.myPanel = Add<UIPanel>(c.gameObject); });
        MatchEnd(ui);
        ObjectiveScenes.Hud(ui);
        for (int i = 4; i < 9; i++) Ability(loadouts, i);   // the spells, home and potions (D, F, the home key, G, H): no upgrades, a tap fires them
    }

    static void Ability(GameObject loadouts, int index) => Add<UIButtonLoadout>(Obj("Ability" + index, loadouts), b =>
    {
        b.m_HardpointIndex = index;
        b.m_TapToFire = index >= 4;
        b.m_GaugeCooldown = Add<UIGaugeTime>(Label("Cooldown", b.gameObject).gameObject);
        b.m_GaugeUpgradeLevel = Gauge("Upgrade", b.gameObject);
    });

    // The options panel the Options button toggles: concede (online), and leave the match (offline at once; online after the leaver box's answer).
    static void Options(GameObject ui)
    {
        Add<PrefabLoaderButton>(Obj("ButtonOptions", ui), b => { b.m_SendDisplayMenu = false; b.m_MessageToSendOnPress = MsgKeys.ToggleOptions; });
        UIPanel options = Panel("PanelOptions", ui);
        UIPanel leaver = Panel("PanelLeaver", ui);
        Add<PanelOptions>(options.gameObject, o =>
        {
            o.m_QuitPanel = Add<UIPanel>(Obj("QuitPanel", options.gameObject));
            o.m_ButtonConcede = Button("Concede", o.m_QuitPanel.gameObject, o, "OnConcede");
            GameObject quit = Obj("Quit", o.m_QuitPanel.gameObject);
            o.m_ButtonQuit = Add<UIButton>(quit, b => { b.scriptWithMethodToInvoke = Add<UserPressedExit>(quit, e => { e.m_LeaverMenu = leaver; e.m_Delay = 0.5f; }); b.methodToInvoke = "UserClickedExit"; });
        });
        Leaver(leaver.gameObject, "Leaving a match in progress counts as a loss. Leave?");
    }

    /// <summary>A leaver panel's question and its two buttons: leave (with the leaver's penalty) or stay.</summary>
    public static SpriteText Leaver(GameObject panel, string question)
    {
        SpriteText message = Label("Message", panel);
        message.Text = question;
        GameObject leave = Obj("Leave", panel), stay = Obj("Stay", panel);
        Add<UIButton>(leave, b => { b.scriptWithMethodToInvoke = Add<UserPressedBanMe>(leave); b.methodToInvoke = "OnPress"; });
        Add<UIButton>(stay, b => { b.scriptWithMethodToInvoke = Add<UserPressedDontBanMe>(stay); b.methodToInvoke = "OnPress"; });
        return message;
    }

    // The end of a match: a surrender vote, the victory and defeat panels (one shows, by the local team), the reward choice, the scoreboard; Continue leads back to the start zone.
    static void MatchEnd(GameObject ui)
    {
        foreach (bool victory in new[] { true, false })
        {
            UIPanel panel = Panel(victory ? "PanelVictory" : "PanelDefeat", ui);
            Add<PanelVictoryOrDefeat>(panel.gameObject, p =>
            {
                p.isVictory = p.m_VictoryPanel = victory;
                p.audioEffect = Effect(victory ? "VictoryFX" : "DefeatFX", 3f);
                p.m_EndMessageText = Label("Message", panel.gameObject);
                p.m_ContinueButton = Button("Continue", panel.gameObject, p, "OnDisplayMatchEndScoreboard").gameObject;
            });
        }
        // A surrender vote: who started it, the votes, and the player's own vote.
        UIPanel concede = Panel("PanelConcede", ui);
        Add<PanelConcede>(concede.gameObject, c =>
        {
            GameObject go = concede.gameObject;
            c._Details = Label("Details", go); c._VotesFor = Label("For", go); c._VotesAgainst = Label("Against", go); c._VotesUndecided = Label("Undecided", go);
            c._ObjectsVisibleWhenVoting = new[] { Button("Accept", go, c, "OnVoteAccept").gameObject, Button("Deny", go, c, "OnVoteDeny").gameObject };
        });
        UIPanel rewards = Panel("PanelRewardSelect", ui);
        Add<PanelRewardSelect>(rewards.gameObject, r =>
        {
            GameObject go = rewards.gameObject;
            r.m_XpReward = Label("Xp", go); r.m_IgcReward = Label("Crystals", go); r.m_BattleMarkCount = Label("BattleMarks", go);
            r.m_BattleMarkButton = Button("BattleMark", go, r, "BattleMark");
            Button("Skip", go, r, "Skip");
        });
        UIPanel board = Panel("PanelScoreboard", ui);
        Add<PanelScoreboard>(board.gameObject, s =>
        {
            GameObject table = Obj("Table", board.gameObject);
            s.m_StatsTable = Add<StatsTableMultiplayer>(table, t =>
            {
                t.m_RowsScrollList = Add<UIScrollList>(Obj("Rows", table));
                t.m_DataRowTemplatePrefab = Prefab("ScoreRow", go =>
                {
                    Add<UIListItem>(go);
                    Add<UITableRow>(go);
                    foreach (UITableRow.DataColumns c in Enum.GetValues(typeof(UITableRow.DataColumns)))
                        Add<UITableCell>(Label(c.ToString(), go).gameObject, cell => cell.m_ColumnIndex = (int)c);
                    GameObject report = go.transform.Find(UITableRow.DataColumns.ReportButton.ToString()).gameObject;   // a report button on another player's row
                    Add<UIButton>(report, b => { b.scriptWithMethodToInvoke = Add<ButtonReportPlayer>(report); b.methodToInvoke = "OnPressed"; });
                });
            });
            Button("Continue", board.gameObject, s, "Continue");
        });
        // The match's summary (XP, crystals, masteries), which hands the match to the current mission: a panel of its own panel manager.
        GameObject summary = Obj("Summary", ui);
        Add<UIPanelManager>(summary);
        Add<PanelSummary>(Panel("PanelSummary", summary).gameObject, p => p._IgcValueText = Label("Crystals", p.gameObject));
        SocialScenes.Report(ui, "HudReasonEntry");   // the player report box a scoreboard row's report button opens
    }

    /// <summary>A ship's parts for the HUD: its point of interest (the camera follows the local one), its minimap contact, its death effect.</summary>
    public static void Ship(GameObject ship)
    {
        Add<POI>(ship);
        Add<UIRadarContact>(Obj("RadarContact", ship));
        ship.GetComponent<Spawnable>().m_DeathEffect = Effect("ExplosionFX", 2f);
    }

    /// <summary>The main camera's parts: it follows the points of interest (zooming between two heights) and points arrows at off-screen ships.</summary>
    public static void Camera(Camera cam)
    {
        Add<POIFollower>(cam.gameObject, f => f.m_CameraZoomWaypoints = new[]
        {
            new POIFollower.CameraWaypoint { Position = new Vector3(0f, 0f, -30f) }, new POIFollower.CameraWaypoint { Position = new Vector3(0f, 0f, -90f) },
        });
        // An arrow at the screen's edge toward each ship out of view (the ships' tag), the enemy's arrow for the other team's.
        Add<RadarArrows>(cam.gameObject, r =>
        {
            r.hoverOnScreen = false;
            r.ArrowList = new[] { Value<RadarArrows.ArrowDiscriptor>(a => { a.tagToFind = "Player"; a.friendlyArrow = new Texture2D(2, 2) { name = "FriendlyArrow" }; a.enemyArrow = new Texture2D(2, 2) { name = "EnemyArrow" }; }) };
        });
    }

    /// <summary>The boot scene's lasting pieces: the analytics hub (match metrics, events) and the anti-cheat handler. Its tracker on the desktop
    /// platforms is GameAnalytics (its tracker prefab made at the sign-in); Flurry and Localytics are Android plugins here, so they stay off.</summary>
    public static void Boot()
    {
        Add<MetricsAPI>("MetricsAPI", m =>
        {
            m.m_GameAnalyticsEnabled = true;
            m.m_GameAnalyticsPlatforms = new[] { PlatformExtraInfo.Platform.STEAM, PlatformExtraInfo.Platform.STANDALONE_WIN, PlatformExtraInfo.Platform.STANDALONE_OSX };
            m.m_GameAnalyticsTracker = Prefab("GA_SystemTracker", go => { });
        });
        Add<CheatDetectionHandler>("CheatDetectionHandler");
    }

    /// <summary>The menu's fanfare: played a second after the menu loads, on the button whose focus key a finished match or tutorial left.</summary>
    public static void Fanfare(GameObject ui)
    {
        Add<FanfareManager>(Obj("FanfareManager", ui));
        foreach (string key in new[] { "battle", "grounds" })
        {
            GameObject go = Obj("Fanfare-" + key, ui);
            Add<OptionOwnedUIToggle>(go, t => t.m_FocusKey = key);
            Add<FanfareListener>(go, l => l.m_FanfareBasicEffect = Effect("FanfareFX", 2f));
        }
    }

    /// <summary>An effect prefab: a sound of the given length played where it is spawned (a lightning bolt to its target when asked), back to its pool when done.</summary>
    public static BasicEffect Effect(string name, float seconds, bool lightning = false) => Prefab(name, go =>
    {
        Add<BasicEffect>(go);
        Add<AudioSource>(go, a => a.clip = new AudioClip { length = seconds });
        Add<AudioEmitter>(go);
        if (lightning) Add<Lightning>(Obj("Lightning", go), l => Add<LineRenderer>(l.gameObject));
    }).GetComponent<BasicEffect>();

    /// <summary>A launcher loadout's HUD and effect parts: its icon, its tooltip, and the effect its firing plays (a bolt to the target when it has one).</summary>
    public static void Loadout(Loadout l)
    {
        l.m_Icon = Prefab(l.name + "Icon", go => Add<PackedSprite>(go));
        l.m_TooltipPrefab = Tooltip<UITooltip_Loadout_FireBall>(l.name + "Tooltip");
        l.m_FireEffect = Effect(l.name + "FX", 0.5f, lightning: true);
    }

    /// <summary>A hull package's HUD parts: its icon and its tooltip (without the scrap fields: the package holds no scrap pool).</summary>
    public static void Hull(ShipUpgradePackage p)
    {
        p.m_Icon = Prefab(p.name + "Icon", go => Add<PackedSprite>(go));
        p.m_TooltipPrefab = Tooltip<UITooltip_Hull>(p.name + "Tooltip", "Text_Stats5", "Text_StatsNext5", "Text_StatsCargo", "Text_StatsCargoNext");
    }

    /// <summary>A loadout's tooltip prefab: its tooltip script over the text fields the tooltips fill (all but those left out).</summary>
    public static T Tooltip<T>(string name, params string[] without) where T : UITooltip => Prefab(name, go =>
    {
        Add<T>(go);
        foreach (string f in UITooltip.sStatFieldStrings) if (Array.IndexOf(without, f) < 0) Label(f, go);
        foreach (string f in UITooltip.sStatFieldNextStrings) if (Array.IndexOf(without, f) < 0 && go.transform.Find(f) == null) Label(f, go);
    }).GetComponent<T>();

    /// <summary>What the HUD shows now (for the start program's watch line).</summary>
    public static string Watch()
    {
        string Text(string path) => GameObject.Find(path)?.GetComponent<SpriteText>()?.Text ?? "-";
        return " hud: health " + Text("Health/Value") + " mana " + Text("Mana/Value") + " clock " + Text("Clock") + " gold " + Text("Gold/Deposited")
            + " score " + Text("StatsKeeper/Score") + " level " + Text("StatsKeeper/Level") + " kills " + Text("StatsKeeper/Kills")
            + " hull " + Text("PanelHUDLoadouts/ShipUpgrade/Level") + Status() + "; arrows " + Graphics.Drawn.FindAll(d => d.texture.name == "EnemyArrow").Count + " enemy"
            + "; effects " + Effects("HitFX") + " hit, " + Effects("PingFX") + " ping"
            + (UnityEngine.Camera.main == null ? "" : "; camera (" + UnityEngine.Camera.main.transform.position.x.ToString("0") + "," + UnityEngine.Camera.main.transform.position.y.ToString("0") + ")");
    }

    // The status effects on the local ship, by name.
    static string Status()
    {
        InputHandler hand = UnityEngine.Object.FindObjectOfType<InputHandler>();
        var effects = new System.Collections.Generic.List<StatusEffect>();
        if (hand != null && hand.m_GameObjectToControl != null) Messenger<System.Collections.Generic.List<StatusEffect>>.Broadcast(hand.m_GameObjectToControl, "GetStatusEffectList", ref effects, true);
        return " status " + (effects.Count == 0 ? "-" : string.Join(",", effects.ConvertAll(e => e.m_StatusName)));
    }

    // How many effects whose name ends so are playing.
    static int Effects(string kind) => Array.FindAll(UnityEngine.Object.FindObjectsOfType<BasicEffect>(), e => e.name.EndsWith(kind + "(Clone)")).Length;

    static SpriteText Label(string name, GameObject parent) => Add<SpriteText>(Obj(name, parent));

    static UIGaugeNumber Gauge(string name, GameObject parent) => Add<UIGaugeNumber>(Label(name, parent).gameObject, g => g.m_FormatString = "F0");

    static UIButton Button(string name, GameObject parent, MonoBehaviour script, string method) =>
        Add<UIButton>(Obj(name, parent), b => { b.scriptWithMethodToInvoke = script; b.methodToInvoke = method; });

    static readonly System.Collections.Generic.HashSet<GameObject> s_OutOfView = new System.Collections.Generic.HashSet<GameObject>();

    /// <summary>A HUD panel; the start program prints when one comes in, and keeps whether it is in view.</summary>
    public static UIPanel Panel(string name, GameObject parent) => Add<UIPanel>(Obj(name, parent), p =>
    {
        Track(p);
        p.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionStartDelegate(t =>
            Console.WriteLine("[panel] " + name + string.Concat(Array.ConvertAll(p.GetComponentsInChildren<SpriteText>(), l => l.Text == "" || l.transform.parent != p.transform ? "" : " " + l.name + " " + l.Text))));
    });

    /// <summary>Keeps whether a panel is in view (InView): out of view until brought in (BringIn), and again once dismissed (Dismiss).</summary>
    public static void Track(UIPanel p)
    {
        s_OutOfView.Add(p.gameObject);
        p.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionStartDelegate(t => s_OutOfView.Remove(p.gameObject));
        p.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).AddTransitionStartDelegate(t => s_OutOfView.Add(p.gameObject));
    }

    /// <summary>Whether the player could press on an object: any object there but a tracked panel out of view (a HUD panel, the menu's boost list), or one beneath it (the options' Quit), and
    /// the player report box's controls while it is open (from a report button's player until the report is sent).</summary>
    public static bool InView(GameObject go)
    {
        for (Transform t = go?.transform; t != null; t = t.parent) if (s_OutOfView.Contains(t.gameObject)) return false;
        return go != null && (!(go.GetComponentInParent<PanelPlayerReport>() is PanelPlayerReport report)
            || (long)typeof(PanelPlayerReport).GetField("m_ReportedEndAccountID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(report) >= 0);
    }

    static GameObject Prefab(string name, Action<GameObject> build) => PlayerLoop.MakePrefab(name, build);
}
