/*
 * Switches the renderer between two lightmap indexes by camera orientation, checked 0.1 s after
 * start and on each team camera-rotation message while enabled.
 */
using UnityEngine;

public class LightmapFlipper : MonoBehaviour
{
	public int m_NormalLightmapIndex;
	public int m_FlippedLightmapIndex;
	public void Start()
	{
		Invoke("CheckCameraRotation",0.1f);
	}
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
	}
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
	}
	void CheckCameraRotation()
	{
		if (null == renderer)
		{
			return;
		}
		bool isCameraRotatedQueryResult = false;
		// Listeners answer through the ref bool; if none sets it, it stays false, so the normal
		// index is used.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated,ref isCameraRotatedQueryResult);
		if (isCameraRotatedQueryResult)
		{
			renderer.lightmapIndex = m_FlippedLightmapIndex;
		}
		else
		{
			renderer.lightmapIndex = m_NormalLightmapIndex;
		}
	}
}
