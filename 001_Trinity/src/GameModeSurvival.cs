/*
 * Sets the Survival type in Awake and overrides the scoreboard hook to show nothing.
 */
using UnityEngine;

public class GameModeSurvival : GameMode
{
	public override void Awake()
	{
		m_GameModeTypeIndex = GameModeEnum.Survival;
		base.Awake();
	}
	
	public override void Start()
	{
		base.Start();

	}

	protected override void DisplayMatchEndScoreboard(string StatsString, string Gamedata)
	{
	}
}
