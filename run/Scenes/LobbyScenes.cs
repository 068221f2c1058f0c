// Start program: the matchmaking parts of the scenes — the lobby server's ship registry and bot presets, and the servers' metrics (the match saves).
using UnityEngine;
using static SceneKit;

public static class LobbyScenes
{
    /// <summary>The lobby server's parts: the ship registry its pick checks count, and bot presets for the room fill — every ship with every weapon,
    /// since a team takes no ship or weapon twice, so a team of players with distinct picks is always filled.</summary>
    public static void Lobby(NetworkLobby_Lobby lobby)
    {
        PlayerShipList ships = ZoneScenes.Ships();
        lobby.m_BotDefinitions = Add<AIPlayerDefinitions>(lobby.gameObject, d =>
        {
            int weapons = ships.m_WeaponPrefabs.Length;
            d.m_Definitions = System.Array.ConvertAll(new int[ships.m_ShipPrefabs.Length * weapons], i => new AIPlayerDefinitions.Def());
            for (int i = 0; i < d.m_Definitions.Length; i++) { d.m_Definitions[i].ShipType = i / weapons; d.m_Definitions[i].WeaponType = i % weapons; }
        });
    }

    /// <summary>Every server's metrics: the game server's match start and save go through it to the web API.</summary>
    public static void Server() => Add<MetricsAPI>("MetricsAPI");
}
