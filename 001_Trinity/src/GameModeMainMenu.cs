/*
 * Start skips the base match setup: it sets 60 fps, applies full screen and reports menu entry.
 */
using UnityEngine;

public class GameModeMainMenu : GameMode
{
	public override void Start()
	{
		Application.targetFrameRate = 60;

		CheckToApplyFullScreenMode();

		JavaScriptCommunicator.OnEnteredMenu();
	}
}
