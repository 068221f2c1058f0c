/*
 * Runs a small state machine for a tutorial tips panel. The state is HIDE_TIPS while the tips
 * panel is up, AFTER_CLOSE while a follow-up panel shows for a timed span, and NO_PANEL otherwise.
 * Closing moves HIDE_TIPS to AFTER_CLOSE, and a delayed Invoke then returns it to NO_PANEL.
 * Turning tips off elsewhere drops HIDE_TIPS straight to NO_PANEL.
 */
using UnityEngine;

public class PanelTutorialInstructions : MonoBehaviour
{
	protected enum State
	{
		NO_PANEL,
		HIDE_TIPS,
		AFTER_CLOSE,
	}
	
	public UIPanel				m_PanelHideTips;
	public UIPanel				m_PanelAfterClose;
	public float				m_SecondsToShowAfterClosePanel = 5.0f;
	
	protected State				m_CurrentState = State.NO_PANEL;

	// Use this for initialization
	void Start ()
	{
		// The tips panel appears only when tips are enabled in settings and no tutorial is
		// running. Otherwise the state stays NO_PANEL, and later close calls do nothing.
		if ((GlobalSettings.GetTutorialTipsEnabled() == true) &&
			(TutorialManager.IsTutorialActive() == false))
		{
			// Default to this
			m_CurrentState = State.HIDE_TIPS;
			if (m_PanelHideTips != null)
			{
				m_PanelHideTips.BringIn();
			}
		}
	}

	void OnEnable()
	{
		Messenger<bool>.AddListener(gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled);
	}
	
	void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled);
	}
	
	private void OnTutorialTipsEnabled(ref bool enabled)
	{
		// If we're disabling, we need to tell our panel hide tips to go away
		if ((enabled == false) && (m_CurrentState == State.HIDE_TIPS))
		{
			if (m_PanelHideTips != null)
			{
				m_PanelHideTips.Dismiss();
			}
			
			m_CurrentState = State.NO_PANEL;
		}
	}
	
	private void OnClose()
	{
		if (m_CurrentState == State.HIDE_TIPS)
		{
			m_CurrentState = State.AFTER_CLOSE;
			
			if (m_PanelHideTips != null)
			{
				m_PanelHideTips.Dismiss();
			}
			
			if (m_PanelAfterClose != null)
			{
				m_PanelAfterClose.BringIn();
			}
			
			// With the default of 5.0, the follow-up panel is dismissed five seconds after the
			// tips panel closes.
			Invoke("FinishAfterClose", m_SecondsToShowAfterClosePanel);
		}
	}
	
	private void OnHideTips()
	{
		// OnClose runs while the state is still HIDE_TIPS, so the follow-up panel shows before the
		// setting is turned off and saved.
		OnClose();
		
		// Actually disable this part
		if (GlobalSettings.GetTutorialTipsEnabled() == true)
		{
			GlobalSettings.SetTutorialTipsEnabled(false);
			GlobalSettings.Save();
		}
	}
	
	private void FinishAfterClose()
	{
		if (m_CurrentState == State.AFTER_CLOSE)
		{
			if (m_PanelAfterClose != null)
			{
				m_PanelAfterClose.Dismiss();
			}
			
			m_CurrentState = State.NO_PANEL;
		}
	}
}
