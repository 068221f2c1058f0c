/*
 * Plays the assigned effect when Play is called, unless a "DisableBasicEffectEvents" message has
 * been received while enabled.
 */
using UnityEngine;

public class PlayBasicEffectEvent : MonoBehaviour
{
	public BasicEffect BasicEffectEvent;

	protected bool m_PlayEffects = true;

	void OnEnable()
	{
		Messenger.AddListener(gameObject, "DisableBasicEffectEvents", OnDisableBasicEffectEvents );
	}

	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DisableBasicEffectEvents", OnDisableBasicEffectEvents );
	}

	void OnDisableBasicEffectEvents()
	{
		// Nothing here sets the flag back to true, so effects stay off for this component's
		// lifetime.
		m_PlayEffects = false;
	}

	void Play()
	{
		if( m_PlayEffects
		&& enabled
		&& BasicEffectEvent != null)
		{
			BasicEffect.PlayEffect (gameObject, BasicEffectEvent);
		}
	}
}
