/*
 * Broadcasts BeginMenuState when this object's panel starts a bring-in transition and EndMenuState
 * when it starts a dismiss transition, so the menu state stack follows the panel.
 */
using UnityEngine;

public class MenuStateActivator : MonoBehaviour
{
	public MenuState m_MenuState = MenuState.None;
	
	protected UIPanel m_MyPanel;
	
	protected void Awake()
	{
		m_MyPanel = GetComponent<UIPanel>();
		if (null != m_MyPanel)
		{
			// Both normal and override transitions are hooked, so the state follows the panel
			// whichever mode shows or hides it.
			EZTransition t = m_MyPanel.GetTransition(UIPanelManager.SHOW_MODE.PANEL_BRING_IN);
			if (t != null)
			{
				t.AddTransitionStartDelegate(OnBringInStart);
				t.AddTransitionEndDelegate(OnBringInEnd);
			}
			
			t = m_MyPanel.GetTransition(UIPanelManager.SHOW_MODE.PANEL_BRING_IN_OVERRIDE);
			if (t != null)
			{
				t.AddTransitionStartDelegate(OnBringInStart);
				t.AddTransitionEndDelegate(OnBringInEnd);
			}
			
			t = m_MyPanel.GetTransition(UIPanelManager.SHOW_MODE.PANEL_DISMISS);
			if (t != null)
			{
				t.AddTransitionStartDelegate(OnDismissStart);
				t.AddTransitionEndDelegate(OnDismissEnd);
			}
			
			t = m_MyPanel.GetTransition(UIPanelManager.SHOW_MODE.PANEL_DISMISS_OVERRIDE);
			if (t != null)
			{
				t.AddTransitionStartDelegate(OnDismissStart);
				t.AddTransitionEndDelegate(OnDismissEnd);
			}
		}
	}
	
	protected void Start()
	{
		// Without a panel there is nothing to transition, so the state begins once at Start and no
		// EndMenuState is ever sent for it.
		if (null == m_MyPanel)
		{
			Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref m_MenuState);
		}
	}
	
	protected void OnBringInStart(EZTransition EZTFinished)
	{
		Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref m_MenuState);
	}
	
	protected void OnBringInEnd(EZTransition EZTFinished)
	{		
	}
	
	protected void OnDismissStart(EZTransition EZTFinished)
	{
		Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref m_MenuState);
	}
	
	protected void OnDismissEnd(EZTransition EZTFinished)
	{
	}
}
