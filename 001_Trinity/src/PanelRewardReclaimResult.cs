/*
 * Shows the reclaimed IGC and XP amounts received through the ShowRewardReclaimResult message and
 * offers an optional Facebook feed post on Continue. SetShareState hides the share toggle when
 * posting isn't allowed for m_FacebookFeedOptionID.
 */
using System.Collections;
using UnityEngine;

public class PanelRewardReclaimResult : MonoBehaviour
{
	public SpriteText m_IgcReward;
	public SpriteText m_XpReward;
	public UIButton m_BtnContinue;
	public UIStateToggleBtn m_SendToFacebookCheck;
	/// <summary>
	/// Zero turns posting off in OnContinue.
	/// </summary>
	public int m_FacebookFeedOptionID = 0;
	
	protected int m_XpAmount = 0;
	protected int m_IgcAmount = 0;
	
	
	private void Awake()
	{
		if (null != m_BtnContinue) {
			m_BtnContinue.scriptWithMethodToInvoke = this;
			m_BtnContinue.methodToInvoke = "OnContinue";
		}
	}
	
	
	private void OnEnable()
	{
		Messenger<int, int>.AddListener(gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult);
	}
	

	private void OnDisable() 
	{
		Messenger<int, int>.RemoveListener(gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult);
	}

	
	private void OnShowRewardReclaimResult(ref int IgcReward, ref int XpReward)
	{
		m_XpAmount = XpReward;
		m_IgcAmount = IgcReward;

		if (null != m_IgcReward) {
			m_IgcReward.Text = IgcReward.ToString();
		}
		
		if (null != m_XpReward) {
			m_XpReward.Text = XpReward.ToString();
		}
		
		SetShareState();
		BringInSelf();
	}
	
	
	private void OnContinue()
	{
		// Check to see if the user is interested in sharing
		if ( m_SendToFacebookCheck != null && m_SendToFacebookCheck.StateNum == 0 && m_FacebookFeedOptionID != 0 ) {
			// If so, Push the share stream out to Facebook

			JavaScriptCommunicator.PostToFeed( m_FacebookFeedOptionID, (Hashtable)null );
		}
		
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
	
	
	private void SetShareState()
	{
		if ( null != m_SendToFacebookCheck ) {
			// HideAllRecursively takes true to hide, so the toggle is hidden exactly when
			// GetCanPostStream returns false.
			if ( QuavaVoAPIUtilities.GetCanPostStream( -1, m_FacebookFeedOptionID ) == false ) {
				Utilities.HideAllRecursively( m_SendToFacebookCheck.gameObject, true );
			} else {
				Utilities.HideAllRecursively( m_SendToFacebookCheck.gameObject, false );
			}
		}
	}
}
