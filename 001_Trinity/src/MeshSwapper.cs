/*
 * Turns a start object into an end object once, when m_DoTheSwap becomes positive (for example
 * when an animation drives it). Start hides the end pieces if asked; OnEnable starts polling,
 * which hands off to the delayed swap. The swap plays the transition effect on the start object,
 * else the end object, else this object, then waits and calls HideAllRecursively with true on the
 * start object and false on the end object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MeshSwapper : MonoBehaviour
{
	public float m_DoTheSwap = 0;
	
	public BasicEffect m_TransitionEffect = null;
	public BasicEffect m_StartTransitionEffect = null;
	public GameObject 			m_ObjectStart = null;
	public GameObject 			m_ObjectEnd = null;
	public float				m_TransitionDelayInSeconds = 0.0f;
	
	public bool					m_HideEndPiecesOnStart = true;
	
	protected bool				m_MeshesSwapped = false;
	
	void OnEnable()
	{
		// Once a swap has begun, re-enabling does not start polling again.
		if(!m_MeshesSwapped)	StartCoroutine("CheckForAnimationTrigger");
	}
	
	// Use this for initialization
	void Start()
	{
		// Hide the end pieces
		if ( m_HideEndPiecesOnStart && m_ObjectEnd != null )
		{
			m_ObjectEnd.HideAllRecursively();
		}
	}
	
	public void PlayStartFX()
	{
		if ( m_StartTransitionEffect != null )
		{
			BasicEffect.PlayEffect( gameObject, m_StartTransitionEffect );
		}
	}
	
	IEnumerator CheckForAnimationTrigger()
	{
		// Checked once per frame; zero or negative keeps waiting.
		while(m_DoTheSwap <= 0.0f)
		{
			yield return null;
		}
		
		StartCoroutine(SwapMeshesAfterDelay(m_ObjectStart, m_ObjectEnd, m_TransitionDelayInSeconds));
	}
	
	IEnumerator SwapMeshesAfterDelay(GameObject startObject, GameObject endObject, float delay)
	{
		// Set before the delay, so a re-enable during the wait cannot start a second poll.
		m_MeshesSwapped = true;
		
		if ( m_TransitionEffect != null )
		{
			if ( null != m_ObjectStart )
			{
				BasicEffect.PlayEffect( m_ObjectStart, m_TransitionEffect );
			}
			else if ( null != m_ObjectEnd )
			{
				BasicEffect.PlayEffect( m_ObjectEnd, m_TransitionEffect );
			}
			else
			{
				BasicEffect.PlayEffect( gameObject, m_TransitionEffect );
			}
		}
		if(delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}
		if ( m_ObjectStart != null )
		{
			m_ObjectStart.HideAllRecursively(true);
		}
		if ( m_ObjectEnd != null )
		{
			m_ObjectEnd.HideAllRecursively(false);
		}
	}
}
