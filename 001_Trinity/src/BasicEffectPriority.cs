using UnityEngine;

/// <summary>
/// BasicEffect runs this filter on every Play. Under load only high-priority parts show, and
/// local-only parts show just for the local player's effects.
/// </summary>
public class BasicEffectPriority : MonoBehaviour {

	public bool m_HighPriority = false;
	public bool m_LocalPlayerOnly = false;
	
	protected bool m_ShouldPlay = true;

	public bool ShouldPlay
	{
		get{return m_ShouldPlay;}
	}

	protected ParticleEmitter[] m_MyEmitters;
	protected Renderer[] m_MyRenderers;

	// Use this for initialization
	public void Awake ()
	{
		m_MyEmitters = GetComponentsInChildren<ParticleEmitter>();
		m_MyRenderers = GetComponentsInChildren<Renderer>();
	}
	
	public void OnPlay(bool EffectBelongsToLocalPlayer)
	{
		// Only renderers are turned back on below; emitters switched off here are left to
		// BasicEffect.
		if((PerformanceManager.m_NeedToPrioritize && !m_HighPriority)	// If auto quality is on to reduce particles
		   || (m_LocalPlayerOnly && !EffectBelongsToLocalPlayer))		// If this effect belongs to another player and this is only for the local player
		{
			foreach(ParticleEmitter particle in m_MyEmitters)
			{
				particle.emit = false;
			}
			foreach(Renderer renderer in m_MyRenderers)
			{
				renderer.enabled = false;
			}
			
			m_ShouldPlay = false;
		}
		else
		{
			foreach(Renderer renderer in m_MyRenderers)
			{
				renderer.enabled = true;
			}
			
			m_ShouldPlay = true;
		}

	}
}
