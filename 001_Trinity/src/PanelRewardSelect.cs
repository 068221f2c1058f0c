/*
 * Shows the end-of-match reward choice. When the DisplayRewardSelectPanel message arrives, it
 * works out the XP and IGC earned, fills in the labels and mark counts, and brings the panel in.
 * Instead of showing the panel, it can go straight to the scoreboard or to the startup scene. Each
 * choice (Skip, BattleMark or EpicWarMark) goes through RequestEndResult, which broadcasts the
 * response with the elapsed match time and stores the matching multipliers in the static
 * RewardMultiplers. DismissPanel then passes the saved stats and game data on to the scoreboard.
 * Mark counts and button states refresh whenever an options update touches the mark options.
 */
using UnityEngine;

public class PanelRewardSelect : PanelUtility
{
	/// <summary>
	/// Read by other code after the choice; it is reset to default multipliers each time the panel
	/// is asked to display, then replaced when the player picks a response.
	/// </summary>
	public static QuavaVoAPIModels.RewardMultipliers RewardMultiplers = null;

	public SpriteText m_XpReward;

	public SpriteText m_IgcReward;

	public SpriteText m_BattleMarkCount;

	public SpriteText m_EpicWarMarkCount;

	public SpriteText m_TimeRemaining;

	public UIButton m_BattleMarkButton;

	public UIButton m_EpicWarMarkButton;

	public UIPanel m_TitanPassRewards;

	public SpriteText m_TitanPassIgcReward;

	public SpriteText m_TitanPassDesc;

	public string m_TimeRemainingMessage = "You have {0} seconds to make a decision";

	/// <summary>
	/// Option ID sent with the PurchaseDialog message when the player buys EpicWarMarks; a value of
	/// zero or less makes EpicWarMark_Purchase do nothing.
	/// </summary>
	public int m_EpicWarMarkPackOptionID = 129;

	/// <summary>
	/// When empty, Skip confirms at once; otherwise it names the message box that asks first.
	/// </summary>
	public string m_MessageBoxSkipName;

	/// <summary>
	/// When empty, a zero BattleMark count disables its button; when set, a zero count leaves the
	/// button's enabled state as it was.
	/// </summary>
	public string m_MessageBoxBattleMarkName;

	/// <summary>
	/// Besides the button rule above, a non-empty name makes a press with no EpicWarMarks open this
	/// message box offering a purchase.
	/// </summary>
	public string m_MessageBoxEpicWarMarkName;

	/// <summary>
	/// Kept from the display message so GetIgcReward can read the stats and DismissPanel can pass
	/// both strings on to the scoreboard unchanged.
	/// </summary>
	private string playerStatsString;

	private string gameDataString;

	/// <summary>
	/// Starts at 1 and is not changed by UpdateMarkCounts, which only reads the EpicWarMark count.
	/// </summary>
	private int _battleMarkCount = 1;

	private int _epicWarMarkCount;

	/// <summary>
	/// Set by GetXpReward from MetricsManager, then read by GetIgcReward for the minimum IGC and
	/// sent with the reward response.
	/// </summary>
	private float _elapsedTime;

	private bool _titanPassExists;

	private bool _titanPassActive;

	public override void Awake()
	{
		base.Awake();
		// TitanPass existence swaps the EpicWarMark button for the TitanPass rewards panel;
		// whether it is active only picks the description text and, later, which response
		// BattleMark sends.
		this._titanPassExists = TitanPassExcluder.DoesTitanPassExist();
		this._titanPassActive = TitanPassExcluder.IsTitanPassActive();
		if (null != this.m_EpicWarMarkButton)
		{
			this.m_EpicWarMarkButton.gameObject.SetActive(!this._titanPassExists);
		}
		if (null != this.m_TitanPassRewards)
		{
			this.m_TitanPassRewards.gameObject.SetActive(this._titanPassExists);
		}
		if (null != this.m_TitanPassDesc && this._titanPassExists)
		{
			this.m_TitanPassDesc.Text = LocalizationManager.Translate((!this._titanPassActive) ? "UI_tp_withatitanpass" : "UI_tp_yourtitanpassgivesyou", null, new object[0]);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<string, string>.AddListener(base.gameObject, MsgKeys.DisplayRewardSelectPanel, new Callback<string, string>(this.OnDisplayRewardSelectPanel));
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(base.gameObject, "EndAPI:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(this.OnOptionUpdate));
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<string, string>.RemoveListener(base.gameObject, MsgKeys.DisplayRewardSelectPanel, new Callback<string, string>(this.OnDisplayRewardSelectPanel));
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(base.gameObject, "EndAPI:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(this.OnOptionUpdate));
	}

	public override void OnBringInEnd(EZTransition EZTFinished)
	{
		base.OnBringInEnd(EZTFinished);
		// Defaults to false, so full screen stays off unless a listener of SetIsFullScreenAllowed
		// sets it to true.
		bool fullScreenAllowed = false;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetIsFullScreenAllowed, ref fullScreenAllowed);
		GlobalSettings.SetFullScreenTemporarily(fullScreenAllowed);
	}

	private void OnDisplayRewardSelectPanel(ref string stats, ref string gamedata)
	{
		this.playerStatsString = stats;
		this.gameDataString = gamedata;
		// Order matters: GetXpReward stores _elapsedTime, which GetIgcReward then uses for the
		// minimum IGC, and GetIgcReward reads playerStatsString set just above.
		int xpReward = this.GetXpReward();
		int igcReward = this.GetIgcReward();
		PanelRewardSelect.RewardMultiplers = new QuavaVoAPIModels.RewardMultipliers();
		bool skipToMainMenu = false;
		// In offline mode, a listener answering IsOfflineMatchActive with false sends the player
		// straight to the startup scene, whatever the rewards are.
		if (OfflineManager.IsOfflineMode())
		{
			bool offlineMatchActive = true;
			Messenger<bool>.BroadcastToAllListeners("IsOfflineMatchActive", ref offlineMatchActive);
			if (!offlineMatchActive)
			{
				skipToMainMenu = true;
			}
		}
		// With nothing earned and no skip, there is no choice to offer, so the scoreboard is shown
		// directly and this panel is never brought in.
		if ((xpReward == 0 && igcReward == 0) || skipToMainMenu)
		{
			if (skipToMainMenu)
			{
				Debug.Log(string.Concat(new object[]
				{
					"Skipping Reward Select Panel - Loading Main Menu (",
					xpReward,
					", ",
					igcReward,
					", ",
					skipToMainMenu,
					")"
				}));
				UserPressedExit.LoadScene("Zone-Startup");
			}
			else
			{
				Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayMatchEndScoreboard, ref this.playerStatsString, ref this.gameDataString);
			}
		}
		else
		{
			Utilities.UpdateTextOnParentAndChildren(this.m_XpReward, xpReward.ToString(), false);
			Utilities.UpdateTextOnParentAndChildren(this.m_IgcReward, igcReward.ToString(), false);
			Utilities.UpdateTextOnParentAndChildren(this.m_TimeRemaining, string.Empty, false);
			if (this._titanPassExists)
			{
				int titanPassIgc = igcReward;
				// Shows what the same IGC would be with a TitanPass: 30 IGC with an IGC multiplier
				// of 1.5 displays 45, while a multiplier of zero or less leaves the base amount.
				QuavaVoAPIModels.RewardMultipliers rewardMultipliers = QuavaVoAPIUtilities.GetRewardMultipliers(5733);
				if (rewardMultipliers.IGC > 0f)
				{
					titanPassIgc = Mathf.RoundToInt((float)titanPassIgc * rewardMultipliers.IGC);
				}
				Utilities.UpdateTextOnParentAndChildren(this.m_TitanPassIgcReward, titanPassIgc.ToString(), false);
			}
			// Counts are read first because UpdateButtonStates colours and enables the buttons
			// from them.
			this.UpdateMarkCounts();
			this.UpdateButtonStates();
			if (null != this.m_MyUIPanel)
			{
				this.m_MyUIPanel.BringIn();
			}
		}
	}

	private void DismissPanel()
	{
		if (null != this.m_MyUIPanel)
		{
			this.m_MyUIPanel.Dismiss();
		}
		Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayMatchEndScoreboard, ref this.playerStatsString, ref this.gameDataString);
	}

	/// <summary>
	/// Every choice passes through here: the response and elapsed time go out with
	/// SendMatchRewardResponse, then a positive response fetches that option's multipliers while 0
	/// (Skip) stores default multipliers.
	/// </summary>
	private void RequestEndResult(int response)
	{
		Messenger<int, float>.BroadcastToAllListeners(MsgKeys.SendMatchRewardResponse, ref response, ref this._elapsedTime);
		if (response > 0)
		{
			PanelRewardSelect.RewardMultiplers = QuavaVoAPIUtilities.GetRewardMultipliers(response);
		}
		else
		{
			PanelRewardSelect.RewardMultiplers = new QuavaVoAPIModels.RewardMultipliers();
		}
	}

	private void UpdateMarkCounts()
	{
		this._epicWarMarkCount = QuavaVoAPIUtilities.GetOptionCount(128);
	}

	/// <summary>
	/// A zero count turns its label red and disables its button only when no message box name is
	/// set, so with a name the press can still open the prompt. Any nonzero count restores white
	/// text and enables the button.
	/// </summary>
	private void UpdateButtonStates()
	{
		Utilities.UpdateTextOnParentAndChildren(this.m_BattleMarkCount, this._battleMarkCount.ToString(), false);
		Utilities.UpdateTextOnParentAndChildren(this.m_EpicWarMarkCount, this._epicWarMarkCount.ToString(), false);
		if (this._battleMarkCount == 0)
		{
			if (null != this.m_BattleMarkCount)
			{
				this.m_BattleMarkCount.Color = Color.red;
			}
			if (null != this.m_BattleMarkButton && (this.m_MessageBoxBattleMarkName == null || this.m_MessageBoxBattleMarkName.Length == 0))
			{
				this.m_BattleMarkButton.controlIsEnabled = false;
			}
		}
		else
		{
			if (null != this.m_BattleMarkCount)
			{
				this.m_BattleMarkCount.Color = Color.white;
			}
			if (null != this.m_BattleMarkButton)
			{
				this.m_BattleMarkButton.controlIsEnabled = true;
			}
		}
		if (this._epicWarMarkCount == 0)
		{
			if (null != this.m_EpicWarMarkCount)
			{
				this.m_EpicWarMarkCount.Color = Color.red;
			}
			if (null != this.m_EpicWarMarkButton && (this.m_MessageBoxEpicWarMarkName == null || this.m_MessageBoxEpicWarMarkName.Length == 0))
			{
				this.m_EpicWarMarkButton.controlIsEnabled = false;
			}
		}
		else
		{
			if (null != this.m_EpicWarMarkCount)
			{
				this.m_EpicWarMarkCount.Color = Color.white;
			}
			if (null != this.m_EpicWarMarkButton)
			{
				this.m_EpicWarMarkButton.controlIsEnabled = true;
			}
		}
	}

	/// <summary>
	/// Stops at the first update for option 127 or 128 and refreshes counts and buttons once,
	/// however many mark options changed in the list.
	/// </summary>
	private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
	{
		bool markCountsChanged = false;
		foreach (QuavaVoAPIModels.UserOptionUpdate current in optionList.Updates)
		{
			QuavaVoAPIModels.UserOption userOption = current.UserOption;
			if (userOption.OptionID == 127 || userOption.OptionID == 128)
			{
				markCountsChanged = true;
				break;
			}
		}
		if (markCountsChanged)
		{
			this.UpdateMarkCounts();
			this.UpdateButtonStates();
		}
	}

	/// <summary>
	/// The message box is told to call Skip_Confirm by name on accept, so renaming that method
	/// means changing this string; cancel calls nothing.
	/// </summary>
	private void Skip()
	{
		if (this.m_MessageBoxSkipName != null && this.m_MessageBoxSkipName.Length > 0)
		{
			string messageBoxID = this.m_MessageBoxSkipName;
			MonoBehaviour invoker = this;
			string methodAccept = "Skip_Confirm";
			string methodCancel = string.Empty;
			Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref messageBoxID, ref invoker, ref methodAccept, ref methodCancel);
		}
		else
		{
			this.Skip_Confirm();
		}
	}

	private void Skip_Confirm()
	{
		this.RequestEndResult(0);
		this.DismissPanel();
	}

	private void BattleMark()
	{
		this.BattleMark_Success();
	}

	private void BattleMark_Success()
	{
		// An active TitanPass sends 5733 instead of 127, which also makes RequestEndResult look up
		// the multipliers for 5733.
		int response;
		if (this._titanPassActive)
		{
			response = 5733;
		}
		else
		{
			response = 127;
		}
		this.RequestEndResult(response);
		this.DismissPanel();
	}

	/// <summary>
	/// With no EpicWarMarks and no message box name, a press does nothing; with a name, accepting
	/// the prompt calls EpicWarMark_Purchase. The panel stays open after a purchase, and the count
	/// changes only when an options update for 127 or 128 arrives.
	/// </summary>
	private void EpicWarMark()
	{
		if (this._epicWarMarkCount == 0)
		{
			if (this.m_MessageBoxEpicWarMarkName != null && this.m_MessageBoxEpicWarMarkName.Length > 0)
			{
				string messageBoxID = this.m_MessageBoxEpicWarMarkName;
				MonoBehaviour invoker = this;
				string methodAccept = "EpicWarMark_Purchase";
				string methodCancel = string.Empty;
				Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref messageBoxID, ref invoker, ref methodAccept, ref methodCancel);
			}
		}
		else
		{
			this.EpicWarMark_Success();
		}
	}

	private void EpicWarMark_Purchase()
	{
		if (this.m_EpicWarMarkPackOptionID > 0)
		{
			PurchaseDialogListener.Currency param = PurchaseDialogListener.Currency.AUTO;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref this.m_EpicWarMarkPackOptionID, ref param);
		}
	}

	private void EpicWarMark_Success()
	{
		int response = 128;
		this.RequestEndResult(response);
		this.DismissPanel();
	}

	private int GetXpReward()
	{
		// Both teams default to -1, so if no listener answers either query they compare equal and
		// the match counts as a win.
		int bestTeamOnSnapshot = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref bestTeamOnSnapshot);
		int teamOnLastSetup = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref teamOnLastSetup);
		bool youWereOnWinningTeam = bestTeamOnSnapshot == teamOnLastSetup;
		this._elapsedTime = MetricsManager.GetTimeElapsed();
		bool lastMatchPvp = false;
		Messenger<bool>.BroadcastToAllListeners("GetLastMatchPVP", ref lastMatchPvp);
		return MetricsManager.CalcXpForMatch(this._elapsedTime, youWereOnWinningTeam, lastMatchPvp);
	}

	/// <summary>
	/// Adds 4 IGC per whole minute played, capped at 80. For example, 650 seconds is 10 whole
	/// minutes and adds 40; anything from 1200 seconds up adds 80. The minute count is truncated,
	/// so 59 seconds adds nothing.
	/// </summary>
	public static void CalculateMinimumRewards(ref int igcPossible, float elapsedTime)
	{
		int igcPerMinute = 4;
		int maxMinimumIgc = 80;
		int minimumIgc = (int)(elapsedTime / 60f) * igcPerMinute;
		if (minimumIgc > maxMinimumIgc)
		{
			minimumIgc = maxMinimumIgc;
		}
		igcPossible += minimumIgc;
	}

	private int GetIgcReward()
	{
		int igcReward = 0;
		QuavaVoAPIModels.UserRecord user = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
		PlayerNode playerNode = null;
		// Without user info or a matching player node, the method returns 0 and no minimum is
		// added.
		if (user != null)
		{
			playerNode = StatsKeeper.GetPlayerNode(user.EndAccountID, StatsKeeper.UnserializePlayers(this.playerStatsString));
		}
		if (playerNode != null && playerNode.Metrics.UnlockedAchievements != null)
		{
			foreach (MetricsManager.UnlockedAchievement current in playerNode.Metrics.UnlockedAchievements.Values)
			{
				QuavaVoAPIModels.Option option = null;
				int optionID = current.OptionID;
				Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref optionID, ref option);
				// Only achievements whose option is found and repeatable pay IGC.
				if (option != null && option.IsRepeatable)
				{
					igcReward += current.IgcValue;
				}
			}
			PanelRewardSelect.CalculateMinimumRewards(ref igcReward, this._elapsedTime);
		}
		return igcReward;
	}
}
