using UnityEngine;
using System.Collections;

public class ParticleOptimizer : MonoBehaviour 
{	
	/// <summary>
	/// This is a squared distance (800 units) compared against sqrMagnitude, which avoids a square
	/// root on every check.
	/// </summary>
	protected const float		m_RenderDistance = 640000; //pow(800,2)
	
	protected BasicEffectPriority m_EffectPriority = null;
	
	protected Transform			m_MainCameraTransform = null;
	protected Transform			m_MyTransform = null;
	
	protected bool				m_IsUI = false;
	/// <summary>
	/// This starts true, so nothing is toggled until the effect is first found out of range.
	/// </summary>
	protected bool				m_WithinRenderDistance = true;
	
	
	
	// Use this for initialization
	void Awake () 
	{
		m_EffectPriority = GetComponent<BasicEffectPriority>();
		m_MyTransform = transform;
		// True only when this object sits on the layer named "UI".
		m_IsUI = 0 != (1<<this.gameObject.layer & (1<<LayerMask.NameToLayer("UI")));
	}
	
	void OnEnable()
	{
		// UI effects never start the monitor, so they are never distance-culled.
		if ( !m_IsUI )
		{
			StartCoroutine("MonitorActivity");
		}
	}
	
	IEnumerator MonitorActivity()
	{
		while ( true )
		{
			//find camera (if needed)
			if ( null == m_MainCameraTransform )
			{
				if ( !m_IsUI &&  null != Camera.main)
				{
					m_MainCameraTransform = Camera.main.transform;
				}
				else if ( m_IsUI && UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 && UIManager.instance.uiCameras[0] != null && null != UIManager.instance.uiCameras[0].camera )
				{
					m_MainCameraTransform = UIManager.instance.uiCameras[0].camera.transform;
				}
			}
			
			//if we are at the right distance activate, otherwise de-activate
			if ( null != m_MainCameraTransform )
			{
				bool withinRenderDistance = (m_MainCameraTransform.position - m_MyTransform.position).sqrMagnitude <= m_RenderDistance;
				// Emitters and renderers are toggled only when the in-range state changes, not on
				// every tick.
				if ( withinRenderDistance != m_WithinRenderDistance )
				{
					m_WithinRenderDistance = withinRenderDistance;
					//if we aren't activating or we have no priority, update
					if ( !withinRenderDistance || null == m_EffectPriority || m_EffectPriority.ShouldPlay )
					{
						// Going out of range always disables. Coming back into range re-enables
						// only when there is no priority component or it says ShouldPlay.
						SetEnabled(m_WithinRenderDistance);
					}
				}
			}
			
			//Same as monitor frequency, but we do NOT want to step on them
			//since we spawn in mass on next frame they need
			float delay = Random.Range(0.45f,0.55f);
			
			// The random 0.45 to 0.55 s wait spreads out effects spawned on the same frame, so
			// their checks don't all land together.
			yield return new WaitForSeconds(delay);
		}
	}
	
	private void SetEnabled(bool enable)
	{
		// Children are fetched on every call, so children added after Awake are covered too.
		ParticleEmitter[] emitters = GetComponentsInChildren<ParticleEmitter>();
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		for ( int i = 0; i < emitters.Length; ++i )
		{
			emitters[i].emit = enable;
			emitters[i].enabled = enable;
		}
		
		for ( int i = 0; i < renderers.Length; ++i )
		{
			renderers[i].enabled = enable;
		}
	}
}
