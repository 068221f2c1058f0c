using UnityEngine;

/// <summary>
/// Maps screen positions through the stereo rig: while it splits the screen side by side, each eye shows the whole view
/// in one half, so a position in either half is mapped back onto the full screen.
/// </summary>
public static class VelsaZoUtilities
{
	static VelsaZoStereoscopicCameras sm_Rig = null;
	static int sm_RigSearchFrame = -1;

	public static Vector3 GetStereoscopicCameraMousePosition()
	{
		Vector3 position = Input.mousePosition;
		GetStereoscopicCameraScreenPosition(ref position);
		return position;
	}

	public static void GetStereoscopicCameraScreenPosition(ref Vector3 position)
	{
		// The rig is looked up at most once a frame while none is known.
		if (null == sm_Rig && sm_RigSearchFrame != Time.frameCount)
		{
			sm_RigSearchFrame = Time.frameCount;
			sm_Rig = Object.FindObjectOfType(typeof(VelsaZoStereoscopicCameras)) as VelsaZoStereoscopicCameras;
		}
		if (null != sm_Rig && sm_Rig.enabled && sm_Rig.gameObject.activeInHierarchy && sm_Rig.GetIsSplit())
		{
			float halfWidth = Screen.width * 0.5f;
			float x = (position.x >= halfWidth) ? position.x - halfWidth : position.x;
			position.x = x * 2.0f;
		}
	}
}
