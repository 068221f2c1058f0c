// A second copy of the game loaded beside the test's own (its own engine, network and messenger state), so a match
// server and a client can talk over loopback in one test run as two processes would.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;

class NetOtherWorld : AssemblyLoadContext, IDisposable
{
    static readonly string s_Dir = Path.GetDirectoryName(typeof(NetOtherWorld).Assembly.Location);
    readonly Type m_Side;

    public NetOtherWorld() : this("other world", typeof(NetServerSide)) { }

    // A copy whose side (a static class with Start/End of its own) is the given type.
    protected NetOtherWorld(string name, Type side) : base(name, true)
    {
        m_Side = LoadFromAssemblyPath(typeof(NetOtherWorld).Assembly.Location).GetType(side.FullName);
    }

    protected override Assembly Load(AssemblyName name)
    {
        string path = Path.Combine(s_Dir, name.Name + ".dll");
        bool shared = name.Name.StartsWith("xunit") || name.Name.StartsWith("System.") || name.Name.StartsWith("Microsoft.");
        return !shared && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
    }

    public object Call(string method, params object[] args) => m_Side.GetMethod(method).Invoke(null, args);

    public void Dispose()
    {
        Call("End");
        Unload();
    }
}

// Runs inside the other copy: a match server zone that the lobby has told which player (uid, token, team) to expect.
public static class NetServerSide
{
    public static void Start(int gamePort, long uid, string token, int team)
    {
        NetScene.World(uid);
        NetScene.Config("serverconfig.txt", "Lobby=true");
        new GameObject("zone select").AddComponent<ServerSelectZone>();
        NetScene.Zone(gamePort);
        var expected = new[] { new NetworkLobbyBase.ServerPlayerInfo { Uid = uid, Token = token, Team = team, Username = "pilot" + uid } };
        Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.BroadcastToAllListeners("RestrictedPlayerList", ref expected);
    }

    public static void Frame() => UnityEngine.PlayerLoop.RunFrames(1);

    public static bool Paused() => Time.timeScale == 0f;

    public static bool PlayerConnected(long uid)
    {
        PlayerNode node = NetworkObject.sm_Self.GetPlayerNodeFromUserID(uid);
        return node != null && !node.IsDisconnected();
    }

    public static string Ship(long uid)
    {
        PlayerNode node = NetworkObject.sm_Self.GetPlayerNodeFromUserID(uid);
        return node == null || node.m_SpawnedObject == null || node.m_SpawnedObject.m_ShipInstance == null ? null : node.m_SpawnedObject.m_ShipInstance.name + "/" + node.m_PlayerViewID.id;
    }

    public static void End() => NetScene.End();
}
