/*
 * Pulses the alpha of every SpriteBase and SpriteText below this object, inactive ones included,
 * between m_MinAlpha and m_MaxAlpha once per m_Period seconds. StartEffect launches the
 * ProcessEffect coroutine unless one is running. StopEffect only clears a flag, so the coroutine
 * finishes the current pulse and may then deactivate the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PulseColor : MonoBehaviour
{
	public float 	m_Period		= 1.0f;		// Amount of time for 1 pulse
	public float	m_MinAlpha		= 0.1f;
	public float 	m_MaxAlpha		= 0.5f;
	
	bool			m_EffectEnabled		= false;
	bool			m_EffectProcessing	= false;
	/// <summary>
	/// Set by StopEffect and read when the coroutine ends.
	/// </summary>
	bool			m_DisableAfterEffectStop = true;
	
	float			m_TimeStart;
	int 			m_CurPeriod 		= 0;
	
	SpriteBase[] 	m_SpriteChildren;
	SpriteText[]	m_SpriteText;
	
	void Awake()
	{
		m_SpriteChildren	= GetComponentsInChildren<SpriteBase>(true);
		m_SpriteText		= GetComponentsInChildren<SpriteText>(true);
	}

	public void StartEffect()
	{
		m_EffectEnabled = true;
		if(!m_EffectProcessing)
			StartCoroutine(ProcessEffect());
	}
	
	public void StopEffect(bool DisableAfterEffectStop)
	{
		m_EffectEnabled = false;
		m_DisableAfterEffectStop = DisableAfterEffectStop;
		// With no coroutine running there is no pulse to finish, so deactivation happens at once.
		if(!m_EffectProcessing && DisableAfterEffectStop)
			gameObject.SetActive(false);
	}
	
	
	IEnumerator ProcessEffect()
	{
		m_EffectProcessing	= true;
		m_TimeStart			= Time.time;
		
		m_CurPeriod = 0;
		
		while(true)
		{
			float	curTime		= Time.time - m_TimeStart;
			float 	timePer		= curTime / m_Period;
			
			int		curPeriod	= Mathf.FloorToInt(timePer);
			
			float fRadiansPercent	= timePer * 2.0f * Mathf.PI;
			// Cosine curve that starts at the minimum: with the defaults 0.1 and 0.5, t = 0 gives
			// 0.1, a quarter period 0.3 and half a period 0.5.
			float fAlpha			= (0.5f - Mathf.Cos(fRadiansPercent) / 2) * (m_MaxAlpha - m_MinAlpha) + m_MinAlpha;
			// After a stop the loop exits only once a new period begins, when the alpha is back
			// near m_MinAlpha, and before that frame's alpha is applied.
			if(!m_EffectEnabled && curPeriod > m_CurPeriod)
				break;
			m_CurPeriod = curPeriod;
			
			// fade each sprite
			foreach(SpriteBase curSprite in m_SpriteChildren)
			{
				// Only alpha changes; the RGB values are kept.
				Color newColor = curSprite.TransitionColor;
				newColor.a	= fAlpha;
				curSprite.TransitionColor = newColor;
			}
			
			// fade each sprite text
			foreach(SpriteText curSpriteText in m_SpriteText)
			{
				Color newColor = curSpriteText.Color;
				newColor.a	= fAlpha;
				curSpriteText.Color = newColor;
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		m_EffectProcessing = false;
		if(m_DisableAfterEffectStop)
			gameObject.SetActive(false);
			
		yield break;
	}
}
