// Start program: what a match is played for, as the zones hold it — gold carried home and deposited for levels, each base's core behind its
// shields and batteries, bounties and killing sprees, alerts, the team kill counts and the kill feed, and the adventure stages' scenarios.
using UnityEngine;
using static SceneKit;

public static class ObjectiveScenes
{
    // A ship's gold: its cargo (deposited at its team's depot toward the next level), its pickup reach, the bounty its killers' team gets
    // by its level, and its cargo dropped where it dies; its kill taunt and killing spree effects (a server starts them through the ship's view).
    public static void Ship(GameObject ship)
    {
        Add<ScrapPool>(ship);
        Add<Collector>(ship, c => c.m_Radius = 20f);
        Add<BountyOnDeath>(ship, b => b.bountyLevels = new[] { 300, 350, 400, 450, 500, 550, 600, 650, 700, 750, 800, 850, 900, 950, 1000 });
        Add<DropScrapPoolOnDeath>(ship, d => d.m_ScrapCollectablePrefabs = new[] { Gold(100) });
        Add<Taunter>(ship, t => t.m_KillTauntEffect = HudScenes.Effect("KillTauntFX", 1f));
        Add<KillingSpreeHandler>(ship, k =>
        {
            k.m_KillingSpreeStartEffect = HudScenes.Effect("SpreeStartFX", 1f); k.m_KillingSpreeEffect = HudScenes.Effect("SpreeFX", 5f); k.m_KillingSpreeStopEffect = HudScenes.Effect("SpreeStopFX", 1f);
        });
    }

    /// <summary>A gold pickup of the given worth (the gold source's, and what ships and creeps drop).</summary>
    public static ScrapCollectable Gold(int worth) => PlayerLoop.MakePrefab("Gold" + worth, go =>
    {
        Add<SphereCollider>(go, c => { c.isTrigger = true; c.radius = 2f; });
        Add<Spawnable>(go, s => s.m_DiscriptorText = "Gold");
        Add<ScrapCollectable>(go, g => g.m_Worth = worth);
    }).GetComponent<ScrapCollectable>();

    // The zone-wide parts: the Arbiter (game mode, player mode, killing spree threshold) and the gold source, a neutral spawner keeping
    // gold lying between the bases.
    public static void Zone(GameMode mode)
    {
        Add<Arbiter>("Arbiter", a => a.m_GameMode = mode);
        var source = Obj("GoldSource");
        Add<BoxCollider>(source, c => { c.isTrigger = true; c.size = new Vector3(400f, 200f, 10f); });
        Add<BatchSpawner>(source, s =>
        {
            s.m_SpawnablePrefabs = new[] { Gold(200).GetComponent<Spawnable>() };
            s.m_MaxNumberAlive = 12;
            s.m_BatchSize = 3;
            s.m_NumBatchesToSpawn = 1000;
            s.m_SpawnTimeInterval = 5f;
            s.m_PreRandomPosition = true;
            s.m_SpawnAtZeroHeight = true;
        });
    }

    static GameObject[] s_Bases = new GameObject[2];
    static Transform[][] s_Objectives = new Transform[2][];

    // A base's objectives: its depot (deposit, heal, mana, invulnerability for its team), two shield batteries and the core, immune while its
    // capital shields stand (they go down with the last battery), whose death ends the match for the other team. Once both bases stand,
    // each team's bots aim at the other's batteries, then its core.
    public static void Base(GameObject home, int team)
    {
        Add<Depot>(home, d => d.m_Team = team);
        Vector3 at = home.transform.position;
        var batteries = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject battery = Structure("ShieldBattery" + team + i, team, at + new Vector3(team == 0 ? 80f : -80f, i == 0 ? 60f : -60f, 0f), 500f, KillTag.KillTagType.DotaShield, 210 + 10 * team + i);
            Add<ShieldBattery>(battery, b => { b.teamID = team; b.shieldsLostOnDestroy = -500f; });
            battery.GetComponent<EnergyPool>().alertOnDestroyType = Alert.AlertType.Destroyed_ShieldBattery;
            batteries[i] = battery.transform;
        }
        GameObject core = Structure("Core" + team, team, at, 1200f, KillTag.KillTagType.DotaBase, 212 + 10 * team);
        core.GetComponent<EnergyPool>().alertOnDamageType = Alert.AlertType.UnderAttack_Base;
        Add<KillGameOver>(core, k => k.m_WinningTeam = 1 - team);
        GameObject shields = Obj("CapitalShields", core);
        View(shields, 213 + 10 * team);
        Add<Spawnable>(shields, s => { s.m_Team = team; s.m_ImmunityObjects = batteries; });
        Add<CapitalShieldsPool>(shields, p => { p.m_TeamID = team; p.alertOnDestroyType = Alert.AlertType.UnderAttack_CoreShieldsDown; });
        core.GetComponent<Spawnable>().m_ImmunityObjects = new[] { shields.transform };

        if (team == 0) s_Bases[1] = null;
        s_Bases[team] = home;
        s_Objectives[team] = new[] { batteries[0], batteries[1], core.transform };
        if (s_Bases[0] == null || s_Bases[1] == null) return;
        for (int t = 0; t < 2; t++)
        {
            AIPlayerSpawner bots = s_Bases[t].GetComponent<AIPlayerSpawner>();
            if (bots != null) bots.m_Targets = s_Objectives[1 - t];   // the core last: the bots go for it once it is no longer immune
        }
    }

    // A structure: body, team, health that does not regenerate, its kill tag, the aggro list that names its killer, and its network view.
    static GameObject Structure(string name, int team, Vector3 at, float health, KillTag.KillTagType tag, int view)
    {
        GameObject go = Obj(name);
        View(go, view);
        go.transform.position = at;
        Add<SphereCollider>(go, c => c.radius = 15f);
        Add<Spawnable>(go, s => { s.m_Team = team; s.m_DiscriptorText = name; });
        Add<EnergyPool>(go, e => { e.m_Current = e.m_Max = health; e.m_RegenerationAmount = 0f; e.m_BonusPerLevel = 0f; });
        Add<KillTag>(go, k => k.m_KillTagType = tag);
        Add<AggroList>(go);
        return go;
    }

    // A scene object's network view, its fixed id the same in the server and the clients (the server sends its immunity, death and announcements through it).
    public static void View(GameObject go, int id) => Add<uLink.NetworkView>(go, v => v.viewID = new uLink.NetworkViewID(id));

    // The HUD's part: the ability buttons' upgrade buttons (shown while the player has a point to spend on the slot, which its upgrade hotkey
    // then spends), the alerts panel and its manager with an alert per kind the zone raises, the team kill counts, the kill feed (the
    // chat and notification lists showing the zone's chat manager's lines) and the killing spree announcer (the server relays a spree to it).
    public static void Hud(GameObject ui)
    {
        foreach (UIButtonLoadout ability in ui.transform.Find("PanelHUDLoadouts").GetComponentsInChildren<UIButtonLoadout>(true))
            ability.m_ButtonUpgradeAvailable = Add<UIButton>(Obj("Upgrade", ability.gameObject));
        GameObject panel = HudScenes.Panel("PanelAlerts", ui).gameObject;
        PanelAlerts alerts = Add<PanelAlerts>(panel, p => p.displayText = new[] { Add<SpriteText>(Obj("Text", panel)) });
        Add<AlertManager>(Obj("AlertManager", ui), m =>
        {
            m.masterPanel = alerts;
            m.alertPrefabs = new[]
            {
                AlertPrefab(Alert.AlertType.UnderAttack_Base),
                AlertPrefab(Alert.AlertType.UnderAttack_CoreShieldsDown),
                AlertPrefab(Alert.AlertType.Destroyed_ShieldBattery),
            };
        });
        GameObject kills = Obj("KillsKeeper", ui);
        Add<KillsKeeper>(kills, k => k.m_GaugesByTeam = new[] { Add<UIGaugeNumber>(Obj("Team0", kills)), Add<UIGaugeNumber>(Obj("Team1", kills)) });
        GameObject spree = Obj("KillingSpreeAnnouncer", ui);
        View(spree, 200);
        Add<KillingSpreeAnnouncer>(spree, a => { a.m_AnnouncePanel = HudScenes.Panel("PanelKillingSpree", spree); a.m_AnnounceEffect = HudScenes.Effect("SpreeAnnounceFX", 2f); });
        GameObject feed = Obj("KillFeed", ui);
        ChatLineContainer line = PlayerLoop.MakePrefab("FeedLine", go => Add<ChatLineContainer>(go, c => c.myText = Add<SpriteText>(go))).GetComponent<ChatLineContainer>();
        Add<ChatLog>(feed, l =>
        {
            l.m_ChatScrollList = Add<UIScrollList>(Obj("Chat", feed));
            l.m_NotifyScrollList = Add<UIScrollList>(Obj("Notify", feed));
            l.chatLineContainerPrefab = line;
        });
    }

    /// <summary>An adventure stage's scenario: deliver gold home, then reach the beacon by the enemy's base (a trigger volume per team, each
    /// counting its team's ship), guarded by enemy creeps that spawn by it once the player's ship crosses the middle of the map. Its completion
    /// shows the stage's popup, which reports the stage won (the player's team the winner, the match's end, the stage's completion to the web
    /// API); the chest opens a moment later, once the completion is in.</summary>
    public static void Scenario(GameObject stage, GameObject chest)
    {
        GameObject go = Obj("Scenario", stage);
        ScenarioObjective reach = Objective(go, "Reach the beacon", ScenarioObjective.ObjectiveTypeEnum.Triggered, 1, true);
        ScenarioObjective deliver = Objective(go, "Deliver 500 gold", ScenarioObjective.ObjectiveTypeEnum.Deliver, 500, false, reach);
        Add<Scenario>(go, s => { s.m_ScenarioName = stage.name; s.m_Objectives = new[] { deliver, reach }; s.m_EndsMatch = false; });
        for (int team = 0; team < 2; team++)
        {
            GameObject beacon = Obj("Beacon" + team, stage), volume = Obj("Volume", beacon);
            ContentTrigger reached = Trigger(beacon, ContentTrigger.TriggerType.Collision, ContentTrigger.TriggerActionType.ObjectiveIncrement, reach.gameObject);
            reached.m_ValidTeam = team;
            reached.m_OneShotTrigger = false;   // a beacon reached before the gold is delivered counts again later
            Add<SphereCollider>(volume, c => { c.isTrigger = true; c.radius = 100f; });
            Add<ContentTriggerCollider>(volume, c => c.m_myContentTrigger = reached);
            beacon.transform.position = new Vector3(team == 0 ? 300f : -300f, 0f, 0f);
        }
        GameObject guards = Obj("Guards", stage), middle = Obj("Middle", stage);
        guards.transform.position = stage.transform.Find("Beacon0").position;
        Add<BoxCollider>(guards, c => { c.isTrigger = true; c.size = new Vector3(40f, 40f, 10f); });
        Add<BatchSpawner>(guards, b =>
        {
            b.m_Team = 1;
            b.m_SpawnerTag = stage.name;
            b.m_ActiveAtStart = false;
            b.m_SpawnablePrefabs = new[] { ShipPrefabs.Creep() };
            b.m_NumBatchesToSpawn = -1; b.m_BatchSize = 3; b.m_MaxNumberAlive = 6;
            b.m_SpawnTimeInterval = 10f;
            b.m_SpawnsAI = true;
            b.m_Targets = new[] { guards.transform };
        });
        Add<BoxCollider>(middle, c => { c.isTrigger = true; c.size = new Vector3(20f, 400f, 10f); });
        Add<AITriggerSpawnByTag>(middle, t => t.m_AISpawnTag = stage.name);
        GameObject won = Obj("StageWon", stage);
        Add<TutorialPopup>(won, p => { p.m_SequenceID = won.name; p.m_IsFirstSequence = true; p.m_SendAdventureComplete = true; });
        won.SetActive(false);
        foreach (GameObject shown in new[] { won, chest })
        {
            ContentTrigger open = Trigger(Obj("Show" + shown.name, stage), ContentTrigger.TriggerType.ObjectiveComplete, ContentTrigger.TriggerActionType.Activate, shown);
            open.m_AnyObjective = false;
            open.m_TriggerObjectiveName = reach.m_ObjectiveName;
            open.m_TriggerDelay = shown == chest ? 2f : 0f;
        }
    }

    static ScenarioObjective Objective(GameObject scenario, string name, ScenarioObjective.ObjectiveTypeEnum type, int required, bool locked, params ScenarioObjective[] unlocks) =>
        Add<ScenarioObjective>(Obj(name, scenario), o => { o.m_ObjectiveName = o.m_Description = name; o.m_Type = type; o.m_RequiredCount = required; o.m_Locked = locked; o.m_UnlockedObjectives = unlocks; });

    static ContentTrigger Trigger(GameObject go, ContentTrigger.TriggerType type, ContentTrigger.TriggerActionType action, GameObject target) => Add<ContentTrigger>(go, t =>
    {
        t.m_Type = type;
        t.m_TriggerActions = new System.Collections.Generic.List<ContentTrigger.TriggerAction>
        {
            new ContentTrigger.TriggerAction { m_TriggerType = action, m_TargetGameObjects = new System.Collections.Generic.List<GameObject> { target }, m_ObjectiveIncrementAmount = 1 },
        };
    });

    /// <summary>The start program's ear on a match: prints the kill feed's lines, the other chat and notification lines, and the bounties paid.</summary>
    public static void Listen()
    {
        var ear = new GameObject("ObjectiveEar");
        Object.DontDestroyOnLoad(ear);
        Messenger<ChatEntry>.AddListener(ear, MsgKeys.LogChatEntryLine, (ref ChatEntry e) =>
        {
            string text = System.Text.RegularExpressions.Regex.Replace(e.Text, @"\[#\w+#\]", "");
            System.Console.WriteLine(e.Type == ChatManager.MessageType.NOTIFICATION_PLAYER_DEATH ? "[feed] " + text : "[chat] " + (string.IsNullOrEmpty(e.Name) ? "" : e.Name + ": ") + text);
        });
        Messenger<BountyOnDeath.BountyParams>.AddListener(ear, MsgKeys.RewardTeamBounty, (ref BountyOnDeath.BountyParams b) =>
        {
            PlayerNode victim = null;
            Messenger<PlayerNode>.Broadcast(b.DestroyedObject, "GetPlayerNode", ref victim, true);
            System.Console.WriteLine("[bounty] " + b.BountyAmount + " gold to team " + b.ReceivingTeam + " for " + (victim != null ? victim.Metrics.Handle : b.DestroyedObject.name)
                + (b.DestroyingPlayerNode != null ? ", killed by " + b.DestroyingPlayerNode.Metrics.Handle : ""));
        });
    }

    /// <summary>What the start program's watch shows of a player: level, kills and deaths, gold carried and deposited toward the next level.</summary>
    public static string Status(PlayerNode p, Spawnable ship)
    {
        ScrapPool gold = ship != null ? ship.GetComponent<ScrapPool>() : null;
        return " " + p.Metrics.Handle + " L" + p.Metrics.Level + " k" + p.Metrics.Totals.TotalKills + "/d" + p.Metrics.Totals.TotalDeaths
            + (gold != null ? " $" + gold.GetCurrentScrapInCargo() + "+" + gold.GetDeposited() : "");
    }

    // An alert's text comes from the language file by its keys (Alert_<type>, Alert_<type>_Enemy).
    static Alert AlertPrefab(Alert.AlertType type) => PlayerLoop.MakePrefab("Alert" + type, go =>
        Add<Alert>(go, a => { a.typeOfAlert = type; a.localizationCodeFriendly = "Alert_" + type; a.localizationCodeEnemy = "Alert_" + type + "_Enemy"; a.displayTime = 4f; })).GetComponent<Alert>();
}
