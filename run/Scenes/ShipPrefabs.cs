// Start program: the placeholder prefabs a match is played with — the ships (body, flight, health and mana, hardpoints with
// their loadouts, upgrade package, kill tag, aggro list, visibility), the weapons with their loadouts, the launchers and the
// projectiles they fire, the visibility trigger the game mode hands out, and the lane creeps with their drops.
using UnityEngine;
using static SceneKit;

public static class ShipPrefabs
{
    // A prefab also registered under Resources by its name (uLink instantiates a server's spawns by prefab name).
    public static GameObject Prefab(string name, int optionId, System.Action<GameObject> build = null)
    {
        GameObject prefab = PlayerLoop.MakePrefab(name, go =>
        {
            // Its skins: its own (the default), then the catalogue's skins of it (the Ember dragon's, option 1106), as the skin buttons index them.
            Add<SkinList>(go, s => { s.m_ShipOptionID = optionId; s.m_Skins = System.Array.ConvertAll(optionId == 1102 ? new[] { optionId, 1106 } : new[] { optionId }, id => new SkinList.Skin { m_OptionID = id }); });
            build?.Invoke(go);
        });
        Resources.Add(name, prefab);
        return prefab;
    }

    // A ship: body and collider, flight, health and mana, the dragon's two loadouts and the weapon's two (the weapon the player
    // picks replaces the last two), its upgrade package, the spawn/stats parts the spawners call, kill tag and aggro list for
    // kill credit, the visibility trigger bots see by, the local player's control, and its replication (the login data it is instantiated with).
    public static GameObject Ship(string name, int optionId, GameObject weapon) => Prefab(name, optionId, go =>
    {
        Add<Rigidbody>(go, r => r.drag = 2f);
        Add<SphereCollider>(go, c => c.radius = 10f);
        go.tag = "Player";   // the tag the camera's radar arrows look for
        Add<Ship>(go, s => s.botsCanSelect = true);
        Add<Spawnable>(go, s => { s.m_CanBePlayer = true; s.m_UsesVisibility = true; });
        Add<KillTag>(go, k => k.m_KillTagType = KillTag.KillTagType.Player);
        Add<AggroList>(go);
        Add<Stats>(go);
        Add<Respawn>(go);   // its death hands the respawn time on (none of its own: the level's extra), which the game server waits out
        Pools(go, 1000f, 200f);
        Add<Thruster>(go, t => t.m_MaxNormalSpeed = 80f);
        Loadout[] weaponLoadouts = weapon.GetComponent<Weapon>().m_Loadouts;
        Add<Hardpoints>(go, h =>
        {
            h.m_LoadoutPrefabs = new[] { Launcher(name + "Breath", 120f, 25f, 0.8f, 1, Projectile.OriginatorType.SHIP), Launcher(name + "Blast", 250f, 60f, 4f, 0, Projectile.OriginatorType.SHIP), weaponLoadouts[0], weaponLoadouts[1] };
            h.m_ShipUpgradePackagePrefab = Package(name + "Package", 0);
            h.m_TierLoadouts = Tiers(name);
        });
        Add<Player>(go);
        HudScenes.Ship(go);
        Add<uLink.NetworkView>(go);
        Add<NetworkHints>(go, h => { h.useInitialPlayerData = true; h.useInitialSpawnableData = false; });
        ObjectiveScenes.Ship(go);
    });

    /// <summary>A weapon of the registry: its two loadouts, which go into the ship's last two hardpoint slots (level 0, learned by an upgrade point).</summary>
    public static GameObject Weapon(string name, int optionId) => Prefab(name, optionId, go => Add<Weapon>(go, w =>
    {
        w.m_WeaponName = name;
        w.botsCanSelect = true;
        w.m_Loadouts = new[] { Launcher(name + "Shot", 80f, 15f, 0.5f, 0, Projectile.OriginatorType.WEAPON), Launcher(name + "Burst", 200f, 50f, 3f, 0, Projectile.OriginatorType.WEAPON) };
    }));

    // The ship's health and mana pools (a package level holds the values the ship takes on).
    static void Pools(GameObject go, float health, float mana)
    {
        Add<EnergyPool>(go, p => p.m_Current = p.m_Max = health);
        EnergyPool m = go.AddComponent<EnergyPool>();
        m.m_EnergyType = EnergyPool.Type.MANA;
        m.m_Current = m.m_Max = mana;
        m.m_RegenerationAmount = 10f;
    }

    // The upgrade package of a level and the levels after it (up to 3; the base package is level 0, as the ship level counts from 0):
    // flight and pools a little stronger each level.
    static ShipUpgradePackage Package(string name, int level) => PlayerLoop.MakePrefab(name + level, go =>
    {
        Add<Rigidbody>(go, r => r.drag = 2f);
        Add<Thruster>(go, t => t.m_MaxNormalSpeed = 80f + 5f * level);
        Pools(go, 1000f + 200f * level, 200f + 50f * level);
        Add<ShipUpgradePackage>(go, p => { p.m_UpgradeLevel = level; p.m_NextUpgradePackagePrefab = level < 3 ? Package(name, level + 1) : null; HudScenes.Hull(p); });
    }).GetComponent<ShipUpgradePackage>();

    // A loadout that fires a projectile for mana, with its upgrade levels (up to 3, each hitting harder). Slots 1-3 start at level 0,
    // which fires nothing until an upgrade point learns it (the slots' levels count from 0; the first from 1). Its shots count for the metrics
    // with the originator (the ship's own loadouts' the ship, the weapon's the weapon), keyed by the loadout's name.
    static Loadout Launcher(string name, float damage, float mana, float cooldown, int level = 1, Projectile.OriginatorType originator = Projectile.OriginatorType.NONE) => PlayerLoop.MakePrefab(name + level, go =>
        Add<LoadoutLauncher>(go, l =>
        {
            l.m_DisplayName = name;
            l.m_UpgradeLevel = level;
            l.m_MinUpgradeLevel = 2 * (level - 1);
            l.m_NextLevelLoadoutPrefab = level < 3 ? Launcher(name, damage * 1.25f, mana, cooldown, level + 1, originator) : null;
            l.m_EnergyCostType = EnergyPool.Type.MANA;
            l.m_EnergyCostPerShot = mana;
            l.m_Cooldown = cooldown;
            l.m_ProjectilePrefab = Shot(name + "Projectile" + level, damage, originator, name);
            HudScenes.Loadout(l);
        })).GetComponent<Loadout>();

    // A projectile: a body flying the launcher's way, a trigger collider that hits what it enters, and its prefab pointer; its metric originator and key.
    static Projectile Shot(string name, float damage, Projectile.OriginatorType originator, string metricKey) => PlayerLoop.MakePrefab(name, go =>
    {
        Add<Rigidbody>(go);
        Add<SphereCollider>(go, c => { c.isTrigger = true; c.radius = 2f; });
        Add<PrefabPointer>(go);
        Add<Projectile>(go, p => { p.m_EnergyDamage = damage; p.m_IsTrigger = true; p.m_Speed = 150f; p.m_Lifetime = 0.8f; p.m_HitEffect = HudScenes.Effect(name + "HitFX", 0.5f); p.m_MetricOriginator = originator; p.m_MetricKey = metricKey; });
    }).GetComponent<Projectile>();

    // The dragon's evolved tiers (Tier II's, then Tier III's, which a Tier III dragon has besides Tier II's): each a loadout that fires once as it is
    // equipped, putting its status effect on the ship for the match (no duration), and that the evolve panel describes: armor, then a lower mana cost.
    static Loadout[] Tiers(string name) => System.Array.ConvertAll(new[] { ("Tier II", EnergyPool.Type.HEALTH), ("Tier III", EnergyPool.Type.MANA) }, t =>
        PlayerLoop.MakePrefab(name + t.Item1.Replace(" ", ""), go => Add<LoadoutStatusEffect>(go, l =>
        {
            l.m_DisplayName = t.Item1;
            l.m_AutoFireOnce = true;
            l.m_EnergyCostPerShot = 0f;
            l.m_StatusEffectsOriginator = new[] { Effect<StatusEffectEnergyDeltaAdjust>(go.name + "Effect", e =>
                { e.m_StatusName = t.Item1; e.m_Type = StatusEffect.Type.POSITIVE; e.m_Duration = -1f; e.m_DamageEnergyType = t.Item2; e.m_DeltaAdjust = -0.1f; }) };
        })).GetComponent<Loadout>());

    /// <summary>The zone's perks (the spells of the pre-room's two picks, slots 4 and 5 on D and F; picks 0 and 1 unless the player changed them), each a status effect
    /// on its own ship named by its catalogue option (type "perk"), cast for mana: haste (+40% top speed), and a shield that makes the ship invulnerable for a while.</summary>
    public static void Perks() => Add<PerkList>("PerkList", l => l.m_Perks = new[]
    {
        Perk("Haste", 1340, 12f, 40f, Effect<StatusEffectMovementAdjust>("HasteEffect", e => { e.m_StatusName = "Haste"; e.m_Type = StatusEffect.Type.POSITIVE; e.m_Duration = 6f; e.m_TopSpeedAdjust = 0.4f; e.m_Effect = HudScenes.Effect("HasteFX", 1f); })),
        Perk("Shield", 1341, 20f, 60f, Effect<StatusEffect>("ShieldEffect", e => { e.m_StatusName = "Shield"; e.m_Type = StatusEffect.Type.POSITIVE; e.m_Duration = 4f; e.m_Invulnerable = true; e.m_Effect = HudScenes.Effect("ShieldFX", 1f); })),
    });

    static StatusEffect Effect<T>(string name, System.Action<T> set) where T : StatusEffect => PlayerLoop.MakePrefab(name, go => Add(go, set)).GetComponent<StatusEffect>();

    static Loadout Perk(string name, int optionId, float cooldown, float mana, StatusEffect effect) => PlayerLoop.MakePrefab(name + "Perk", go =>
    {
        Add<Perk>(go, p => p.m_OptionID = optionId);
        Add<LoadoutStatusEffect>(go, l =>
        {
            l.m_DisplayName = name;
            l.m_Cooldown = cooldown;
            l.m_EnergyCostType = EnergyPool.Type.MANA;
            l.m_EnergyCostPerShot = mana;
            l.m_StatusEffectsOriginator = new[] { effect };
            HudScenes.Loadout(l);
            l.m_TooltipPrefab = HudScenes.Tooltip<UITooltip_Perk>(name + "PerkTooltip");
        });
    }).GetComponent<Loadout>();

    /// <summary>The trigger sphere the game mode hands to spawnables that use visibility: enemies inside it are the ones their bots see.</summary>
    public static GameObject VisibilityTrigger() => PlayerLoop.MakePrefab("VisibilityTrigger", go =>
    {
        Add<SphereCollider>(go, c => { c.isTrigger = true; c.radius = 250f; });
        Add<TestTeamVisibility>(go);
    });

    /// <summary>The lanes' creeps alive (the watch line's count).</summary>
    public static int CreepsAlive() => System.Array.FindAll(Object.FindObjectsOfType<KillTag>(), k => k.m_KillTagType == KillTag.KillTagType.DotaCreep).Length;

    static Spawnable s_Creep;   // made once: a prefab outlives a world reset (the reset forgets the scene's objects only)

    /// <summary>A lane creep: a small AI ship with one launcher (no mana cost) that drops gold when it dies.</summary>
    public static Spawnable Creep() => s_Creep != null ? s_Creep : s_Creep = PlayerLoop.MakePrefab("Creep", go =>
    {
        Add<Rigidbody>(go, r => r.drag = 2f);
        Add<SphereCollider>(go, c => c.radius = 5f);
        Add<Spawnable>(go, s => { s.m_UsesVisibility = true; s.m_DiscriptorText = "Creep"; });   // its name in the kill feed
        Add<KillTag>(go, k => k.m_KillTagType = KillTag.KillTagType.DotaCreep);
        Add<AggroList>(go);
        Add<EnergyPool>(go, p => p.m_Current = p.m_Max = 300f);
        Add<Thruster>(go, t => t.m_MaxNormalSpeed = 40f);
        Loadout bite = Launcher("CreepBite", 30f, 0f, 1.5f, 3);
        Add<Hardpoints>(go, h => h.m_LoadoutPrefabs = new[] { bite });
        Add<AIControl>(go);
        Add<DropOnDeath>(go, d => { d.m_MaxDropCount = 1; d.m_DropPrefab = ObjectiveScenes.Gold(25).GetComponent<Spawnable>(); });
        Add<uLink.NetworkView>(go);   // the game server's creeps on the clients (by the prefab's name), their team in the initial data
        Add<NetworkHints>(go);
        Resources.Add("Creep", go);
    }).GetComponent<Spawnable>();
}
