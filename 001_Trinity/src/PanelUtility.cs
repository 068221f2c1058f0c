/*
 * Base for panels that follow an EZ GUI UIPanel's transitions. Awake looks up the UIPanel and
 * routes both bring-in transitions to OnBringInStart and OnBringInEnd, and both dismiss
 * transitions to OnDismissStart and OnDismissEnd. Subclasses override those hooks and call the
 * base versions so that m_IsVisible stays current. That flag drives hotkey toggling and
 * DismissIfVisible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelUtility : MonoBehaviour
{
	// The hotkey used to toggle this panel
	public string		m_HotkeyAxisName = null;
	
	// Used to store our current state
	protected bool		m_IsVisible = false;
	
	// A cached reference to the UIPanel for this panel
	protected UIPanel	m_MyUIPanel = null;
	
	/// <summary>
	/// Subclasses that override this must call base.Awake, or m_MyUIPanel stays null and none of
	/// the transition hooks get registered.
	/// </summary>
	public virtual void Awake()
	{
		m_MyUIPanel = GetComponent<UIPanel>();
		if (m_MyUIPanel != null)
		{
			EZTransition T;
			
			T = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward);
			if (T != null)
			{
				T.AddTransitionStartDelegate(OnBringInStart);
				T.AddTransitionEndDelegate(OnBringInEnd);
			}
			
			T = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInBack);
			if (T != null)
			{
				T.AddTransitionStartDelegate(OnBringInStart);
				T.AddTransitionEndDelegate(OnBringInEnd);
			}
			
			T = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward);
			if (T != null)
			{
				T.AddTransitionStartDelegate(OnDismissStart);
				T.AddTransitionEndDelegate(OnDismissEnd);
			}
			
			T = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.DismissBack);
			if (T != null)
			{
				T.AddTransitionStartDelegate(OnDismissStart);
				T.AddTransitionEndDelegate(OnDismissEnd);
			}
		}
	}
	
	public virtual void OnEnable()
	{
		// The hotkey poll starts only when an axis name is set; a null or empty name means the
		// panel has no hotkey.
		if ((m_HotkeyAxisName != null) && (m_HotkeyAxisName.Length > 0))
		{
			StartCoroutine("CheckHotkey");
		}
	}

	public virtual void OnDisable()
	{
	}
	
	public virtual void Start ()
	{
	}
	
	protected IEnumerator CheckHotkey()
	{
		// The name is re-tested each frame, so clearing m_HotkeyAxisName ends the loop.
		while ((m_HotkeyAxisName != null) && (m_HotkeyAxisName.Length > 0))
		{
			if (Input.GetButtonDown(m_HotkeyAxisName))
			{
				OnToggle();
			}
			
			yield return null;
		}
	}
	
	public virtual void OnToggle()
	{
		if(m_MyUIPanel != null)
		{
			if(m_IsVisible)
			{
				m_MyUIPanel.Dismiss();
			}
			else
			{
				m_MyUIPanel.BringIn();
			}
		}
	}
	
	public virtual void OnBringInStart(EZTransition EZTFinished)
	{
		// Visibility flips at the start of a transition, not at its end. A toggle pressed
		// mid-animation therefore already sees the new state and calls the opposite action.
		m_IsVisible = true;
	}
	
	public virtual void OnBringInEnd(EZTransition EZTFinished)
	{
	}

	public virtual void OnDismissStart(EZTransition EZTFinished)
	{
		m_IsVisible = false;
	}
	
	public virtual void OnDismissEnd(EZTransition EZTFinished)
	{
	}
	
	// these are for external use and will properly call the local panel function
	public virtual void BringIn()
	{	
		if (m_MyUIPanel != null)
		{
			m_MyUIPanel.BringIn();
		}
	}
	
	public virtual void Dismiss()
	{
		if (m_MyUIPanel != null)
		{
			m_MyUIPanel.Dismiss();
		}
	}
	
	public virtual void DismissIfVisible()
	{
		if (m_IsVisible)
		{
			Dismiss();
		}
	}
}
