/*
 * Shows the manager's current mission in a panel and passes the player's claim or skip choice
 * back. Start wires the two buttons to OnClaimReward and OnSkip. Each time the panel is brought
 * in, it fetches the current mission from MissionManager and fills the texts and button states
 * from it. Claiming dismisses the panel and hands the reward claim to MissionManager. Skipping
 * completes the mission directly in dev builds; otherwise, if the mission has a PC cost, it
 * broadcasts a "PurchaseDialog" request.
 */
using UnityEngine;
using System.Text;
using QuavaVo.Localization;

public class MissionDialog : PanelUtility 
{
	public SpriteText m_HeaderText;
	public SpriteText m_MissionText;
	public SpriteText m_RewardText;
	public UIButton m_ClaimButton;
	public UIButton m_SkipButton;
	public SpriteText m_SkipCostText;
	public SpriteText m_ProgressHeaderText;
	public SpriteText m_ProgressText;

	private MissionManager.Mission m_CurrentMission;
	private UIPanel m_ThisPanel;
	
	public override void Start()
	{
		base.Start();
		
		// Cached here so that OnClose can dismiss this panel.
		m_ThisPanel = gameObject.GetComponent<UIPanel>();
		
		if (null != m_ClaimButton)
		{
			// The buttons call their handler by its method-name string, so renaming OnClaimReward
			// or OnSkip silently breaks this wiring.
			m_ClaimButton.scriptWithMethodToInvoke = this;
			m_ClaimButton.methodToInvoke = "OnClaimReward";
		}
		
		if (null != m_SkipButton)
		{
			m_SkipButton.scriptWithMethodToInvoke = this;
			m_SkipButton.methodToInvoke = "OnSkip";			
		}
	}
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
	
		// Fetched on every bring-in because the manager's current mission changes as missions are
		// claimed or replaced.
		m_CurrentMission = MissionManager.GetCurrentMission();
		RefreshControls();
	}
	
	public void OnClose()
	{
		if (m_IsVisible)
		{
			m_ThisPanel.Dismiss();
		}
	}
	
	public void OnClaimReward()
	{
		// ClaimCurrentReward does nothing unless the mission is completed, and after a claim the
		// manager moves on to its next mission.
		OnClose();
		
		MissionManager.ClaimCurrentReward();
	}
	
	public void OnSkip()
	{
		if (null == m_CurrentMission)
			return;
		
		OnClose();

		// Dev builds complete the mission at no cost. A mission with zero PC cost only closes the
		// panel.
		if (GlobalSettings.IsDev)
		{
			MissionManager.CompleteMission(m_CurrentMission.Option.OptionID);
		}
		else if (m_CurrentMission.Option.PcCost > 0)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
		
			// The mission's option id is passed by reference, so a purchase dialog listener
			// receives which option to buy, paid in PC.
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog",
				ref m_CurrentMission.Option.OptionID, ref currency);
		}
	}

	
	void RefreshControls()
	{
		if (null == m_CurrentMission) 
			return;
		
		if (null != m_HeaderText)
		{
			m_HeaderText.Text = m_CurrentMission.Option.LongName;
		}
		
		if (null != m_MissionText)
		{
			m_MissionText.Text = m_CurrentMission.Option.Description;
		}
		
		if (null != m_RewardText)
		{
			m_RewardText.Text = GetRewardText();
		}
		if (null != m_SkipCostText)
		{
			m_SkipCostText.Text = m_CurrentMission.Option.PcCost.ToString();
		}
		
		if (null != m_ClaimButton)
		{
			// The claim button shows only for a completed mission. The skip button shows only for
			// an unfinished one that costs PC or runs in dev, so at most one of the two is
			// visible.
			m_ClaimButton.gameObject.SetActive(m_CurrentMission.Data.Completed);
		}
		
		if (null != m_SkipButton)
		{
			m_SkipButton.gameObject.SetActive(!m_CurrentMission.Data.Completed && 
				(m_CurrentMission.Option.PcCost > 0 || GlobalSettings.IsDev));
		}
		
		if (null != m_ProgressHeaderText && null != m_ProgressText)
		{
			bool show = false;
			
			// Progress appears only for multi-step missions: Total 5 with Progress 2 shows "2 /
			// 5", while Total 1 hides both labels.
			if (m_CurrentMission.Total > 1)
			{
				show = true;
				m_ProgressText.Text = string.Format("{0} / {1}", m_CurrentMission.Data.Progress, m_CurrentMission.Total);			
			}
			
			m_ProgressHeaderText.gameObject.SetActive(show);
			m_ProgressText.gameObject.SetActive(show);
		}
	}
	
	string GetRewardText()
	{
		if (null == m_CurrentMission) return string.Empty;
		
		StringBuilder sb = new StringBuilder();
		
		// Only the crystal reward is listed, so a zero reward yields an empty string.
		if (m_CurrentMission.Option.IgcReward > 0)
			sb.AppendFormat("{0} {1}", m_CurrentMission.Option.IgcReward, LocalizationManager.Translate("UImainmenuassets_Crystals"));

		return sb.ToString();
	}
}
