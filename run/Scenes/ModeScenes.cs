// Start program: the zones of the game modes beyond DOTA, as the catalogue's zones name them — the capture zone (its points with their spawners,
// shields and turrets, the bases' teleporters to the points held, the HUD's discs, each base's gate whose capital shields the points drain,
// and the sections that break away once a gate's shields are down) and the ARAM zone (the DOTA zone's layout under the ARAM mode, its
// ships drawn at random); and what the start's watch shows of them.
using UnityEngine;
using static SceneKit;
using static ObjectiveScenes;

public static class ModeScenes
{
    public static void Register()
    {
        Scene("Zone-Capture", Capture);
        Scene("Zone-ARAM", () => ZoneScenes.Match<GameModeARAM>(false, mapID: 1331, players: 10));
    }

    // The DOTA zone's bases (without their shield batteries) under the capture mode, three points between them (their spawners give the point
    // of its owner, with a shield and a turret for a held one), per base a teleporter to each point it holds, the HUD's disc pair per point,
    // each core a gate behind capital shields that drain while the other team holds more points, and per base a section that breaks away
    // once those shields are down.
    static void Capture()
    {
        GameObject[] bases = ZoneScenes.Match<GameModeCapture>(false, mapID: 1330, players: 10);
        var shields = new Transform[2];
        GameObject unused = Obj("Unused", Obj("DOTA"));
        unused.SetActive(false);
        for (int team = 0; team < 2; team++)
        {
            int t = team;
            Transform[] objectives = bases[1 - t].GetComponent<AIPlayerSpawner>().m_Targets;   // the other base's bots aim at this base's batteries, then its core
            objectives[0].parent = objectives[1].parent = unused.transform;   // no batteries here: the points drain the shields
            GameObject core = objectives[2].gameObject;
            View(core, 900 + t);
            Add<NetherGate>(core, g => g.m_TeamID = t);
            shields[t] = core.transform.Find("CapitalShields");
            View(shields[t].gameObject, 902 + t);
            Add<CapitalShieldsPool>(shields[t].gameObject, p => { p.m_Max = 600f; p.m_CapturePointDecayPerDifference = new[] { -1, -5, -10, -20, -20 }; });
            Add<NetherGateHealthBar>(Obj("GateBar" + t), b => { b.m_TeamID = t; b.m_UIProgressBar = Add<UIProgressBar>(b.gameObject); });
        }
        GameObject neutral = Point(-1), light = Point(TeamManager.LightTeamID), dark = Point(TeamManager.DarkTeamID), turret = Turret(), shield = Shield();
        GameObject hud = Obj("CaptureHUD");
        for (int id = 1; id <= 3; id++)
        {
            int i = id;
            GameObject spawner = Obj("CapturePointSpawner" + i);
            spawner.transform.position = new Vector3((i - 2) * 250f, i == 2 ? -150f : 150f, 0f);   // one by each base, one between them off the centre
            GameObject turretAt = Obj("TurretSpot", spawner);
            turretAt.transform.position = spawner.transform.position + new Vector3(0f, 40f, 0f);
            Add<CapturePointSpawner>(spawner, s =>
            {
                s.m_SpawnerID = i;
                s.m_PreRandomPosition = true;   // the point at the spawner, the turret at its spot
                s.m_NeutralCapturePoint = neutral;
                s.m_LightCapturePoint = light;
                s.m_DarkCapturePoint = dark;
                s.m_LightTurret = s.m_DarkTurret = turret;
                s.m_LightShield = s.m_DarkShield = shield;
                s.m_TurretTransforms = new[] { turretAt.transform };
            });
            Add<CapturePointAISpawner>(spawner);
            GameObject listener = Obj("Point" + i, hud);
            Add<CapturePointHUDListener>(listener, l => { l.m_SpawnerID = i; l.m_RedDisc = Obj("RedDisc", listener); l.m_BluDisc = Obj("BluDisc", listener); });
            for (int team = 0; team < 2; team++) Teleporter(bases[team], team, i);
        }
        // The level's placeholders: each base's section, shown offline and on clients (the server keeps none); its monitor breaks it once the
        // gate's shields are gone (on a client when the server says so).
        GameObject sections = Obj("Sections");
        for (int team = 0; team < 2; team++)
        {
            int t = team;
            GameObject section = Obj("Section" + t, sections), whole = Obj("Whole", section), broken = Obj("Broken", section);
            section.transform.position = bases[t].transform.position;
            Add<MeshRenderer>(whole); Add<MeshRenderer>(broken);
            Add<MeshSwapper>(section, m => { m.m_ObjectStart = whole; m.m_ObjectEnd = broken; });
            Add<Animation>(section, a => { a.clip = new AnimationClip { name = "Break" }; a.playAutomatically = false; });   // its curve swaps the meshes (the stand-in poses nothing)
            section.SetActive(false);
            GameObject monitor = Obj("SectionMonitor" + t);
            View(monitor, 904 + t);
            Add<BreakawaySectionMonitor>(monitor, m => { m.m_BreakawaySection = section; m.m_MonitorObjects = new[] { shields[t] }; });
        }
        Add<DestroyChildrenNetworked>(sections, d => d.m_KillCondition = DestroyChildrenNetworked.KillObjects.Destroy_On_Server);
    }

    // A prefab the server instantiates on every client (by its name, under Resources).
    static GameObject Networked(string name, System.Action<GameObject> build)
    {
        GameObject prefab = PlayerLoop.MakePrefab(name, go => { build(go); Add<uLink.NetworkView>(go); });
        Resources.Add(name, prefab);
        return prefab;
    }

    // A capture point of an owner (-1 neutral): its trigger area, the point and its progress ring.
    static GameObject Point(int owner) => Networked("CapturePoint" + (owner < 0 ? "Neutral" : owner == 0 ? "Light" : "Dark"), go =>
    {
        Add<SphereCollider>(go, c => { c.isTrigger = true; c.radius = 40f; });
        Add<Spawnable>(go, s => { s.m_Team = owner; s.m_DiscriptorText = "CapturePoint"; });
        Add<CapturePoint>(go, p => { p.m_OwningTeam = owner; p.m_UnitsToCapture = 20; });
        Add<Animation>(go).AddClip(new AnimationClip(), "Anim_CapturePoint-progress");
        Add<CapturePointIndicator>(go);
    });

    // A held point's turret, and its shield, standing while the turret does.
    static GameObject Turret() => Networked("CapturePointTurret", go =>
    {
        Add<SphereCollider>(go, c => c.radius = 10f);
        Add<Spawnable>(go, s => s.m_DiscriptorText = "Turret");
        Add<EnergyPool>(go, e => { e.m_Current = e.m_Max = 300f; e.m_RegenerationAmount = 0f; e.m_BonusPerLevel = 0f; });
        Add<KillTag>(go, k => k.m_KillTagType = KillTag.KillTagType.DotaTower);
        Add<AggroList>(go);
    });

    static GameObject Shield() => Networked("CapturePointShield", go =>
    {
        Add<Spawnable>(go, s => { s.m_DiscriptorText = "Shield"; s.DestroySelfWhenImmunityGone = true; });
        Add<CapturePointShield>(go);
    });

    // A base's teleporter to a point: off until its team holds the point, then it sends the team's ships that wait on it there.
    static void Teleporter(GameObject home, int team, int spawnerId)
    {
        GameObject pad = Obj("Teleporter" + spawnerId, home);
        pad.transform.position = home.transform.position + new Vector3(0f, (spawnerId - 2) * 30f, 0f);
        View(pad, 910 + 10 * team + spawnerId);
        Add<BoxCollider>(pad, c => { c.isTrigger = true; c.size = new Vector3(20f, 20f, 10f); c.enabled = false; });
        Add<Spawnable>(pad, s => s.m_Team = team);
        Add<CapturePointTeleporter>(pad, p => { p.m_SpawnerID = spawnerId; p.m_BlueTeamVisuals = Obj("Blue", pad); p.m_RedTeamVisuals = Obj("Red", pad); });
    }

    /// <summary>What the start's watch shows of a capture match: each point's owner (its progress while neutral), each team's capital shields and
    /// gate (the HUD bar's share), and each base's section (broken once its monitor has broken it).</summary>
    public static string Watch()
    {
        var spawners = Object.FindObjectsOfType<CapturePointSpawner>();
        if (spawners.Length == 0) return "";
        System.Array.Sort(spawners, (a, b) => a.m_SpawnerID.CompareTo(b.m_SpawnerID));
        CapturePoint[] points = Object.FindObjectsOfType<CapturePoint>();
        var line = new System.Text.StringBuilder(" points");
        foreach (CapturePointSpawner s in spawners)
        {
            CapturePoint p = System.Array.Find(points, c => (c.transform.position - s.transform.position).sqrMagnitude < 1f);   // a client's copy has no spawner
            line.Append(" " + s.m_SpawnerID + ":" + (p == null ? "?" : p.m_OwningTeam < 0 ? "-" + (p.GetPercentCaptured() > 0f ? "(" + (p.GetPercentCaptured() * 100f).ToString("0") + "%)" : "") : "t" + p.m_OwningTeam));
        }
        for (int team = 0; team < 2; team++)
        {
            int t = team;
            float current = 0f, max = 0f;
            Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref t, ref current, ref max);
            NetherGateHealthBar bar = System.Array.Find(Object.FindObjectsOfType<NetherGateHealthBar>(), b => b.m_TeamID == t);
            GameObject section = GameObject.Find("Sections/Section" + t);
            line.Append("; t" + t + " shields " + current.ToString("0") + " gate " + (bar != null ? (bar.m_UIProgressBar.Value * 100f).ToString("0") + "%" : "-")
                + " section " + (section == null ? "-" : Broken(t) ? "broken" : "whole"));
        }
        return line.ToString();
    }

    /// <summary>Whether a base's section broke away: its monitor's requirement failed (on a client, as the server said).</summary>
    public static bool Broken(int team) => !(bool)typeof(BreakawaySectionMonitor).GetField("m_MonitorOkay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
        .GetValue(GameObject.Find("SectionMonitor" + team).GetComponent<BreakawaySectionMonitor>());
}
