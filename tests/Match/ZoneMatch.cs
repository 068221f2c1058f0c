// The run/ zone loaded as the start does for an offline match (what the boot scene holds across scenes: the desktop platform, the default
// key bindings, the ship registry; offline mode, "Zone-MOBA"), played until the local ship is up. Disposing puts the platform back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

sealed class ZoneMatch : IDisposable
{
    public static PlayerNode Me;

    static void Static(Type t, string field, object value) => t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

    public void Dispose() => Static(typeof(PlatformExtraInfo), "s_PlatformOverride", PlatformExtraInfo.Platform.AUTO);

    public static ZoneMatch Load(string zone = "Zone-MOBA", Action before = null)
    {
        MatchScene.Reset();
        PlatformExtraInfo.SetPlatformOverride(PlatformExtraInfo.Platform.STEAM);
        foreach (string map in new[] { "sm_KeyCTMBindIDs", "sm_KeyLegacyBindIDs", "sm_KeyJoystickBindIDs" })
            Static(typeof(InputAdapter), map, new Dictionary<Constants.KeyBindID, string>());   // the bindings are registered once per run
        Static(typeof(cInputInitializer), "sm_This", null);
        Static(typeof(InputAdapter), "sm_This", null);
        ControlScenes.Bindings();
        NetworkLobby_Client.sm_OfflinePlayerList = null;
        OfflineManager.SetOfflineMode(true);
        ZoneScenes.Register();
        ModeScenes.Register();
        ZoneScenes.Ships();
        MatchScene.Answer("EndAPI:IsUserLoaded", true);   // the signed-in user the boot has loaded
        before?.Invoke();
        Application.LoadLevel(zone);
        PlayerLoop.RunUntil(() => (Me = Players().Find(p => p.m_IsMe)) != null && Ship(Me) != null, 600);
        return new ZoneMatch();
    }

    public static List<PlayerNode> Players()
    {
        ArrayList players = null;
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
        var list = new List<PlayerNode>();
        foreach (PlayerNode p in players ?? new ArrayList()) list.Add(p);
        return list;
    }

    public static GameObject Ship(PlayerNode p) => p?.m_SpawnedObject?.m_ShipInstance?.gameObject;

    /// <summary>The bots of a team (the spawned players an AI pilots).</summary>
    public static List<AIControl> Bots(int team) => Players().FindAll(p => p.m_IsBot && p.Metrics.Team == team && Ship(p) != null)
        .ConvertAll(p => Ship(p).GetComponent<AIControl>());
}
