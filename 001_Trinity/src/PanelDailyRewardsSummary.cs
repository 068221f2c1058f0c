/*
 * Shows the rewards summary with an optional share checkbox. On bring-in, the box is hidden and
 * unchecked when posting is not allowed; otherwise it is checked only in the web player. On
 * dismiss, a checked box with a nonzero feed option ID triggers a feed post. State 0 means checked
 * and 1 means unchecked.
 */
using UnityEngine;

public class PanelDailyRewardsSummary : PanelUtility
{
	public UIStateToggleBtn m_SendToFacebookCheck;
	public int m_FacebookFeedOptionID;
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
	    base.OnBringInStart(EZTFinished);
		SetShareState();
	}
	
	public override void OnBringInEnd(EZTransition EZTFinished)
	{
		base.OnBringInEnd(EZTFinished);
		
		if (null != m_SendToFacebookCheck)
		{
			// Re-applies the current checkbox state once the transition has finished.
			m_SendToFacebookCheck.SetState(m_SendToFacebookCheck.StateNum);
		}
	}
	
	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart(EZTFinished);
		if (null != m_SendToFacebookCheck && m_SendToFacebookCheck.StateNum == 0 && m_FacebookFeedOptionID != 0)
		{			
			// Posting happens at dismiss, so only the box's state when the panel leaves matters.
			JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID, null);
		}
	}
	
	private void SetShareState()
	{
		if (null != m_SendToFacebookCheck)
		{
			int btnState = 0; // checked
			if (!QuavaVoAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
			{				
				btnState = 1; // unchecked				
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
			}
			else
			{
				btnState = Application.isWebPlayer ? 0 : 1; // check if web player otherwise uncheck
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
			}
			
			m_SendToFacebookCheck.SetState(btnState);
		}
	}
}
