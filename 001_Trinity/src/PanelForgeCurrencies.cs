/*
 * Opens the send-request menu for the forge-element request type. It uses its own panel manager
 * when both references are set; otherwise it broadcasts a message so another handler opens the
 * menu.
 */
using UnityEngine;

public class PanelForgeCurrencies : MonoBehaviour
{
	public UIPanel m_SendRequestMenu;
	public UIPanelManager m_PanelManager;
	
	private void RequestForgeElement()
	{
		OpenSendRequestMenu((int)QuavaVo.Request.Type.ForgeElement);
	}

	private void OpenSendRequestMenu(int requestType)
	{
		if (null != m_SendRequestMenu && null != m_PanelManager)
		{
			m_PanelManager.BringIn(m_SendRequestMenu, UIPanelManager.MENU_DIRECTION.Forwards);			
			// The request type is sent after the menu has been brought in.
			Messenger<int>.BroadcastToAllListeners("SetSendRequestType", ref requestType);
		}
		else
		{
		    Messenger<int>.BroadcastToAllListeners(MsgKeys.OpenSendRequestMenu, ref requestType);
		}
	}
}
