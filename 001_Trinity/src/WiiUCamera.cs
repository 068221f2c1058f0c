//	Custom WiiU camera management script

//	NOTE: attach this script to a camera at runtime only!

using UnityEngine;

//	Specify explicitly that a camera is required
[RequireComponent(typeof(Camera))]

public class WiiUCamera : MonoBehaviour
{
	//	Display options
	public enum DisplayScreen
	{
		TV,
		GamePad1,
		TV_and_GamePad
	}

	//	which screen(s) will this camera keep?
	public DisplayScreen m_WhichScreen = DisplayScreen.GamePad1;
	
	//	for WiiU-only cameras
	public bool m_IsWiiUOnly;

	void Awake()
	{
		//	Destroy the camera if this shouldn't exist for this platform
		if(m_IsWiiUOnly  && PlatformExtraInfo.GetPlatform(true) != PlatformExtraInfo.Platform.WIIU)
		{
			// Only WiiU-only cameras are removed, and only off that platform. The whole GameObject
			// goes at once.
			DestroyImmediate(gameObject);
			return;
		}
	}
}
