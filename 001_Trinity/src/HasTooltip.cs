using UnityEngine;

/// <summary>
/// Shows m_TooltipInstance while the pointer is over this object's control and hides it when the pointer leaves.
/// Each m_TooltipDelegate hears the roll-over (true) or roll-off (false) first and may refuse it by returning false.
/// </summary>
public class HasTooltip : MonoBehaviour
{
	public delegate bool TooltipDelegate(bool over);

	public GameObject m_TooltipInstance;
	public TooltipDelegate m_TooltipDelegate;

	protected bool m_IsShowing = false;

	void Start()
	{
		AutoSpriteControlBase control = GetComponent<AutoSpriteControlBase>();
		if (null != control)
		{
			control.AddInputDelegate(OnControlInput);
		}
		if (null != m_TooltipInstance)
		{
			m_TooltipInstance.SetActive(false);
		}
	}

	void OnDisable()
	{
		if (m_IsShowing)
		{
			SetShowing(false);
		}
	}

	void OnControlInput(ref POINTER_INFO ptr)
	{
		if (!enabled)
		{
			return;
		}
		if (POINTER_INFO.INPUT_EVENT.MOVE == ptr.evt && !m_IsShowing && Allowed(true))
		{
			SetShowing(true);
		}
		else if (POINTER_INFO.INPUT_EVENT.MOVE_OFF == ptr.evt && m_IsShowing && Allowed(false))
		{
			SetShowing(false);
		}
	}

	bool Allowed(bool over)
	{
		return null == m_TooltipDelegate || m_TooltipDelegate(over);
	}

	void SetShowing(bool show)
	{
		m_IsShowing = show;
		if (null != m_TooltipInstance)
		{
			m_TooltipInstance.SetActive(show);
		}
	}
}
