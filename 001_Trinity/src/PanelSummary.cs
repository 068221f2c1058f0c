/*
 * Shows the end-of-match summary: commander XP, currency earned, forge element counts, and dragon
 * and weapon mastery progress. Message listeners drive it. The victory/defeat message records the
 * outcome, computes rewards into _matchEnd and brings the panel in. The match-end message brings
 * the panel in if that has not happened, computes rewards if none were stored, scales them by the
 * reward-select multipliers and starts ShowSummary. ShowSummary fills in the labels, brings the
 * child panels in one at a time and creates timers that Update uses each frame to animate the
 * progress bars.
 */
using UnityEngine;
using System.Collections;

public class PanelSummary : MonoBehaviour
{
	/// <summary>
	/// Indexed by PanelOrder. ShowSummary casts each array index to PanelOrder to pick its setup,
	/// so the array order must match the enum order.
	/// </summary>
	public UIPanel[]	_SortedPanels;
	public float		_pauseTime = 0.5f;
	public float		_progressBarAnimateTime = 1.0f;

	public SpriteText	_XpValueText;
	public SpriteText	_IgcValueText;
	public SpriteText	_IgcValueBonusExemptText;
	public SpriteText	_IgcTotalValueText;
	public string		_BonusValueString = "(Remaining: {0}%)";

	public ForgeElementData[]	_ForgeElements;

	/// <summary>
	/// Each value is an index into _SortedPanels.
	/// </summary>
	protected enum PanelOrder : int
    {
		CommanderHandle,
		XpEarnedWithBoost,
		CommanderXp,
		DragonMastery,
		WeaponMastery,
		IgcEarnedWithBoost,
		IgcOneTime,
		IgcTotal,
		IgcTotalNumber,
    }

	[System.Serializable]
	public class ForgeElementData
	{
		public int OptionID;
		public SpriteText TextCount;

		/// <summary>
		/// Reset to zero in Awake and incremented by OnCollectedForgeElement, so the counts cover
		/// this object's lifetime.
		/// </summary>
		[HideInInspector]
		public int Count = 0;
	}

	// Mastery Section
	[System.Serializable]
	public class MasteryData
	{
		public SpriteText Name;
		public WebUIImage IconWeb;
		public UIProgressBar XpBar;
		public SpriteText XpGaugeText;
		public SpriteText NextLabel;
		public SpriteText NextTitle;
		public SpriteText CurrentLevel;
		public PackedSprite[] MasteryLevelIcon;
		public BasicEffect LevelUpEffect;
		public GameObject LevelUpEffectFiringPoint;

		/// <summary>
		/// curXP and newXP are the mastery XP before and after this match. prevXP and nextXP are
		/// the XP bounds of the current level, and a nextXP of zero hides the gauge text.
		/// </summary>
		[HideInInspector]
		public int	curXP, newXP;
		[HideInInspector]
		public int curLevel;
		[HideInInspector]
		public int	prevXP, nextXP;
		/// <summary>
		/// Created when the mastery panel is brought in. While it is non-null, Update animates the
		/// bar from curXP to newXP.
		/// </summary>
		[HideInInspector]
		public Timer timer;
	}

	public MasteryData _DragonMastery;
	public MasteryData _WeaponMastery;

	// Store the match end stats
	[System.Serializable]
	public class MatchEndStorage
	{
		public int xpCurrent;
		public int xpEarned;
		public int xpPossible;
		public int igcEarned;
		public int igcEarnedBonusExempt;
		public int igcPossible;
		public bool xpBoosted;
		public bool igcBoosted;
		public float xpBonusPercent;
		public float xpBonusMeter;
		public float xpBonusMeterRemaining;
		public float igcBonusPercent;
		public float igcBonusMeter;
		public float igcBonusMeterRemaining;
		public bool isAdventureMode;
		public bool isOffline;
		public bool isPvp;
	}
	/// <summary>
	/// Filled by FetchAndStoreCurrentXP, scaled in place by UpdateStoredXpPostRewardSelect, and
	/// then read by ShowSummary.
	/// </summary>
	private MatchEndStorage _matchEnd = new MatchEndStorage();

	// Internal state
	private bool	_victory = false;
	/// <summary>
	/// Set once the victory/defeat message has brought the panel in, so the match-end message does
	/// not bring it in again.
	/// </summary>
	private bool	_brought = false;
	private string playerStatsString;
	/// <summary>
	/// The XP bar animation fields are set in ShowSummary and read by CheckTimer every frame. A
	/// non-null _timerXPBarAnimation means the animation is still running.
	/// </summary>
	private UIProgressBar	_xpBar;
	private int		_xpStartingPoint;
	private int		_xpEndingPoint;
	private int		_xpNextLevel;
	private int		_xpTotalEarned;
	private SpriteText	_textXPGaugeValue;
	private Timer	_timerXPBarAnimation;
	/// <summary>
	/// True only when rewards were computed with a logged-in user. When it is false, the match-end
	/// message computes them again.
	/// </summary>
	private bool	_storedMatchEndStats = false;

	//-------------------------------------------------
	// Monobehavior Functions
	//-------------------------------------------------

	//-------------------------------------------------
	private void Awake()
	{
		// Listeners are added in Awake and removed only in OnDestroy, so disabling the object does
		// not unregister them.
		Messenger<string, string>.AddListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd);
		Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger<int>.AddListener(gameObject, "CollectedForgeElement", OnCollectedForgeElement);

		foreach (ForgeElementData element in _ForgeElements)
			element.Count = 0;
	}

	//-------------------------------------------------
	private void OnDestroy()
	{
		Messenger<string, string>.RemoveListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEnd);
		Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger<int>.RemoveListener(gameObject, "CollectedForgeElement", OnCollectedForgeElement);
	}

	//-------------------------------------------------
	private void Start()
	{

	}

	//-------------------------------------------------
	private void Update()
	{
		// CheckTimer does nothing while its timer is null, so these calls stay idle until
		// ShowSummary creates the timers.
		CheckTimer(ref _timerXPBarAnimation, _textXPGaugeValue, _xpBar, _xpStartingPoint, _xpEndingPoint, _xpNextLevel);

		// Mastery Section
		CheckMasteryTimer(_DragonMastery);
		CheckMasteryTimer(_WeaponMastery);
	}

	//-------------------------------------------------
	// Local Functions
	//-------------------------------------------------

	//-------------------------------------------------
	private void OnCollectedForgeElement(ref int OptionID)
	{
		foreach (ForgeElementData element in _ForgeElements)
		{
			// Every element with a matching OptionID is incremented. If no element matches, the
			// collection is not counted.
			if (element.OptionID == OptionID)
				element.Count++;
		}
	}

	//-------------------------------------------------
	private void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string GameDataString)
	{
		// Check if the local player is on the winning team.
		int localTeam = -1;
		// If no listener answers, localTeam stays at -1, and victory then holds only when
		// WinningTeam is also -1.
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);
		_victory = WinningTeam == localTeam;
		this.playerStatsString = PlayerStatsString;

		// Rewards are computed here, before the match-end message arrives, and the stored flag set
		// here lets that message skip the recomputation.
		FetchAndStoreCurrentXP();

		// Pop it in
		UIPanelManager manager = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		manager.BringIn(panel);

		_brought = true;
	}

	//-------------------------------------------------
	public void OnDisplayMatchEnd(ref string PlayerStatsString, ref string Gamedata)
	{
		// If we haven't already brought panel in, do so now.
		if (!_brought)
		{
			UIPanelManager manager = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
			UIPanel panel = gameObject.GetComponent<UIPanel>();
			manager.BringIn(panel);
		}

		// Replaces the stats string from the victory message, and FetchAndStoreCurrentXP reads
		// this new value if it runs below.
		playerStatsString = PlayerStatsString;

		// If the match ended without any game end triggers, store current match end stats.
		if (!_storedMatchEndStats)
			FetchAndStoreCurrentXP();

		// Update any changed rewards, calculate final XP values, and display the end game scoreboard.
		UpdateStoredXpPostRewardSelect();
		// The reward-select scaling runs just before this and multiplies the stored values in
		// place. ShowSummary must read them after that, and any further call would scale them
		// again.
		StartCoroutine(ShowSummary());
	}

	//-------------------------------------------------
	private void FetchAndStoreCurrentXP()
	{
		//	Adventure? 
		_matchEnd.isAdventureMode = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);

		// Check whether there's a logged-in user...
		QuavaVoAPIModels.UserRecord info = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref info);
		// With no user record nothing is stored and the flag stays false, so the match-end message
		// will try again.
		if (info == null)
		{
			_storedMatchEndStats = false;
			return;
		}
		_storedMatchEndStats = true;

		//	Get current user stats 
		PlayerNode playerNode = null;
		if (info != null)
		{
			// An empty stats string means no networked stats arrived, so the offline player node
			// is requested instead. Otherwise the player is looked up by account ID in the
			// unserialized list.
			if (string.IsNullOrEmpty(playerStatsString))
			{
				Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
			}
			else
			{
				playerNode = StatsKeeper.GetPlayerNode(info.EndAccountID, StatsKeeper.UnserializePlayers(playerStatsString));
			}
		}

		// Get match stats
		float matchSecsElapsed = MetricsManager.GetTimeElapsed();
		_matchEnd.isPvp = false;
		// Stays false if no listener answers.
		Messenger<bool>.BroadcastToAllListeners("GetLastMatchPVP", ref _matchEnd.isPvp);

		// Do a first pass to count all XP and possible XP..
		if (_matchEnd.isAdventureMode)
			_matchEnd.xpPossible = (GlobalSettings.sAdventureRecentComplete != null) ? GlobalSettings.sAdventureRecentComplete.XpReward : 0;
		else
			_matchEnd.xpPossible = MetricsManager.CalcXpForMatch(matchSecsElapsed, _victory, _matchEnd.isPvp);
		// A boost counts only when the boost system is enabled and no tutorial is active, and
		// either a timed boost has not yet expired or boost uses remain.
		_matchEnd.xpBoosted = false;
		if (MetricsManager.BoostSystemEnabled && info != null && !TutorialManager.IsTutorialActive())
		{
			bool bHasTimeXpBoost = info.XPExpire.HasValue && info.XPExpire.Value > System.DateTime.UtcNow;
			if (bHasTimeXpBoost || info.XPCount > 0)
				_matchEnd.xpBoosted = true;
		}
		_matchEnd.igcBoosted = false;
		if (MetricsManager.BoostSystemEnabled && info != null && !TutorialManager.IsTutorialActive())
		{
			bool bHasTimeIgcBoost = info.IgcExpire.HasValue && info.IgcExpire.Value > System.DateTime.UtcNow;
			if (bHasTimeIgcBoost || info.IgcCount > 0)
				_matchEnd.igcBoosted = true;
		}

		// The bonus is Bonus / 1000, or 1.0 when the bonus system is disabled, and the reward
		// percent caps at 0.25. For example, Bonus 100 gives 0.1, so the percent is 0.1 / 0.25 =
		// 0.4. Bonus 600 gives 0.6, which caps to a percent of 1.0.
		float bonusValue = (info != null && MetricsManager.BonusSystemEnabled) ? info.Bonus/1000.0f : 1.0f;
		float bonusPercent = Mathf.Min(bonusValue, 0.25f) / 0.25f;
		_matchEnd.xpBonusPercent = _matchEnd.xpBoosted ? 1.0f : bonusPercent;
		_matchEnd.igcBonusPercent = _matchEnd.igcBoosted ? 1.0f : bonusPercent;
		_matchEnd.xpBonusMeter = _matchEnd.xpBoosted ? 1.0f : bonusValue;
		_matchEnd.igcBonusMeter = _matchEnd.igcBoosted ? 1.0f : bonusValue;
		// The remaining meter is what is left after this match uses up to 0.25. A value of 0.6
		// leaves 0.35, and 0.1 leaves 0. When boosted, the meter and percent are forced to 1.0 and
		// nothing is deducted.
		_matchEnd.xpBonusMeterRemaining = _matchEnd.xpBoosted ? _matchEnd.xpBonusMeter : Mathf.Max(_matchEnd.xpBonusMeter - 0.25f, 0.0f);
		_matchEnd.igcBonusMeterRemaining = _matchEnd.igcBoosted ? _matchEnd.igcBonusMeter : Mathf.Max(_matchEnd.igcBonusMeter - 0.25f, 0.0f);

		// Rounded up. For example, 50 possible XP at a percent of 0.4 gives 20.
		_matchEnd.xpEarned = Mathf.CeilToInt(_matchEnd.xpPossible * _matchEnd.xpBonusPercent);

		_matchEnd.igcEarned = 0;
		_matchEnd.igcEarnedBonusExempt = 0;
		_matchEnd.igcPossible = 0;
		if (playerNode != null && playerNode.Metrics.UnlockedAchievements != null)
		{
			foreach (MetricsManager.UnlockedAchievement achievement in playerNode.Metrics.UnlockedAchievements.Values)
			{
				QuavaVoAPIModels.Option option = null;
				Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref achievement.OptionID, ref option);
				if(option != null)
				{  // option can be null if there was a communication error in loading achievements, skip it
					if(!option.IsRepeatable)
					{ // non-repeatable achievements are added in unaffected by boost or bonus multipliers, and don't add to possible reward
						_matchEnd.igcEarnedBonusExempt += achievement.IgcValue;
						continue;
					}
                    _matchEnd.igcEarned += achievement.IgcValue;
                    // igcPossible counts the option's full reward for each time the achievement
                    // was earned, while igcEarned sums the recorded values, so the two can differ.
                    _matchEnd.igcPossible += Mathf.RoundToInt(option.IgcReward) * achievement.Count;
				}
			}
		}
		// Applied after the achievement totals and before any adventure rewards, and only outside
		// adventure mode.
		if (!_matchEnd.isAdventureMode)
			PanelRewardSelect.CalculateMinimumRewards(ref _matchEnd.igcEarned, matchSecsElapsed);

		// Add Adventure victory rewards
		if (_matchEnd.isAdventureMode && GlobalSettings.sAdventureRecentComplete != null)
		{
			_matchEnd.igcEarned += GlobalSettings.sAdventureRecentComplete.IgcReward;
			_matchEnd.igcPossible += GlobalSettings.sAdventureRecentComplete.IgcReward;
		}



		// Is this a connected client OR player
		if (!uLink.Network.isClient || uLink.Network.status != (uLink.NetworkStatus.Connected))
		{
			// Is this the current player on a dedicated server or offline?
			if (!uLink.Network.isServerOrCellServer)
			{
				// Reached only when the player is neither a connected client nor a server. The
				// flag starts true and a listener may set it false. Only when it ends up false are
				// XP and boost cleared.
				_matchEnd.isOffline = true;
				Messenger<bool>.BroadcastToAllListeners("IsOfflineMatchActive", ref _matchEnd.isOffline);	

				if (!_matchEnd.isOffline)
				{ // No active offline match: don't add xp.
					_matchEnd.xpBoosted = false;
					_matchEnd.xpEarned = 0;
					_matchEnd.xpPossible = 0;
				}
			}
		}

		// Show the experience earned
		_matchEnd.xpCurrent = info.CurrentLvlXP;

		if (playerNode != null)
		{
			PlayerShipListUI.SShipInfo info1 = null;
			// Ship and weapon details are looked up by index. When a lookup returns null,
			// AssignMastery returns without setting up that mastery.
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref playerNode.Metrics.ShipType, ref info1);
			AssignMastery(_DragonMastery, info1, _matchEnd.xpEarned);

			PlayerShipListUI.SShipInfo info2 = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetWeaponInfoFromIndex, ref playerNode.Metrics.WeaponType, ref info2);	
			AssignMastery(_WeaponMastery, info2, _matchEnd.xpEarned);
		}

		// Receives a null achievement table when there is no player node.
		MissionManager.MatchEnd(playerNode, _matchEnd, _victory, (playerNode != null) ? playerNode.Metrics.UnlockedAchievements : null);
	}

	//-------------------------------------------------
	private void UpdateStoredXpPostRewardSelect()
	{
		// For example, 20 earned XP with an XP multiplier of 1.5 becomes 30.
		_matchEnd.xpEarned = Mathf.RoundToInt(_matchEnd.xpEarned * PanelRewardSelect.RewardMultiplers.XP);
		_matchEnd.xpPossible = Mathf.RoundToInt(_matchEnd.xpPossible * PanelRewardSelect.RewardMultiplers.XP);

		_matchEnd.igcEarned = Mathf.RoundToInt(_matchEnd.igcEarned * PanelRewardSelect.RewardMultiplers.IGC);
		_matchEnd.igcEarnedBonusExempt = Mathf.RoundToInt(_matchEnd.igcEarnedBonusExempt * PanelRewardSelect.RewardMultiplers.IGC);
		_matchEnd.igcPossible = Mathf.RoundToInt(_matchEnd.igcPossible * PanelRewardSelect.RewardMultiplers.IGC);

		// Mastery newXP is recomputed from the scaled XP, replacing the value AssignMastery set
		// from the unscaled XP.
		UpdateMasteryXp(_DragonMastery, _matchEnd.xpEarned);
		UpdateMasteryXp(_WeaponMastery, _matchEnd.xpEarned);
	}

	//-------------------------------------------------
	private void UpdateMasteryXp(MasteryData data, int xpGained)
	{
		// For example, with prevXP 100, curXP 150, nextXP 200 and a gain of 80, the sum of 230 is
		// clamped to 200 and the text reads "100 / 100".
		data.newXP = data.curXP + xpGained;
		if (data.nextXP == 0)
			data.newXP = data.curXP = data.prevXP;
		if (data.newXP > data.nextXP)
			data.newXP = data.nextXP;

		Utilities.UpdateTextOnParentAndChildren(data.XpGaugeText, (data.newXP - data.prevXP).ToString() + " / " + (data.nextXP - data.prevXP).ToString());
	}

	//-------------------------------------------------
	private void AssignMastery(MasteryData data, PlayerShipListUI.SShipInfo info, int xpGained)
	{
		if (data == null || info == null)
			return;

		// Fills the current XP, level and level bounds for the option ID.
		QuavaVoAPIUtilities.GetMasteryInfo(info.optionID, out data.curXP, out data.curLevel, out data.prevXP, out data.nextXP);
		UpdateMasteryXp(data, xpGained);

		if (data.IconWeb != null)
		{
			data.IconWeb.gameObject.SetActive(true);
			// The icon is activated but hidden so its image can load before ShowSummary reveals it
			// when the mastery panel comes in.
			data.IconWeb.Hide(true);
			QuavaVoAPIModels.Option option;
			if (QuavaVoAPIUtilities.GetOption(info.optionID, out option))
				data.IconWeb.LoadImage(option.ThumbnailUrl);
		}

		Utilities.UpdateTextOnParentAndChildren(data.Name, info.option.Name);
		if (data.XpBar != null)
			data.XpBar.Value = (data.nextXP > 0) ? (float)(data.curXP - data.prevXP) / (float)(data.nextXP - data.prevXP) : 1.0f;

		if (data.XpGaugeText != null)
			Utilities.HideParentAndChildrenButtonsSpritesAndText(data.XpGaugeText.gameObject, data.nextXP == 0);

		// Hide the weapon/dragon ranks that the player has yet to achieve
		UpdateMasteryLabels(data, data.curLevel);
	}

	//-------------------------------------------------
	protected void UpdateMasteryLabels(MasteryData data, int level)
	{
		// The array index is the mastery level, so level 0 maps to the first entry.
		string[] levels = {
			"UImainmenuassets_None",
			"UImainmenuassets_Bronze",
			"UImainmenuassets_Silver",
			"UImainmenuassets_Gold",
			"UImainmenuassets_Platinum"
		};
		// A level past the end of the table blanks the current-level text.
		Utilities.UpdateTextOnParentAndChildren(data.CurrentLevel, (level < levels.Length) ? LocalizationManager.Translate("UImainmenuassets_CurrentLevel", null, LocalizationManager.Translate(levels[level])) : string.Empty);
		// The next title is blank at the last level, and the next label and title are hidden
		// there.
		Utilities.UpdateTextOnParentAndChildren(data.NextTitle, (level < levels.Length - 1) ? LocalizationManager.Translate(levels[level + 1]) : string.Empty);

		if (data.NextLabel != null)
			Utilities.HideParentAndChildrenButtonsSpritesAndText(data.NextLabel.gameObject, level >= levels.Length - 1);
		if (data.NextTitle != null)
			Utilities.HideParentAndChildrenButtonsSpritesAndText(data.NextTitle.gameObject, level >= levels.Length - 1);
		
		// Only the icon whose index equals the level stays visible.
		for (int i = 0; i < data.MasteryLevelIcon.Length; i++)
		{
			if (data.MasteryLevelIcon[i] != null)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(data.MasteryLevelIcon[i].gameObject, i != level);
		}
	}

	//-------------------------------------------------
	private IEnumerator ShowSummary()
	{
		// Update the labels prior to a bringIn
		SpriteText valText = null;

		// Get the stats for the progress bar
		QuavaVoAPIModels.UserRecord info = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref info);
		// When the XP boost applies, the bar uses xpEarned multiplied by WIN_BOOST, rounded.
		_xpTotalEarned = _matchEnd.xpBoosted ? Mathf.RoundToInt(_matchEnd.xpEarned * XpRewards.WIN_BOOST) : _matchEnd.xpEarned;
		if (info != null)
		{
			_xpStartingPoint = _matchEnd.xpCurrent;
			_xpNextLevel = info.NextLvlXP;

			if ((valText = GetChildTextFromPanel((int)PanelOrder.CommanderHandle)) != null)
				valText.Text = info.Handle;
		}
		else
		{
			// Without a user record, the bar falls back to fixed start and next-level values.
			_xpStartingPoint = 12;
			_xpNextLevel = 100;
		}
		// The end point is clamped to the next level. For example, start 80 and 50 earned with a
		// next level of 100 end at 100, so the bar fills and never wraps into a new level.
		_xpEndingPoint = Mathf.Clamp(_xpStartingPoint + _xpTotalEarned, _xpStartingPoint, _xpNextLevel);

		if (_XpValueText != null)
			_XpValueText.Text = _matchEnd.xpPossible.ToString();

		if (_IgcValueText != null)
			_IgcValueText.Text = _matchEnd.igcEarned.ToString();

		if (_IgcValueBonusExemptText != null)
			_IgcValueBonusExemptText.Text = _matchEnd.igcEarnedBonusExempt.ToString();

		if (_IgcTotalValueText != null)
			_IgcTotalValueText.Text = (_matchEnd.igcEarned + _matchEnd.igcEarnedBonusExempt).ToString();

		if ((valText = GetChildTextFromPanel((int)PanelOrder.CommanderXp, "Gauge")) != null)
		{
			valText.Text = _xpStartingPoint + " / " + _xpNextLevel;
			_textXPGaugeValue = valText;
		}
		if ((valText = GetChildTextFromPanel((int)PanelOrder.CommanderXp, "Level")) != null)
			valText.Text = (info != null) ? info.Lvl.ToString() : "1";

		foreach (ForgeElementData element in _ForgeElements)
		{
			if (element.TextCount != null)
				element.TextCount.Text = element.Count.ToString();
		}

		// One frame passes between filling in the labels and bringing the panels in.
		yield return null;

		for (int i = 0; i < _SortedPanels.Length; i++)
		{          
			// Bring panels in in the order they're sorted. (enables layering of UI)
			if (_SortedPanels[i] != null)
			{
				if (!_SortedPanels[i].gameObject.activeSelf)
				{
					// Inactive panels run Start before activation so they are set up before
					// BringIn.
					_SortedPanels[i].Start ();
					_SortedPanels[i].gameObject.SetActive(true);
				}
				_SortedPanels[i].BringIn();

				// specific panels need initialization like the progress bar
				switch ((PanelOrder)i)
				{
					case PanelOrder.CommanderXp: // Gauge
							_xpBar = _SortedPanels[i].GetComponentInChildren<UIProgressBar>();
						if (_xpBar != null)
						{
							_timerXPBarAnimation = new Timer(_progressBarAnimateTime, false);
							// The bar starts at start / next level. For example, 12 / 100 gives
							// 0.12, and the timer then animates it in Update.
							_xpBar.Value = (float)_xpStartingPoint / _xpNextLevel;
						}
						break;
					case PanelOrder.IgcTotalNumber:
						break;
					case PanelOrder.DragonMastery:
						_DragonMastery.timer = new Timer(_progressBarAnimateTime, false);
						if (_DragonMastery.IconWeb != null)
							_DragonMastery.IconWeb.Hide(false);
						break;
					case PanelOrder.WeaponMastery:
						_WeaponMastery.timer = new Timer(_progressBarAnimateTime, false);
						if (_WeaponMastery.IconWeb != null)
							_WeaponMastery.IconWeb.Hide(false);
						break;
				}
				// The pause follows each non-null panel. Null entries are skipped without waiting.
				yield return new WaitForSeconds(_pauseTime);
			}
		}
	}

	//-------------------------------------------------
	protected IEnumerator SetValueOverTime(SpriteText sprite, float startValue, float destValue, float time, string textFormat, string suffix)
	{
		// Eases the text from startValue toward destValue with SmoothDamp and assigns the text
		// only when the formatted string changes. The loop counts upward only: if startValue is
		// already within 0.001 of destValue or above it, only the start value is shown.
		if (null == sprite)
			yield break;

		float curValue = startValue;
		string valString = curValue.ToString(textFormat);
		if (suffix != null)
			valString += suffix;
		if (sprite.Text != valString)
			sprite.Text = valString;

		float velocity = 0;
		float lastTime = Time.time;
		while (curValue < destValue - 0.001f)
		{
			yield return null;

			float curTime = Time.time;
			// The frame's elapsed Time.time is passed as the delta, so the easing follows game
			// time.
			curValue = Mathf.SmoothDamp(curValue, destValue, ref velocity, time, float.MaxValue, curTime - lastTime);
			lastTime = curTime;

			valString = curValue.ToString(textFormat);
			if (suffix != null)
				valString += suffix;
			if (sprite.Text != valString)
				sprite.Text = valString;
		}
	}

	//-------------------------------------------------
	protected SpriteText GetChildTextFromPanel(int index, string textContains = null)
	{
		// Returns null for an index past the array or for an empty slot.
		if (index >= _SortedPanels.Length || _SortedPanels[index] == null)
			return null;

		return GetChildText(_SortedPanels[index].gameObject, textContains);
	}

	//-------------------------------------------------
	protected SpriteText GetChildText(GameObject obj, string textContains = null)
	{
		// This function searches in the children for the binarysprite text by containment.
		SpriteText[] objs = obj.GetComponentsInChildren<SpriteText>(true);
		foreach (SpriteText text in objs)
		{
			// Returns the first text, inactive ones included, whose object name contains the
			// substring. A null filter returns the first text found.
			if (textContains == null || text.name.Contains(textContains))
				return text;
		}
		return null;
	}

	//-------------------------------------------------
	protected void CheckTimer(ref Timer timer, SpriteText text, UIProgressBar bar, int start, int end, int next)
	{
		if (timer != null)
		{
			timer.Update(Time.deltaTime);

			// Interpolates by the elapsed fraction. For example, start 20, end 70 and next 100 at
			// half time give 45, a bar value of 0.45 and the text "45 / 100".
			float val = Mathf.Lerp(start, end, timer.GetElapsedAsPercent());
			bar.Value = val / next;
			if (null != text)
				text.Text = ((int)val) + " / " + next;

			// The timer is cleared through ref, so the caller's field stops the animation on later
			// frames.
			if (timer.GetIsElapsed())
				timer = null;
		}
	}

	//-------------------------------------------------
	protected void CheckMasteryTimer(MasteryData data)
	{
		if (data.timer == null)
			return;

		// Values are passed relative to prevXP, so the bar spans only the current level.
		CheckTimer(
			ref data.timer,
			data.XpGaugeText,
			data.XpBar,
			data.curXP - data.prevXP,
			data.newXP - data.prevXP,
			data.nextXP - data.prevXP);

		// Show the level up effect
		if (data.timer == null && data.nextXP > 0 && data.newXP >= data.nextXP)
		{
			if (data.LevelUpEffect != null && data.LevelUpEffectFiringPoint != null)
				BasicEffect.PlayEffect(data.LevelUpEffectFiringPoint, data.LevelUpEffect);
			
			UpdateMasteryLabels(data, data.curLevel + 1);
		}
	}
}
