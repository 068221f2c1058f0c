/*
 * Mirrors the loaded user's record onto a SpriteText, a UIProgressBar or both, showing XP, rank or
 * handle according to m_Type. While enabled it listens for the load-complete and refresh messages,
 * and a zero-delay Invoke of DelayedStart blanks the widgets and pulls the values at once if the
 * user is already loaded. Each refresh reads the record through the "EndAPI:GetUserInfo"
 * broadcast, which relies on a listener filling the ref argument.
 */
using System;
using UnityEngine;


public class PlayerValuesListener : MonoBehaviour
{
	public enum Type
	{
		XP,
		RANK,
		USERNAME,
	}
	
	public Type		m_Type;
	
	protected SpriteText	m_Display;
	protected UIProgressBar	m_ProgressBar;

	// Use this for initialization
	void Awake ()
	{
		m_Display = GetComponent<SpriteText>();
		m_ProgressBar = GetComponent<UIProgressBar>();
		// With neither widget present there is nothing to drive, so the component removes itself.
		if(null == m_Display && null == m_ProgressBar)
			DestroyImmediate(this);
	}
	
	
	void DelayedStart()
	{
		if(null != m_Display)
			m_Display.Text = string.Empty;
			
		if(null != m_ProgressBar)
			m_ProgressBar.Value = 0.0f;
			
		bool loadComplete = false;
		// A listener is expected to set loadComplete; if none answers it stays false, and the
		// widgets wait for a load or refresh message instead.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref loadComplete);
		if(loadComplete)
			OnUserInfoRefreshed();
	}
	
	void OnEnable()
	{
		Messenger.AddListener( gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed);
		Messenger.AddListener( gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed);
		Invoke("DelayedStart", 0.0f);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener( gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed );
		Messenger.RemoveListener( gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed );
		// Cancels a DelayedStart still pending from OnEnable so it cannot run after the object was
		// disabled.
		CancelInvoke();
	}
	
	void OnUserInfoRefreshed()
	{
		if(null != m_Display)
		{
			string displayValue = GetDisplayValue();
			// Assigning only when the value differs avoids rewriting an unchanged widget on every
			// refresh message.
			if(m_Display.Text != displayValue)
				m_Display.Text = displayValue;
		}
		
		if(null != m_ProgressBar)
		{
			float displayValue = GetProgressValue();
			if(m_ProgressBar.Value != displayValue)
				m_ProgressBar.Value = displayValue;
		}
	}
	
	string GetDisplayValue()
	{
		QuavaVoAPIModels.UserRecord userInfo = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);
		if(null != userInfo)
		{
			if(m_Type == Type.XP)
			{
				// N0 gives digit grouping without decimals, e.g. 1250 and 3000 become "1,250 /
				// 3,000"; the separator follows the current culture.
				return userInfo.CurrentLvlXP.ToString("N0") + " / " + userInfo.NextLvlXP.ToString("N0");
			}
			else if(m_Type == Type.RANK)
			{
				return userInfo.Lvl.ToString("N0"); 
			}
			else if(m_Type == Type.USERNAME)
			{
				return userInfo.Handle; 
			}
		}
		// Reached when no record is returned or m_Type matches no branch.
		return string.Empty;
	}
	
	float GetProgressValue()
	{
		if(m_Type == Type.XP || m_Type == Type.RANK)
		{
			QuavaVoAPIModels.UserRecord userInfo = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);
			if(null != userInfo)
			{
				if(m_Type == Type.XP)
				{
					// Fraction of the level earned, e.g. 750 of 1000 gives 0.75; a NextLvlXP of
					// zero or less shows a full bar.
					return (userInfo.NextLvlXP > 0 ? (float)userInfo.CurrentLvlXP / (float)userInfo.NextLvlXP : 1.0f); 
				}
				else if(m_Type == Type.RANK)
				{
					return 1.0f; 
				}
			}
		}
		// USERNAME and a missing record leave the bar empty.
		return 0.0f;
	}
}
