// An offline match as the start program's client joins it: a new player signs in against the backend stand-in (MenuBoot), and the
// menu's presses start it (by default the single-player game with bots: JoinGameBox_SinglePlayer, OnReady); played until the local
// ship is up. Disposing shuts the backend, forgets the room and puts the platform back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

sealed class ZoneMatch : IDisposable
{
    public static PlayerNode Me;

    static void Static(Type t, string field, object value) => t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    public void Dispose()
    {
        MenuBoot.Cleanup();
        NetworkLobby_Client.sm_OfflinePlayerList = null;   // the room's players, which the lobby client keeps across scenes
        Static(typeof(PlatformExtraInfo), "s_PlatformOverride", PlatformExtraInfo.Platform.AUTO);
    }

    public static ZoneMatch Load(params string[] join) => Load(false, join);

    /// <summary>As Load, a developer (the backend's --developer) joining: offline the map vote opens for him.</summary>
    public static ZoneMatch Load(bool developer, params string[] join)
    {
        MatchScene.Reset();
        NetworkLobby_Client.sm_OfflinePlayerList = null;
        AdventureScenes.Register();
        MenuBoot.SignIn(developer: developer);
        ModeScenes.Register();
        MatchScene.Listen();
        string[] presses = join.Length > 0 ? join : new[] { "MainMenu.JoinGameBox_SinglePlayer", "MainMenu.OnReady" };
        for (int i = 0; i < presses.Length; i++)
        {
            if (i > 0) PlayerLoop.RunFrames(57);   // one press a second, as the start program makes them
            MenuBoot.Press(presses[i]);
        }
        PlayerLoop.Paced = false;   // the match itself runs as fast as the frames go
        PlayerLoop.RunUntil(() => (Me = Players().Find(p => p.m_IsMe)) != null && Ship(Me) != null, 900);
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

    public static GameObject Ship(PlayerNode p) { Spawnable s = p?.m_SpawnedObject?.m_ShipInstance; return s != null ? s.gameObject : null; }   // (a destroyed ship is null)

    /// <summary>The bots of a team (the spawned players an AI pilots).</summary>
    public static List<AIControl> Bots(int team) => Players().FindAll(p => p.m_IsBot && p.Metrics.Team == team && Ship(p) != null)
        .ConvertAll(p => Ship(p).GetComponent<AIControl>());
}
