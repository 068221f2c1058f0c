// Job 36 (HUD, radar, pings, cameras): in the run/ zone the HUD follows the match — the clock counts down, the local ship's health (not a bot's) shows and drops
// when it is hit, a ping lands on the minimap — and the main camera follows the local ship.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchHudTests
{
    static string Text(string path) => GameObject.Find(path).GetComponent<SpriteText>().Text;

    [Fact]
    public void Zone_HudShowsClockHealthAndPings_CameraFollowsTheShip()
    {
        using var zone = ZoneMatch.Load();
        GameObject ship = ZoneMatch.Ship(ZoneMatch.Me);
        MatchScene.Run(6f);   // (the bots' ships spawn meanwhile: the HUD keeps to the local ship)
        Assert.StartsWith("09:5", Text("Clock"));
        string health = Text("Health/Value");
        Assert.Equal(MatchCombatTests.Energy(ship, EnergyPool.Type.HEALTH), float.Parse(health), 0);
        MatchScene.Hit(ship, -100f);
        MatchScene.Run(0.1f);
        Assert.Equal(float.Parse(health) - 100f, float.Parse(Text("Health/Value")), 0);
        Vector3 cam = Camera.main.transform.position;
        Assert.Equal(ship.transform.position.x, cam.x, 1);
        Assert.Equal(ship.transform.position.y, cam.y, 1);

        Vector3 at = Vector3.zero; bool silent = false;
        Messenger<Vector3, bool>.BroadcastToAllListeners(MsgKeys.ShowPingFromWorldSpace, ref at, ref silent);
        Assert.Contains(Object.FindObjectsOfType<BasicEffect>(), e => e.name == "PingFX(Clone)");
        Assert.Empty(MatchScene.Errors);
    }
}
