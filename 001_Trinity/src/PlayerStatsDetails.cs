/*
 * Hover card for a player in a stats table. It starts dismissed and hidden, appears when a
 * "MouseOverTableRow" message arrives with a hovered player, and is dismissed otherwise. Each
 * message that carries a player fills the card with that player's kills, assists and deaths by
 * opponent type, each optionally followed by its point value. It also shows the rest of the
 * player's score as an achievement score, along with the honor counts.
 */
using UnityEngine;

public class PlayerStatsDetails : PanelUtility 
{
	public SpriteText m_PlayerName = null;
	public SpriteText m_PlayerRank = null;
	public SpriteText m_PlayerRating = null;
	public WebUIImage m_PlayerPortrait = null;

	public SpriteText m_KillsPlayer = null;
	public SpriteText m_KillsAI = null;
	public SpriteText m_KillsStructure = null;
	public SpriteText m_KillsTotal = null;

	public SpriteText m_AssistsPlayer = null;
	public SpriteText m_AssistsAI = null;
	public SpriteText m_AssistsStructure = null;
	public SpriteText m_AssistsTotal = null;
	
	public SpriteText m_DeathsPlayer = null;
	public SpriteText m_DeathsAI = null;
	public SpriteText m_DeathsStructure = null;
	public SpriteText m_DeathsSelf = null;
	public SpriteText m_DeathsTotal = null;

	public SpriteText m_AchievementScore = null;

	public SpriteText m_HonorTeamwork = null;
	public SpriteText m_HonorHelpful = null;
	public SpriteText m_HonorFriendly = null;
	public SpriteText m_HonorOpponent = null;

    // Enable/Disable appending score to stats.
	public bool m_AppendScoreValue = true;

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<bool, PlayerNode>.AddListener(gameObject, "MouseOverTableRow", OnMouseOverTableRow);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<bool, PlayerNode>.RemoveListener(gameObject, "MouseOverTableRow", OnMouseOverTableRow);
	}

	public override void Start()
	{
		base.Start();

		if(null != m_MyUIPanel)
		{ m_MyUIPanel.Dismiss(); }
		// Hides all buttons, sprites and text under this object, so the card stays invisible until
		// a row is hovered.
		Utilities.HideParentAndChildrenButtonsSpritesAndText(this.gameObject);
	}

	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		// Unity's overloaded == makes a destroyed component compare equal to null, so this catches
		// a callback that arrives after destruction.
		if(null == this)
		{
			Debug.LogWarning("PlayerStatsDetails panel was destroyed but ended up inside of OnDismissEnd somehow?!");
			return;
		}
		
		base.OnDismissEnd(EZTFinished);
		Utilities.HideParentAndChildrenButtonsSpritesAndText(this.gameObject);
	}

	protected void OnMouseOverTableRow(ref bool isMouseOver, ref PlayerNode playerNode)
	{
		if(null != m_MyUIPanel)
		{
			// A hover message without a player dismisses the card just as leaving the row does.
			if(isMouseOver && null != playerNode)
			{ 
				m_MyUIPanel.BringIn();
				// Passing false unhides the visuals that Start and OnDismissEnd hid.
				Utilities.HideParentAndChildrenButtonsSpritesAndText(this.gameObject, false);			
			}
			else
			{ m_MyUIPanel.Dismiss(); }
			
			// Fields are filled whenever the message carries a player, including when the mouse
			// leaves, so the card keeps that player's data while it is dismissed.
			if(null != playerNode)
			{
				// Populate Metric Data.
				// Player Name
				Utilities.UpdateTextOnParentAndChildren(m_PlayerName, playerNode.Metrics.Handle);
				// A non-positive level shows "-" and a non-positive rating shows "---".
				Utilities.UpdateTextOnParentAndChildren(m_PlayerRank, playerNode.Metrics.AccountLevel > 0 ? playerNode.Metrics.AccountLevel.ToString() : "-");
				Utilities.UpdateTextOnParentAndChildren(m_PlayerRating, playerNode.Metrics.Rating > 0 ? playerNode.Metrics.Rating.ToString() : "---");

				// PlayerKills
				int playerKills = playerNode.Metrics.Totals.GetKills(Stats.OpponentType.Player);
				int aiKills = playerNode.Metrics.Totals.GetKills(Stats.OpponentType.AI);
				int structureKills = playerNode.Metrics.Totals.GetKills(Stats.OpponentType.Structure);
				int totalKills = playerKills + aiKills + structureKills;

				// Kill weights are 100 per player, 20 per AI and 150 per structure: 2, 5 and 1
				// kills give 200 + 100 + 150 = 450.
				int playerKillsPtVal = playerKills * 100;
				int aiKillsPtVal = aiKills * 20;
				int structureKillsPtVal = structureKills * 150;
				int totalKillsPtVal = playerKillsPtVal + aiKillsPtVal + structureKillsPtVal;

				Utilities.UpdateTextOnParentAndChildren(m_KillsPlayer, GetDisplayValue(playerKills, playerKillsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_KillsAI, GetDisplayValue(aiKills, aiKillsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_KillsStructure, GetDisplayValue(structureKills, structureKillsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_KillsTotal, GetDisplayValue(totalKills, totalKillsPtVal));

				// Assists
				int playerAssists = playerNode.Metrics.Totals.GetAssists(Stats.OpponentType.Player);
				int aiAssists = playerNode.Metrics.Totals.GetAssists(Stats.OpponentType.AI);
				int structureAssists = playerNode.Metrics.Totals.GetAssists(Stats.OpponentType.Structure);
				int totalAssists = playerAssists + aiAssists + structureAssists;

				// Assists weigh 35, 8 and 50, in the same order as kills.
				int playerAssistsPtVal = playerAssists * 35;
				int aiAssistsPtVal = aiAssists * 8;
				int structureAssistsPtVal = structureAssists * 50;
				int totalAssistsPtVal = playerAssistsPtVal + aiAssistsPtVal + structureAssistsPtVal;

				Utilities.UpdateTextOnParentAndChildren(m_AssistsPlayer, GetDisplayValue(playerAssists, playerAssistsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_AssistsAI, GetDisplayValue(aiAssists, aiAssistsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_AssistsStructure, GetDisplayValue(structureAssists, structureAssistsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_AssistsTotal, GetDisplayValue(totalAssists, totalAssistsPtVal));

				// Deaths
				int playerDeaths = playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Player) + playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Other);
				int aiDeaths = playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.AI);
				int structureDeaths = playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Structure); 
				int selfDeaths = playerNode.Metrics.Totals.GetDeaths(Stats.OpponentType.Self);
				// Deaths of type Other are included in playerDeaths, so they count toward the
				// total and are weighted at -45 like player deaths.
				int totalDeaths = playerDeaths + aiDeaths + structureDeaths + selfDeaths;

				// Deaths subtract points, so these values and their total are zero or negative; 2
				// player deaths give -90.
				int playerDeathsPtVal = playerDeaths * -45;
				int aiDeathsPtVal = aiDeaths * -25;
				int structureDeathsPtVal = structureDeaths * -35;
				int selfDeathsPtVal = selfDeaths * -45;
				int totalDeathsPtVal = playerDeathsPtVal + aiDeathsPtVal + structureDeathsPtVal + selfDeathsPtVal;

				Utilities.UpdateTextOnParentAndChildren(m_DeathsPlayer, GetDisplayValue(playerDeaths, playerDeathsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_DeathsAI, GetDisplayValue(aiDeaths, aiDeathsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_DeathsStructure, GetDisplayValue(structureDeaths, structureDeathsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_DeathsSelf, GetDisplayValue(selfDeaths, selfDeathsPtVal));
				Utilities.UpdateTextOnParentAndChildren(m_DeathsTotal, GetDisplayValue(totalDeaths, totalDeathsPtVal));

				// Achievement Score - Find the misc leftover points that metrics didn't provide
				int achScore = playerNode.Metrics.Score - (totalKillsPtVal + totalAssistsPtVal + totalDeathsPtVal);
				// Example: a score of 1000 with kill points 450, assist points 35 and death points
				// -90 leaves 1000 - (450 + 35 - 90) = 605. The result is negative when the
				// weighted points exceed the score.
				Utilities.UpdateTextOnParentAndChildren(m_AchievementScore, achScore.ToString());

				// Honor
				Utilities.UpdateTextOnParentAndChildren(m_HonorFriendly, playerNode.Metrics.HonorFriendly.ToString());
				Utilities.UpdateTextOnParentAndChildren(m_HonorHelpful, playerNode.Metrics.HonorHelpful.ToString());
				Utilities.UpdateTextOnParentAndChildren(m_HonorOpponent, playerNode.Metrics.HonorOpponent.ToString());
				Utilities.UpdateTextOnParentAndChildren(m_HonorTeamwork, playerNode.Metrics.HonorTeamwork.ToString());
			}
		}
	}
	
    // Optionally append the score value to a stat.
	protected string GetDisplayValue(int amount, int pointvalue)
	{
		// With appending on, 3 kills worth 300 show as "3 (300)"; with it off, just "3".
		if (!m_AppendScoreValue)
		{
			return amount.ToString();
		}

		return amount.ToString() + " (" + pointvalue.ToString() + ")";
	}
}
