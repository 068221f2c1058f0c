/*
 * Hides this object's panel, or the object itself, while the current menu state is in its excluded
 * list, or while it is not when inversion is on.
 */
using UnityEngine;

public class MenuStateExcluder : MonoBehaviour
{
	public MenuState[] m_ExcludedStates;
	public bool m_InvertExclusion = false;
	
	protected UIPanel m_MyPanel;
	protected bool m_Hidden = false;
	
	private void Awake()
	{
		m_MyPanel = GetComponent<UIPanel>();
		
		Messenger<MenuState>.AddListener(gameObject, "MenuStateChanged", OnMenuStateChanged);
	}
	
	private void OnDestroy()
	{
		Messenger<MenuState>.RemoveListener(gameObject, "MenuStateChanged", OnMenuStateChanged);
	}
	
	private void OnEnable()
	{
		// A zero-delay Invoke defers the check, so the state is read after other startup code has
		// run.
		Invoke("CheckInitialState", 0.0f);
	}
	
	private void CheckInitialState()
	{
		MenuState configState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref configState);
		CheckState(configState, true);
	}
	
	private void OnMenuStateChanged(ref MenuState newState)
	{
		CheckState(newState, false);
	}
	
	private void CheckState(MenuState newState, bool force)
	{
		bool exclude = IsExcluded(newState);
		// The first check is forced so the panel matches the state even when m_Hidden already
		// agrees.
		if (exclude != m_Hidden || force == true)
		{
			m_Hidden = exclude;
			
			if (null != m_MyPanel && gameObject.activeInHierarchy == true)
			{
				if (m_Hidden == true)
				{
					m_MyPanel.Dismiss();
				}
				else
				{
					m_MyPanel.BringIn();
				}
			}
			else
			{
				// Without a panel, or while inactive in the hierarchy, the object is switched on
				// or off directly.
				gameObject.SetActive(!m_Hidden);
			}
		}
	}
	
	private bool IsExcluded(MenuState state)
	{
		bool exclude = false;
		for (int i = 0; i < m_ExcludedStates.Length; ++i)
		{
			if (m_ExcludedStates[i] == state)
			{ 
				exclude = true;
				break;
			}
		}
		
		return exclude != m_InvertExclusion;
	}
}
