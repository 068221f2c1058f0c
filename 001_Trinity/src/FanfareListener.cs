using UnityEngine;
using System;

[RequireComponent(typeof(OptionOwnedUIToggle))]
public class FanfareListener : MonoBehaviour
{
	//Fanfare will play effect when user focuses on object
	
	private string m_FocusKey;
	public BasicEffect m_FanfareBasicEffect;
	private BasicEffect m_FanfareInstance;
	
	//Used if we want this to play on its own, not requiring initial focus keys (for effects like the diagonal shine on the pirate button)
	public bool m_RunAutomaticallyForDarrin;
	
	private void Start()
	{
		//Play automatically
		if (m_RunAutomaticallyForDarrin)
		{
			// Automatic play happens before the focus key is read and does not depend on it.
			m_FanfareInstance = BasicEffect.PlayEffect(gameObject, m_FanfareBasicEffect);
		}
		
		//retrieve variables
		OptionOwnedUIToggle toggle = GetComponent<OptionOwnedUIToggle>();
		
		if (toggle != null)
		{
			m_FocusKey = toggle.m_FocusKey;
		}
		else
		{
			Debug.LogError("I need an OptionOwnedToggleUI component for FanFare to properly work: " + gameObject.name);
		}
	}
	
	public void OnEnable()	{
		
		// Registered on enable and removed on disable, so a disabled object neither plays nor
		// stops its effect.
		Messenger<string>.AddListener(gameObject, "PlayFanfare", OnPlayFanfare);
		Messenger.AddListener(gameObject, "StopAllFanfare", OnStopAllFanfare);
	}
	
	
	public void OnDisable()
	{
		Messenger<string>.RemoveListener(gameObject, "PlayFanfare", OnPlayFanfare);
		Messenger.RemoveListener(gameObject, "StopAllFanfare", OnStopAllFanfare);
	}


	//Will play diagonal shine
	private void OnPlayFanfare(ref string focusKey)
	{
		// Plays only when the broadcast key equals this object's toggle key. Before Start has read
		// the key it is null, so an early broadcast is ignored.
		if (!string.IsNullOrEmpty(focusKey) && string.Equals(focusKey, m_FocusKey) && m_FanfareBasicEffect != null)
		{
			m_FanfareInstance = BasicEffect.PlayEffect(gameObject, m_FanfareBasicEffect);
		}
	}
	
	//Stop diagonal shine / fanfare if still playing
	private void OnStopAllFanfare()
	{
		if (m_FanfareInstance != null)
		{
			BasicEffect.StopEffect(ref m_FanfareInstance);
		}
	}
}
