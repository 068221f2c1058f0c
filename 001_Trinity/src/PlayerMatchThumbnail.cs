/*
 * Fills one row of a match history list from a PlayerMatch record and wires its two buttons. The
 * details button broadcasts the match ID. The unclaimed button is hidden once rewards are claimed,
 * and it broadcasts the IGC and XP computed in SetFromPlayerMatch together with the ID.
 */
using UnityEngine;
using QuavaVo.Localization;
using System;

public class PlayerMatchThumbnail : MonoBehaviour
{
	public SpriteText textName = null;
	public SpriteText textDate = null;
	public SpriteText textLength = null;
	public SpriteText textPlayers = null;
	public SpriteText textOutcome = null;
	public SpriteText textScore = null;
	public SpriteText textKDR = null;
	public SpriteText textXP = null;
	public SpriteText textIGC = null;

	public UIButton buttonDetails = null;
	public UIButton buttonUnclaimed = null;

	public string formatKDR = "{0}/{1}";
	public long matchID = -1;
	protected int igcAmount = 0;
	protected int xpAmount = 0;

	public void Awake()
	{
		if (null != buttonDetails)
		{
			// The buttons reach these handlers by name, so renaming either handler stops its
			// button from calling it.
			buttonDetails.scriptWithMethodToInvoke = this;
			buttonDetails.methodToInvoke = "OnButtonDetails";
		}

		if (null != buttonUnclaimed)
		{
			buttonUnclaimed.scriptWithMethodToInvoke = this;
			buttonUnclaimed.methodToInvoke = "OnButtonUnclaimed";
		}
	}
	
	public void SetFromPlayerMatch(QuavaVoAPIModels.PlayerMatch match)
	{
		matchID = match.MatchID;

		if (null != textName)
		{
			textName.Text = match.MatchID.ToString();
		}
		
		if (null != textDate)
		{
			// hh and tt give a 12-hour clock, with the AM/PM marker placed directly after the
			// seconds.
			textDate.Text = match.TimeEnded.ToString("MM/dd/yyyy hh:mm:sstt");
		}
		
		if (null != textLength)
		{
			TimeSpan timespan = TimeSpan.FromSeconds(match.MatchLength);
			// Hours are dropped: 3725 seconds is 1 h 2 min 5 s and displays as "02:05".
			textLength.Text = timespan.Minutes.ToString("D2") + ":" + timespan.Seconds.ToString("D2");
		}
		
		if (null != textPlayers)
		{
			textPlayers.Text = match.Team0Players.ToString() + "v" + match.Team1Players.ToString();
		}
		
		if (null != textOutcome)
		{
			// The match counts as won when the player's team is the winning team; otherwise
			// Conceded chooses between the conceded and lost strings.
			textOutcome.Text = LocalizationManager.Translate(((match.Team == match.WinningTeam) ? "UIMainMenuAssets_Won" : (match.Conceded ? "UIMainMenuAssets_Conceded" : "UIMainMenuAssets_Lost")));
		}

		if (null != textScore)
		{
			textScore.Text = match.Score.ToString();
		}
		
		if (null != textKDR)
		{
			textKDR.Text = string.Format(formatKDR, match.KillsPlayer, match.DeathsTotal);
		}

		bool claimed = true;
		// Fills the fields that OnButtonUnclaimed later sends, so the reclaim broadcast carries
		// the same amounts this row displays.
		Utilities.CalculatePreviousRewards(match, out igcAmount, out xpAmount, out claimed);

		if (null != textXP)
		{
			textXP.Text = xpAmount.ToString();
		}

		if (null != textIGC)
		{
			textIGC.Text = igcAmount.ToString();
		}

		SetClaimed(claimed);
	}

	public void SetClaimed(bool claimed)
	{
		if (null != buttonUnclaimed)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonUnclaimed.gameObject, claimed);
		}
	}

	public static float GetRewardScalar(int rewardOptionID)
	{
		QuavaVoAPIModels.Option rewardModel = null;
		// Returns 0 for an ID of 0 or below, an option that is not found, or one without a
		// "reward" extra. The invariant culture makes "1.5" parse as 1.5 under any locale.
		if (0 < rewardOptionID && QuavaVoAPIUtilities.GetOption(rewardOptionID, out rewardModel, Locale.xx) && rewardModel.HasExtra("reward"))
		{
			return float.Parse(rewardModel.GetExtra("reward"), System.Globalization.CultureInfo.InvariantCulture);
		}
		return 0.0f;
	}

	public void OnButtonDetails()
	{
		Messenger<long>.BroadcastToAllListeners("DisplayMatchDetails", ref matchID);
	}
	
	public void OnButtonUnclaimed()
	{
		Messenger<int, int, long>.BroadcastToAllListeners("ShowRewardReclaimConfirm", ref igcAmount, ref xpAmount, ref matchID);
	}
}
