/*
 * Shows a result panel when the match-end scoreboard message arrives while enabled, but only for a
 * newly completed adventure act. It fills in the act title, the star count and at most one extra
 * reward: the first eligible item option, or else the ExtraIgc amount. All data comes from
 * GlobalSettings adventure state; the message's own arguments are not read.
 */
using UnityEngine;
using System;
using QuavaVo.Localization;
using QuavaVoAPIModels;

public class PanelStarUnlocked : PanelUtility {

	public SpriteText m_ActTitle;
	public SpriteText m_TotalStarCount;

	public GameObject m_ItemRewardObj;
	public GameObject m_IgcRewardObj;

	public SpriteText m_ItemRewardTitle;
	public SpriteText m_ItemRewardDescription;
	public WebUIImage m_ItemRewardImage;
	public SpriteText m_IgcRewardAmount;

	public override void OnEnable() {
		base.OnEnable();
		Messenger<string, string>.AddListener(base.gameObject, "DisplayMatchEndScoreboard", this.OnDisplayMatchEndScoreboard);
	}

	public override void OnDisable() {
		base.OnDisable();
		Messenger<string, string>.RemoveListener(base.gameObject, "DisplayMatchEndScoreboard", this.OnDisplayMatchEndScoreboard);
	}

	private void OnDisplayMatchEndScoreboard(ref string playerStats, ref string gameData) {
		// Leaves the panel untouched outside adventures, and when the result is missing, failed or
		// for an act already completed.
		if (String.IsNullOrEmpty(GlobalSettings.sAdventureMapName) || GlobalSettings.sAdventureRecentComplete == null || !GlobalSettings.sAdventureRecentComplete.success || GlobalSettings.sAdventureRecentComplete.AlreadyComplete)
			return;

		QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(GlobalSettings.sAdventureAct);
		// An act ID that resolves to no option shows nothing.
		if (actOption == null)
			return;

		if (null != m_ActTitle) {
			m_ActTitle.Text = actOption.Name + " - " + actOption.LongName;
		}
		if (null != m_TotalStarCount) {
			m_TotalStarCount.Text = ActStarProgress.GetStarCountString(actOption);
		}

		// Both reward groups are hidden first, so at most one of them is visible afterwards.
		if (null != m_ItemRewardObj) {
			m_ItemRewardObj.SetActive(false);
		}
		if (null != m_IgcRewardObj) {
			m_IgcRewardObj.SetActive(false);
		}

		QuavaVoAPIModels.Option rewardOption = null;
		if (GetExtraRewardOption(out rewardOption)) {
			if (null != m_ItemRewardObj) {
				m_ItemRewardObj.SetActive(true);
			}
			if (null != m_ItemRewardTitle) {
				m_ItemRewardTitle.Text = rewardOption.Name;
			}
			// Ship rewards keep whatever description text the label already holds.
			if (null != m_ItemRewardDescription && rewardOption.Type != "ship") {
				m_ItemRewardDescription.Text = rewardOption.Description;
			}
			if (null != m_ItemRewardImage) {
				m_ItemRewardImage.LoadImage(rewardOption.ThumbnailUrl);
			}
		} else if (GlobalSettings.sAdventureRecentComplete.ExtraIgc > 0) {
			if (null != m_IgcRewardObj) {
				m_IgcRewardObj.SetActive(true);
			}
			if (null != m_IgcRewardAmount) {
				m_IgcRewardAmount.Text = GlobalSettings.sAdventureRecentComplete.ExtraIgc.ToString();
			}
		}

		BringIn();
	}

	/// <summary>
	/// Returns the first ExtraRewards ID that resolves to an option whose Type is not "actrewards".
	/// For example, with [a, b] where a resolves to an "actrewards" option, b is returned. IDs that
	/// fail to resolve are skipped.
	/// </summary>
	protected bool GetExtraRewardOption(out QuavaVoAPIModels.Option rewardOption) {
		if (GlobalSettings.sAdventureRecentComplete.ExtraRewards != null && GlobalSettings.sAdventureRecentComplete.ExtraRewards.Length > 0)
		{
			for (int i = 0; i < GlobalSettings.sAdventureRecentComplete.ExtraRewards.Length; i++)
			{
				int optionID = GlobalSettings.sAdventureRecentComplete.ExtraRewards[i];
				if (QuavaVoAPIUtilities.GetOption(optionID, out rewardOption, Locale.xx) && rewardOption.Type != "actrewards")
				{
					return true;
				}
			}
		}
		// Reset here because GetOption may have left a rejected option in it.
		rewardOption = null;
		return false;
	}
}
