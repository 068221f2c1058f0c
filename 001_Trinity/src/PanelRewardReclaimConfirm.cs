/*
 * Confirms reclaiming a match reward by spending option 128. A ShowRewardReclaimConfirm message
 * supplies IGC, XP and match ID; if the player holds none of that option, a message box points to
 * the shop instead, otherwise the amounts are shown and the panel comes in. Accept requests the
 * match finish with option 128 and dismisses. The finish or error reply is acted on only when its
 * match ID equals the stored one, and success forwards the rewards to the result panel through
 * ShowRewardReclaimResult.
 */
using System;
using UnityEngine;

public class PanelRewardReclaimConfirm : MonoBehaviour
{
	public SpriteText m_IgcReward;
	public SpriteText m_XpReward;
	
	public UIButton m_BtnAccept;
	public UIButton m_BtnCancel;
	
	protected int m_XpAmount = 0;
	protected int m_IgcAmount = 0;
	/// <summary>
	/// Match whose finish reply is awaited; set on show and set to -1 after a successful reply, so
	/// a repeated reply for that ID is ignored.
	/// </summary>
	protected Int64 m_MatchID;
	
	
	private void Awake()
	{
		if (null != m_BtnAccept) {
			// The button calls the method by its name string, so renaming OnAccept or OnCancel
			// breaks the wiring without a compile error.
			m_BtnAccept.scriptWithMethodToInvoke = this;
			m_BtnAccept.methodToInvoke = "OnAccept";
		}
		
		if (null != m_BtnCancel) {
			m_BtnCancel.scriptWithMethodToInvoke = this;
			m_BtnCancel.methodToInvoke = "OnCancel";
		}
	}
	
	
	private void OnEnable()
	{
		Messenger<int, int, Int64>.AddListener(gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm);
		Messenger<Int64, int, double, int>.AddListener(gameObject, "EndAPI:OnlineMatchFinished", OnOnlineMatchFinished);
		Messenger<Int64, int>.AddListener(gameObject, "EndAPI:OnlineMatchFinishError", OnOnlineMatchFinishError);
	}
	

	private void OnDisable() 
	{
		Messenger<int, int, Int64>.RemoveListener(gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm);
		Messenger<Int64, int, double, int>.RemoveListener(gameObject, "EndAPI:OnlineMatchFinished", OnOnlineMatchFinished);
		Messenger<Int64, int>.RemoveListener(gameObject, "EndAPI:OnlineMatchFinishError", OnOnlineMatchFinishError);
	}

	
	private void OnShowRewardReclaimConfirm(ref int IgcReward, ref int XpReward, ref Int64 MatchID)
	{
		// Make sure the player has an option that supports reclaiming a reward
		if( QuavaVoAPIUtilities.GetOptionCount( 128 ) <= 0 ) {
			// we don't have an option available to us so tell the user they need to buy one
			MonoBehaviour me = this;
			string title = string.Empty;
			// Names this class's GetMoreMarks method, sent along with me as the target of the
			// message box action.
			string buttonAction = "GetMoreMarks";
			string msgbox = "MessageBox_YesNo";
			string msg = LocalizationManager.Translate("Error_SorryyouneedtobuyanEpicWarMark");
			string btn = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref msgbox, ref me, ref title, ref buttonAction, ref msg, ref btn);
			return;
		}

		m_XpAmount = XpReward;
		m_IgcAmount = IgcReward;
		m_MatchID = MatchID;
		
		if (null != m_IgcReward) {
			m_IgcReward.Text = IgcReward.ToString();
		}
		
		if (null != m_XpReward) {
			m_XpReward.Text = XpReward.ToString();
		}
		
		BringInSelf();
	}
	
	
	private void OnOnlineMatchFinished(ref Int64 MatchID, ref int RewardOptionID, ref double IgcReward, ref int XpReward)
	{
		if (MatchID != m_MatchID) {
			return;
		}
		
		// The IGC reward arrives as a double and is floored to an int, so 12.9 is shown as 12.
		int intIgc = Mathf.FloorToInt((float) IgcReward);
		Messenger<int, int>.BroadcastToAllListeners("ShowRewardReclaimResult", ref intIgc, ref XpReward);
		m_MatchID = -1;
	}


	private void OnOnlineMatchFinishError(ref Int64 MatchID, ref int RewardOptionID)
	{
		if (MatchID != m_MatchID) {
			return;
		}
		
		// Probably a bad option ID, tell the user in a pop-up
		MonoBehaviour me = this;
		string title = string.Empty;
		string buttonAction = string.Empty;
		string msgbox = "MessageBox_YesNo";
		string msg = LocalizationManager.Translate("Error_Sorrytherewasanerrorupdatedthereward");
		string btn = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
		
		// After an error m_MatchID is kept, so a later reply for the same match is still handled.
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref msgbox, ref me, ref title, ref buttonAction, ref msg, ref btn);
	}
	
	
	private void GetMoreMarks()
	{
		// Open the storefront
		MainMenuManager.Menu menu = MainMenuManager.Menu.Shop;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
	
		// Switch to the epic war marks tab
		string tabMessage = "Button - War Marks";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref tabMessage);
	}

	
	private void OnAccept()
	{
		int OptionID = 128;
		// m_MatchID goes by ref, so a listener may overwrite it before the panel is dismissed.
		Messenger<Int64, int>.BroadcastToAllListeners("EndAPI:RequestOnlineMatchFinish", ref m_MatchID, ref OptionID);
		
		DismissSelf();
	}
	
	
	private void OnCancel()
	{	
		DismissSelf();
	}
	

	private void DismissSelf()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (null != panel) {
			panel.Dismiss();
		}
	}
	
	
	private void BringInSelf()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (null != panel) {
			panel.BringIn();
		}
	}
}
