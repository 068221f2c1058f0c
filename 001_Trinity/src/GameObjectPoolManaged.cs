/*
 * Resets the visual state of a pooled object between uses. Awake caches child trails, particle
 * emitters, animations and the renderers' initial enabled flags. OnPoolDestroy, broadcast by the
 * pool before deactivating, records the time, hides trails, rewinds animations and restores those
 * flags. PoolAwake, broadcast after reactivation, clears particles, replays animations and
 * re-enables trails once old segments could have faded.
 */
using UnityEngine;
using System.Collections;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;

public class GameObjectPoolManaged : MonoBehaviour
{
	protected float _poolDisableTime;
	protected TrailRenderer[] _trails;
	protected ParticleEmitter[] _emitters;
	protected Animation[] _animations;

	protected Renderer[] _renderers_enabled;
	protected Renderer[] _renderers_disabled;
	
	private void Awake()
	{
		//store off our trails
		if (uLink.Network.isServerOrCellServer) {
			// On a server the arrays stay empty, so trail, emitter and renderer resets are
			// skipped; animations below are still gathered.
			_trails = new TrailRenderer[0];
			_emitters =new ParticleEmitter[0];
			_renderers_enabled = new Renderer[0];
			_renderers_disabled = new Renderer[0];
		} else {
			_trails = GetComponentsInChildren<TrailRenderer>();
			_emitters = GetComponentsInChildren<ParticleEmitter>();
			var enabledList = new System.Collections.Generic.List<Renderer>();
			var disabledList = new System.Collections.Generic.List<Renderer>();
			var renderers = GetComponentsInChildren<Renderer>();
			foreach (var renderer in renderers) {
				// Trails are left out because their enabled flag is driven by PoolAwake and
				// OnPoolDestroy instead.
				if (renderer as TrailRenderer) {
					continue;
				}
				if (renderer.enabled) {
					enabledList.Add(renderer);
				} else {
					disabledList.Add(renderer);
				}
			}
			_renderers_enabled = enabledList.ToArray();
			_renderers_disabled = disabledList.ToArray();
		}
		
		foreach( var trail in _trails )
		{
			// Turning off autodestruct keeps trails and particle animators from destroying the
			// pooled object when they finish.
			trail.autodestruct = false;
		}
		
		var animators = GetComponentsInChildren<ParticleAnimator>();
		foreach( var animator in animators )
		{
			animator.autodestruct = false;
		}

		_animations = GetComponentsInChildren<Animation>();
		foreach( var animation in _animations )
		{
			if( animation.playAutomatically )
			{
				animation.Play();	
				animation.Sample();
			}
		}	
	}
	
	private void PoolAwake()
	{
		//ok now, when we creater our trails, they will have remnants, so we can't use them just yet.
		var lifetime = Time.time - _poolDisableTime;
		var wait = 0.1f;

		foreach( var trail in _trails )
		{
			if( null == trail )
			{
				continue;
			}
			// The trail stays hidden until trail.time plus 0.1 s have passed since return: with
			// time 0.5 and 0.2 s elapsed it waits 0.4 s; after 1 s elapsed it turns on at once.
			if (trail.time + wait > lifetime) {
				StartCoroutine(EnableTrailDelayed(trail, trail.time+wait - lifetime));
			} else {
				trail.enabled = true;
			}
		}

		foreach( var emitter in _emitters )
		{
			if( null == emitter )
			{
				continue;
			}
			emitter.ClearParticles();
		}

		bool recheck = false;

		foreach( var animation in _animations )
		{
			if( null == animation )
			{
				recheck = true;
				continue;
			}
			if( animation.playAutomatically )
			{
				animation.Play();	
				animation.Sample();
			}
		}
		// A destroyed Animation leaves a null entry, so the cache is rebuilt for the next reuse.
		if (recheck) {
			Debug.LogWarning("Had Null Animation Component in PoolAwake, Requiring Refresh: " + name);
			_animations = GetComponentsInChildren<Animation>();
		}
	}

	private void OnPoolDestroy()
	{
		//reset our state
		_poolDisableTime = Time.time;

		//set all our trail renderers back to zero
		foreach( var trail in _trails )
		{
			if (null != trail) {
				trail.enabled = false;
			}
		}

		foreach( var animation in _animations )
		{
			if (null != animation) {
				animation.Stop();

				//set our animation back to the beginning
				animation.Rewind();
			}
		}

		foreach( var rend in _renderers_enabled)
		{
			if( null != rend )
			{
				rend.enabled = true;
			}
		}

		foreach( var rend in _renderers_disabled)
		{
			if( null != rend )
			{
				rend.enabled = false;
			}
		}
	}

	private IEnumerator EnableTrailDelayed( TrailRenderer trail, float delay )
	{
		trail.enabled = false;
		yield return new WaitForSeconds(delay);
		yield return null;
		trail.enabled = true;
	}
}
