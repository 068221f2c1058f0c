/*
 * Camera animation settings, and a component that broadcasts them as "PlayCameraAnim" to all
 * listeners when Play is called.
 */
using UnityEngine;

[System.Serializable]
public class CameraAnimParams
{
	public AnimationClip animClip;
	public bool relative = false;
	public bool infinite = false;
	public float postAnimDampening = 0.0f;
}

public class PlayCameraAnim : MonoBehaviour
{
	public CameraAnimParams m_Values;

	public void Play()
	{
		Messenger<CameraAnimParams>.BroadcastToAllListeners("PlayCameraAnim", ref m_Values);
	}
}
