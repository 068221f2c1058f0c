// 002_part: the stereo rig's eyes (projection, half-screen viewport), its tuning keys, its fly, the auto camera and un-splitting.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StereoRigTests
{
    [Fact]
    public void EyesGetHalfScreenAndOffsetView_TuningKeysMoveThem_TheFlyMovesTheRig_UnsplitGivesTheWholeScreen()
    {
        Screen.SetResolution(800, 600, false);
        PartsScene.Load();
        var rig = Object.FindObjectOfType<VelsaZoStereoscopicCameras>();
        Camera right = rig.m_RightCamera.camera;
        Assert.Equal(new Rect(400, 0, 400, 600), right.pixelRect);
        Assert.Equal(new Rect(0, 0, 400, 600), rig.m_LeftCamera.camera.pixelRect);
        Assert.Equal(400f / 600f, right.aspect, 4);
        // a point 5 ahead of the right eye lies on its view axis, 5 down camera-space -Z
        Vector3 v = right.worldToCameraMatrix.MultiplyPoint(rig.transform.TransformPoint(new Vector3(0.03f, 0, 5)));
        Assert.Equal(0f, v.x, 4);
        Assert.Equal(-5f, v.z, 4);

        void Hold(KeyCode key, int frames) { Input.SetKey(key, true); PlayerLoop.RunFrames(frames); Input.SetKey(key, false); PlayerLoop.RunFrames(1); }
        Hold(KeyCode.O, 10);
        Assert.Equal(0.04f, rig.m_RightCamera.transform.localPosition.x, 4);
        Assert.Equal(-0.04f, rig.m_LeftCamera.transform.localPosition.x, 4);
        Vector3 at = rig.transform.position;
        Hold(KeyCode.W, 30);       // the scene's fly moves the rig ahead
        Assert.True(rig.transform.position.z > at.z + 0.4f);
        Input.SetMousePosition(new Vector3(600, 0, 0));   // the mouse moved right: the fly's mouse look turns the rig
        PlayerLoop.RunFrames(1);
        Assert.Equal(60f * Time.deltaTime, rig.transform.localEulerAngles.y, 3);

        rig.m_UseAutoCam = true;   // eyes 1/30 of the screen's distance apart, within the min and max separation
        PlayerLoop.RunFrames(1);
        Assert.Equal(1f / 60f, rig.m_RightCamera.transform.localPosition.x, 4);
        Hold(KeyCode.B, 10);       // a wider screen: the separation stops at the max
        Assert.Equal(0.025f, rig.m_RightCamera.transform.localPosition.x, 4);

        rig.m_IsSplit = false;
        PlayerLoop.RunFrames(1);
        Assert.Equal(new Rect(0, 0, 800, 600), right.pixelRect);
        Assert.Equal(0f, rig.m_LeftCamera.transform.localPosition.x);
    }

    [Fact]
    public void AutoCamEyesConvergeOnTheScreenPlane()
    {
        Screen.SetResolution(800, 600, false);
        PartsScene.Load();
        var rig = Object.FindObjectOfType<VelsaZoStereoscopicCameras>();
        rig.m_UseAutoCam = true;   // the eyes 1/60 apart each side, skewed to converge 1 ahead (screen width 1, camera ratio 1)
        PlayerLoop.RunFrames(1);
        // a point on the screen's plane straight ahead of the rig lies on both eyes' view axes
        Vector3 p = rig.transform.TransformPoint(new Vector3(0, 0, 1));
        Assert.Equal(0f, rig.m_RightCamera.camera.worldToCameraMatrix.MultiplyPoint(p).x, 4);
        Assert.Equal(0f, rig.m_LeftCamera.camera.worldToCameraMatrix.MultiplyPoint(p).x, 4);
    }
}
