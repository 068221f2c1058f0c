/*
 * Dismisses its panel when an ability is picked from a tooltip and brings it back when the
 * full-screen tooltip closes, listening only while enabled.
 */
using UnityEngine;

public class PanelDetailsModeOverlay : MonoBehaviour
{
	public UIPanel m_MyPanel = null;

	private void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.ToolTip_AbilitySelected, OnTooltipAbilitySelected);
		Messenger.AddListener(gameObject, MsgKeys.FullScreenToolTipClosed, OnFullScreenToolTipClosed);
	}
	
	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.ToolTip_AbilitySelected, OnTooltipAbilitySelected);
		Messenger.RemoveListener(gameObject, "FullScreenToolTipClosed", OnFullScreenToolTipClosed);
	}
	
	private void OnTooltipAbilitySelected()
	{
		if (m_MyPanel != null)
		{
			m_MyPanel.Dismiss();
		}
	}
	
	private void OnFullScreenToolTipClosed()
	{
		if (m_MyPanel != null)
		{
			m_MyPanel.BringIn();
		}
	}
}
