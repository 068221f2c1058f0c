/*
 * Lets a UI object open a main menu screen and optionally broadcast a named message, either when
 * pressed or when told to dismiss itself. Both paths send DisplayMenu, if enabled, before the
 * custom message; OnDismissSelf first closes the configured panel.
 */
using UnityEngine;


public class PrefabLoaderButton : MonoBehaviour
{
	public MainMenuManager.Menu	m_MenuToLoadOnPress;
	public UIPanel 				m_PanelToDismiss;
	public PanelUtility 		m_PanelToDismissUtil;
	public string				m_MessageToSendOnPress;
	public bool					m_SendDisplayMenu = true;
	
	// Fire a message to load a prefab with normal UI when pressed
	void OnPress()
	{
		if(m_SendDisplayMenu)
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners( MsgKeys.DisplayMenu, ref m_MenuToLoadOnPress ); 
			
		ProcessOnPressed();
	}
	
	void OnDismissSelf()
	{
		if(m_PanelToDismiss != null)
		{
			// The PanelUtility is used only when m_PanelToDismiss is set, and through it the panel
			// is dismissed only if visible.
			if(m_PanelToDismissUtil != null)
				m_PanelToDismissUtil.DismissIfVisible();
			else
				m_PanelToDismiss.Dismiss();
		}
			
		if(m_SendDisplayMenu)
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners( MsgKeys.DisplayMenu, ref m_MenuToLoadOnPress ); 
		
		ProcessOnPressed();
	}

	private void ProcessOnPressed()
	{
		// A null or empty message name sends nothing.
		if(!string.IsNullOrEmpty(m_MessageToSendOnPress))
		{
			Messenger.BroadcastToAllListeners(m_MessageToSendOnPress);
		}
	}
}
