// Job 36 (cameras; its job test is HudTests): the camera follows the local ship's POI, zooms, then glides to its killer.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchCameraTests
{
    static GameObject Poi(string name, Vector3 at, bool local)
    {
        GameObject go = MatchScene.Inactive(name);
        go.transform.position = at;
        go.AddComponent<uLink.NetworkView>();
        go.AddComponent<POI>();
        MatchScene.Answer("GetIsLocalPlayer", local, go);
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void Camera_FollowsLocalShip_ThenGlidesToItsKiller()
    {
        MatchScene.Reset();
        MatchScene.Add<POIManager>("POIManager");
        GameObject cam = MatchScene.Inactive("camera");
        cam.AddComponent<Camera>();
        cam.AddComponent<POIFollower>().m_CameraZoomWaypoints = new[]   // zoom 0.75 of the way: 50 back
        {
            new POIFollower.CameraWaypoint { Position = new Vector3(0f, 0f, -20f) },
            new POIFollower.CameraWaypoint { Position = new Vector3(0f, 0f, -60f) },
        };
        cam.SetActive(true);
        GameObject me = Poi("me", new Vector3(10f, 5f, 0f), true);
        GameObject killer = Poi("killer", new Vector3(40f, -20f, 0f), false);
        MatchScene.Run(0.2f);
        Assert.Equal(new Vector3(10f, 5f, -50f), cam.transform.position);
        float zoomIn = -0.25f;
        Messenger<float>.Broadcast(cam, "ZoomCamera", ref zoomIn);
        MatchScene.Run(1f);
        Assert.Equal(-40f, cam.transform.position.z, 1);

        GameObject none = null; PlayerNode node = null;
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.BroadcastToAllListeners(MsgKeys.EnergyPoolDepleted, ref me, ref killer, ref node, ref none);
        MatchScene.Run(0.5f);
        Assert.InRange(cam.transform.position.x, 10.5f, 39f);   // gliding, not jumping
        MatchScene.Run(3f);
        Assert.True(Vector3.Distance(new Vector3(40f, -20f, -40f), cam.transform.position) < 0.5f);
        bool active = true;
        Messenger<bool>.Broadcast(me, "GetIsPOIActive", ref active);
        Assert.False(active);
        Assert.Empty(MatchScene.Errors);
    }
}
