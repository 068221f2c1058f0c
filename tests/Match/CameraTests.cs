// Cameras (beside HudTests): in the run/ zone the main camera follows the local ship, zooms, glides towards the
// killer of the ship when it is shot down, and follows it again once it respawns.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchCameraTests
{
    [Fact]
    public void Zone_CameraFollowsTheShip_Zooms_GlidesToItsKiller_AndBackOnRespawn()
    {
        using var zone = ZoneMatch.Load();
        GameObject ship = ZoneMatch.Ship(ZoneMatch.Me), killer = null;
        Assert.True(PlayerLoop.RunUntil(() => (killer = ZoneMatch.Ship(ZoneMatch.Players().Find(p => p.m_IsBot && p.Metrics.Team != ZoneMatch.Me.Metrics.Team))) != null, 1200));
        Transform cam = Camera.main.transform;
        float z = cam.position.z;
        float zoomIn = -0.25f;
        Messenger<float>.Broadcast(cam.gameObject, "ZoomCamera", ref zoomIn);
        MatchScene.Run(1f);
        Assert.Equal(z + 15f, cam.position.z, 1);   // a quarter of the 60 between its two heights
        Assert.Equal(ship.transform.position.x, cam.position.x, 1);

        MatchScene.Hit(ship, -100000f, killer);
        MatchScene.Run(0.5f);
        float gap = Mathf.Abs(killer.transform.position.x - cam.position.x);
        Assert.InRange(gap, 0.5f, Mathf.Abs(killer.transform.position.x - ship.transform.position.x) - 0.5f);   // gliding, not jumping
        MatchScene.Run(1.5f);   // the ship, respawned at its base, has the camera again
        Assert.Equal(ZoneMatch.Ship(ZoneMatch.Me).transform.position.x, cam.position.x, 1);
        Assert.Empty(MatchScene.Errors);
    }
}
