/*
 * Keeps a tooltip-mode flag that OnDetailButtonPressed toggles. While the object is enabled, it
 * answers "GetIsInShowTooltipMode" queries by writing the flag into the ref argument.
 */
using UnityEngine;

public class PanelHUDLoadouts : MonoBehaviour
{
	private bool m_InShowTooltipMode = false;

	private void Start()
	{
	}
	
	private void OnEnable()
	{
		Messenger<bool>.AddListener(gameObject, "GetIsInShowTooltipMode", OnIsInShowTooltipMode);
	}
	
	private void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "GetIsInShowTooltipMode", OnIsInShowTooltipMode);
	}
	
	private void OnDetailButtonPressed()
	{
		m_InShowTooltipMode = !m_InShowTooltipMode;
	}
	
	private void OnIsInShowTooltipMode(ref bool isShowing)
	{
		isShowing = m_InShowTooltipMode;
	}
}
