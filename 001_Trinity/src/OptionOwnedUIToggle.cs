/*
 * Shows or hides its object depending on whether the user owns an option, or, in mission-only
 * mode, whether that option is the current uncompleted mission. Start picks a platform override,
 * records the local position and runs the first Toggle. After that, mission, option-update and
 * load messages run Toggle again. Hiding uses SetActive, recursive hiding, or a move to
 * Constants.Infinity. m_IsHidden lets OnDisable keep the listeners while SetActive hides the
 * object, so a later message can show it again.
 */
using UnityEngine;
using System;

public class OptionOwnedUIToggle : MonoBehaviour 
{
	/// <summary>
	/// A value of -1 turns Toggle off entirely. Listeners for option and mission messages are added
	/// only for IDs above 0.
	/// </summary>
	public int m_OptionID = -1;
	
	[Serializable]
	public class OptionSetting
	{
		public int OptionID;
		public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
	}
	
	/// <summary>
	/// In Start, the first entry whose platform matches the current one replaces m_OptionID.
	/// </summary>
	public OptionSetting[] m_PlatformOverrides;
	
	/// <summary>
	/// Flips the result, so the object is shown while the option is not owned.
	/// </summary>
	public bool m_Invert = false;
	public bool m_DoCameraFocusOnUnlock = false;
	public bool m_UseSetActive = false;
	public bool m_UseHideRecursive = false;
	public string m_FocusKey;
	public bool m_ActiveForMissionOnly = false;

	/// <summary>
	/// Position that UnHide restores when hiding works by moving the object.
	/// </summary>
	private Vector3 m_OriginalPosition;
	private bool m_Started = false;
	private bool m_UserLoaded = false;

	private bool m_IsHidden = false;
	private bool m_ListenersAdded = false;
	
	void Start () 
	{
		if( m_PlatformOverrides != null )
		{
			for( int i = 0, max = m_PlatformOverrides.Length; i < max; ++i )
			{
				// This runs in Start, after the first OnEnable has already chosen its listeners
				// using the inspector value of m_OptionID.
				if( m_PlatformOverrides[i].Platform == PlatformExtraInfo.GetPlatform(true))
				{
					m_OptionID = m_PlatformOverrides[i].OptionID;
					break;
				}
			}
		}
		
		m_OriginalPosition = transform.localPosition;
		
		// Toggle runs here while m_Started is still false, so a first UnHide here never sends a
		// camera focus.
		Toggle();
		m_Started = true;
		// If the user is already loaded, later load-complete messages are ignored by
		// OnLoadUserOptions.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref m_UserLoaded);
	}

	public void OnEnable()
	{
		// Listeners stay registered while the object is hidden with SetActive.
		if (m_ListenersAdded)
		{
			if (m_Started)
				Toggle();
			return;
		}
		m_ListenersAdded = true;
		
		if (m_OptionID > 0)
		{
			Messenger<int>.AddListener(gameObject, MsgKeys.MissionComplete, OnMissionUpdate);
			Messenger<int>.AddListener(gameObject, MsgKeys.MissionUpdate, OnMissionUpdate);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionsUpdated);
			Messenger.AddListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
		}

		if (m_FocusKey != null)
		{
			Messenger<string>.AddListener(gameObject, MsgKeys.FocusMenuPOI, OnFocus);
		}
		
		Messenger.AddListener(gameObject, MsgKeys.MissionAvailable, OnMissionAvailable);
		
		if (m_Started)
			Toggle();
	}

	public void OnDisable()
	{
		// Hide's SetActive(false) triggers this method. Returning early keeps the listeners, so
		// option or mission messages can reactivate the object.
		if (m_UseSetActive && m_IsHidden)
			return;
		m_ListenersAdded = false;
		
		if (m_OptionID > 0)
		{
			Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionComplete, OnMissionUpdate);
			Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionUpdate, OnMissionUpdate);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionsUpdated);
			Messenger.RemoveListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
		}

		if (m_FocusKey != null)
		{
			Messenger<string>.RemoveListener(gameObject, MsgKeys.FocusMenuPOI, OnFocus);
		}
		
		Messenger.RemoveListener(gameObject, MsgKeys.MissionAvailable, OnMissionAvailable);
	}

	void OnDestroy()
	{
		// Clears the hidden flag so OnDisable does not return early, and the listeners are
		// removed.
		if (m_ListenersAdded)
		{
			m_IsHidden = false;
			OnDisable();
		}
	}


	public bool isHidden
	{
		get { return m_IsHidden; }
		set { m_IsHidden = value; }
	}

	private void OnMissionUpdate(ref int optionID)
	{
		// Any message about this option runs Toggle again, whatever changed.
		if (m_OptionID == optionID)
			Toggle();
	}

	private void OnOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList updateList)
	{
		foreach( QuavaVoAPIModels.UserOptionUpdate update in updateList.Updates )
		{
			// Every update is checked, including those with a zero or negative delta.
			OnMissionUpdate( ref update.UserOption.OptionID );
		}
	}
	
	private void OnMissionAvailable()
	{
		if (m_ActiveForMissionOnly)
		{
			Toggle();
		}
	}
	
	private void OnLoadUserOptions()
	{
		// Only the first load after Start counts; later load messages do nothing.
		if (m_UserLoaded || !m_Started)
			return;
		
		m_UserLoaded = true;
		
		Toggle();
	}

	private void Toggle()
	{
		if (m_OptionID != -1)
		{
			bool hasOption = QuavaVoAPIUtilities.GetHasOption( m_OptionID );
			// If active ends up true, the object is hidden. Before the invert, it stays true only
			// when the option is not held.
			bool active = true;
			
			if (m_ActiveForMissionOnly)
			{
				MissionManager.Mission mission = MissionManager.GetCurrentMission();
				// In mission-only mode, ownership is ignored: the object is shown while the
				// current mission is this option and is not completed.
				if (mission != null && mission.Option.OptionID == m_OptionID && !mission.Data.Completed)
				{
					hasOption = true;
				}
				else
				{
					hasOption = false;
				}
			}
			
			if (hasOption)
				active = false;
				
			// Example: option not owned with m_Invert false gives active true, so Hide runs. With
			// m_Invert true, UnHide runs instead.
			if (m_Invert)
				active = !active;
			
			if (active)
				Hide();
			else
				UnHide();
		}
	}
	
	private void UnHide()
	{	
		if (m_UseSetActive)
			gameObject.SetActive(true);
		else if (m_UseHideRecursive)
			Utilities.HideAllRecursively(gameObject, false);
		else
			transform.localPosition = m_OriginalPosition;
			
		// Focus does nothing before Start has finished.
		if (m_DoCameraFocusOnUnlock)
			Focus();
			
		m_IsHidden = false;
	}
	
	private void Hide()
	{
		// Set before SetActive(false) so that the OnDisable it triggers sees the object as hidden
		// and keeps its listeners.
		m_IsHidden = true;
		
		if (m_UseSetActive)
			gameObject.SetActive(false);
		else if (m_UseHideRecursive)
			Utilities.HideAllRecursively(gameObject, true);
		else
			transform.localPosition = Constants.Infinity;
			
		m_IsHidden = true;
	}
	
	private void OnFocus(ref string key)
	{
		if (key.Equals(m_FocusKey))
			Focus();
	}
	
	private void Focus()
	{
		if (!m_Started)
			return;
			
		float x = transform.position.x,
		y = transform.position.y,
		z = 0, 
		w = 0;
		
		// Sends the world x and y, with z and w at 0, to the POIPositionNotification listeners.
		Messenger<float,float,float,float>.BroadcastToAllListeners("POIPositionNotification", ref x, ref y, ref z, ref w);
	}
}
