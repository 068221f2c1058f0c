// The run/ zone loaded as the start does for an offline match (the ship registry the boot scene holds, offline mode, "Zone-MOBA"), played until the local ship is up.
using System.Collections;
using UnityEngine;

static class ZoneMatch
{
    public static PlayerNode Me;

    public static void Load(string zone = "Zone-MOBA", System.Action before = null)
    {
        MatchScene.Reset();
        Object.DontDestroyOnLoad(MatchScene.Ears);
        OfflineManager.SetOfflineMode(true);
        ZoneScenes.Register();
        ZoneScenes.Ships();
        MatchScene.Answer("EndAPI:IsUserLoaded", true);   // the signed-in user the boot has loaded
        before?.Invoke();
        Application.LoadLevel(zone);
        PlayerLoop.RunUntil(() => (Me = Players().Find(p => p.m_IsMe)) != null && Ship(Me) != null, 600);
    }

    public static System.Collections.Generic.List<PlayerNode> Players()
    {
        ArrayList players = null;
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
        var list = new System.Collections.Generic.List<PlayerNode>();
        foreach (PlayerNode p in players ?? new ArrayList()) list.Add(p);
        return list;
    }

    public static GameObject Ship(PlayerNode p) => p?.m_SpawnedObject?.m_ShipInstance?.gameObject;
}
