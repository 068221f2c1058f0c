/*
 * Startup mode whose Start skips the base match setup and only targets 60 fps and applies full
 * screen. Its button handlers broadcast a switch to the Options menu or a leaderboard toggle for a
 * mode.
 */
using UnityEngine;

public class GameModeStartup : GameMode
{
	public override void Start()
	{
		Application.targetFrameRate = 60;

		CheckToApplyFullScreenMode();
	}

	public void OnPressOptions()
	{
		MainMenuManager.Menu newMenu = MainMenuManager.Menu.Options;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners (MsgKeys.DisplayMenu, ref newMenu);
	}

	/// <summary>
	/// Rollover shows and rolloff hides the startup leaderboard for the given mode; each pair
	/// differs only in the flag.
	/// </summary>
	public void OnRolloverDotAButton()
	{
		bool shouldShowLeaderboard = true;
		GameModeEnum curType = GameModeEnum.DOTA;
		Messenger<bool, GameModeEnum>.BroadcastToAllListeners( "UIShowStartupLeaderboard", ref shouldShowLeaderboard, ref curType);
	}

	public void OnRolloffDotAButton()
	{
		bool shouldShowLeaderboard = false;
		GameModeEnum curType = GameModeEnum.DOTA;
		Messenger<bool, GameModeEnum>.BroadcastToAllListeners( "UIShowStartupLeaderboard", ref shouldShowLeaderboard, ref curType);
	}

	public void OnRolloverSurvivalButton()
	{
		bool shouldShowLeaderboard = true;
		GameModeEnum curType = GameModeEnum.Survival;
		Messenger<bool, GameModeEnum>.BroadcastToAllListeners( "UIShowStartupLeaderboard", ref shouldShowLeaderboard, ref curType);
	}

	public void OnRolloffSurvivalButton()
	{
		bool shouldShowLeaderboard = false;
		GameModeEnum curType = GameModeEnum.Survival;
		Messenger<bool, GameModeEnum>.BroadcastToAllListeners( "UIShowStartupLeaderboard", ref shouldShowLeaderboard, ref curType);
	}
}
