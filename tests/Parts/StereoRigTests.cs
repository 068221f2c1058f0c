// Job 41 of 002_part: the stereo rig's eyes (projection, half-screen viewport) and a tuning key.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StereoRigTests
{
    [Fact]
    public void Job41_EyesGetHalfScreenAndOffsetView_TuningKeyMovesThem()
    {
        PlayerLoop.Reset();
        Screen.SetResolution(800, 600, false);
        var rig = new GameObject("rig").AddComponent<VelsaZoStereoscopicCameras>();
        rig.m_PositionOffset = 0.05f;
        VelsaZoStereoscopicCamera Eye()
        {
            var eye = new GameObject("eye");
            eye.transform.parent = rig.transform;
            return eye.AddComponent<VelsaZoStereoscopicCamera>();
        }
        rig.m_LeftCamera = Eye();
        rig.m_RightCamera = Eye();
        rig.gameObject.AddComponent<VelsaZoDebugInputManager>().m_StereoscopicCameras = rig;
        PlayerLoop.RunFrames(1);

        Camera right = rig.m_RightCamera.camera;
        Assert.Equal(new Rect(400, 0, 400, 600), right.pixelRect);
        Assert.Equal(new Rect(0, 0, 400, 600), rig.m_LeftCamera.camera.pixelRect);
        Assert.Equal(400f / 600f, right.aspect, 4);
        // a point 5 ahead of the right eye lies on its view axis, 5 down camera-space -Z
        Vector3 v = right.worldToCameraMatrix.MultiplyPoint(new Vector3(0.05f, 0, 5));
        Assert.Equal(0f, v.x, 4);
        Assert.Equal(-5f, v.z, 4);

        Input.SetKey(KeyCode.O, true);
        PlayerLoop.RunFrames(10);
        Input.SetKey(KeyCode.O, false);
        PlayerLoop.RunFrames(1);
        Assert.Equal(0.06f, rig.GetPositionOffset(), 4);
        Assert.Equal(0.06f, rig.m_RightCamera.transform.localPosition.x, 4);
        Assert.Equal(-0.06f, rig.m_LeftCamera.transform.localPosition.x, 4);
    }
}
