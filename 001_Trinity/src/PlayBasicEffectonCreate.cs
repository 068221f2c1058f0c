/*
 * Plays the assigned effect once in Start if one is set.
 */
using UnityEngine;

public class PlayBasicEffectonCreate : MonoBehaviour
{
	public BasicEffect m_BasicEffect;
	
	public void Start ()
	{
		if (null != m_BasicEffect)
		{
			BasicEffect.PlayEffect (gameObject, m_BasicEffect);
		}
	}
}
