/*
 * Broadcasts the screen size once it has stayed unchanged for one frame after a change. The last
 * size starts at zero, so the starting size is also broadcast on the second frame.
 */
using UnityEngine;

public class ResolutionChangeListener : MonoBehaviour
{
	private Vector2 _lastScreenSize;

	private bool _changeDetected;

	private void Start()
	{
		_lastScreenSize = Vector2.zero;
	}

	private void Update()
	{
		Vector2 screenSize = new Vector2(Screen.width, Screen.height);
		if (_lastScreenSize.x != screenSize.x || _lastScreenSize.y != screenSize.y)
		{
			_changeDetected = true;
		}
		else if (_changeDetected)
		{
			Messenger<float, float>.BroadcastToAllListeners("ScreenResolutionChanged", ref screenSize.x, ref screenSize.y);
			_changeDetected = false;
		}
		_lastScreenSize = screenSize;
	}
}
