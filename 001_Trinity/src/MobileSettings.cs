/*
 * Turns scene fog off at startup when running on a mobile platform.
 */
using UnityEngine;

public class MobileSettings : MonoBehaviour
{
	void Start () 
    {
        if (PlatformExtraInfo.IsMobile(true))
        {
            RenderSettings.fog = false;
        }
	}
}
