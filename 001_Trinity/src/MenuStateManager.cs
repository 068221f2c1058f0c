/*
 * Keeps a stack of active menu states, newest first, and broadcasts MenuStateChanged when the top
 * changes. BeginMenuState pushes and always announces; EndMenuState removes the first matching
 * entry; GetMenuState returns the top, or None when empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuStateManager : MonoBehaviour
{
	protected List<MenuState> m_MenuStates = new List<MenuState>();
	
	private void OnEnable()
	{
		Messenger<MenuState>.AddListener(gameObject, "BeginMenuState", OnBeginMenuState);
		Messenger<MenuState>.AddListener(gameObject, "EndMenuState", OnEndMenuState);
		Messenger<MenuState>.AddListener(gameObject, "GetMenuState", OnGetMenuState);
	}
	
	private void OnDisable()
	{
		Messenger<MenuState>.RemoveListener(gameObject, "BeginMenuState", OnBeginMenuState);
		Messenger<MenuState>.RemoveListener(gameObject, "EndMenuState", OnEndMenuState);
		Messenger<MenuState>.RemoveListener(gameObject, "GetMenuState", OnGetMenuState);
	}
	
	private void OnBeginMenuState(ref MenuState state)
	{
		// Duplicates are allowed, so a state begun twice must be ended twice to disappear.
		m_MenuStates.Insert(0, state);
		MenuState newState = state;
		Messenger<MenuState>.BroadcastToAllListeners("MenuStateChanged", ref newState);
	}
	
	private void OnEndMenuState(ref MenuState state)
	{
		MenuState prevState = (m_MenuStates.Count > 0) ? m_MenuStates[0] : MenuState.None;
		if (m_MenuStates.Remove(state) == true)
		{
			MenuState newState = (m_MenuStates.Count > 0) ? m_MenuStates[0] : MenuState.None;
			// Ending a state below the top, or one of two copies on top, leaves the top unchanged
			// and sends nothing.
			if (newState != prevState)
			{
				Messenger<MenuState>.BroadcastToAllListeners("MenuStateChanged", ref newState);
			}
		}
	}
	
	private void OnGetMenuState(ref MenuState state)
	{
		if (m_MenuStates.Count == 0)
		{
			state = MenuState.None;
		}
		else
		{
			state = m_MenuStates[0];
		}
	}
}
