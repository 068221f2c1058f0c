using UnityEngine;

/// <summary>
/// Client-side effect that drives audio emitters, particles, lightning, camera shake and an
/// optional clip on the source object. It returns itself to the pool, or is destroyed, once nothing
/// reports playing.
/// </summary>
public class BasicEffect : MonoBehaviour
{
	public const int cFXAnimLayer = 99;		// Animation layer to use when blending with other anims.  This is set really high to override the CharacterController's normal blending animaition.
	
	public enum Facing
	{
		FULL,
		ONLY_Z,
		NONE
	};
	
	public bool m_Attach;
	public bool m_LoopParticles;
	
	public AnimationClip m_AnimationToPlayOnObject;
	public bool m_AnimationHighPriority;
	
	/// <summary>
	/// -1 is the default team; PlayEffect only overwrites it when its TeamOverride is not -2.
	/// </summary>
	public int m_TeamID = -1;

	public BasicEffect m_ChainEffect;
	
	public float m_LifeTime;
	
	public bool m_DontCache;
	
	public bool m_BlendAnimation;
	public float m_BlendTime = 0.1f;
	private string m_AnimationDefault = "idle"; // Only used for non-blending animations.
	
	public bool m_DoNotCull = false;
	
	public bool m_RunUntilStopped = false;
	
	public bool m_IsBreath = false;
	public int m_BreathID;
	
	public Facing m_AttachedRotationInherit = Facing.FULL;
	
	protected CameraShakeEffect m_CameraShakeEffect;
	
	protected ParticleEmitter[] m_ParticleEmitters;
	protected ParticleSystem[] m_ParticleSystems;
	protected ParticleAnimator[] m_ParticleAnimators;
	protected AudioEmitter[] m_AudioEmitters;
	protected BasicEffectPriority[] m_BasicEffectPriorities;
	
	protected GameObject m_SourceGameObject;
	private Renderer m_SourceRenderer;
	protected GameObject m_TargetGameObject;
	protected Transform m_AttachedParent;
	
	protected bool m_EffectBelongsToLocalPlayer = false;
	
	private string m_AnimationClipTag;
	
	private bool m_SourceGameObjectExists;
	private bool m_TargetGameObjectExists;
	
	private Animation m_AnimationComponent;
	
	private BasicEffect m_ChainEffectInstance;
	
	private float m_TimeSincePlay;
	
	private Lightning m_LightningComponent;
	private LineRenderer m_LineRendererComponent;
	
	private static bool m_IsApplicationQuitting = false;
	
	/// <summary>
	/// This is a shared counter, so every clip added to a source's Animation gets its own name and
	/// several effects can add clips to the same Animation without clashing.
	/// </summary>
	private static int s_AnimClipSeed;
	
	/// <summary>
	/// This is a real-time deadline for the lifetime, and 0 means no deadline. With m_LifeTime 2
	/// and Play at 10.0s real time, Stop is forced at 12.0s.
	/// </summary>
	private float m_DieAt = 0.0f;
	private bool m_IsStopped;
	static private int sUILayer = -1;
	
	//Can be used to allow sound volume control on every BasicEffect instance
	public static float m_BasicEffectVolumeScalar = 1.0f;
	protected BasicEffect m_ParentFX = null;
					
	// Public Static Methods ///////////////////////////////////// 
	
	public static BasicEffect GetEffect(BasicEffect Prefab, Vector3 Position, Quaternion Rotation)
	{
		BasicEffect effect = null;
		if(!Prefab.m_DontCache)
		{
			// Get one from the pool
			effect = GameObjectPoolManager.Instantiate(Prefab.gameObject, Position, Rotation).GetComponent<BasicEffect>();
			if( null != effect )
			{
				// This needs to be reset
				effect.GenerateClipTag();
				effect.m_ParentFX = Prefab;
			}
		}
		
		// If we didn't get one from cache either because it was negative or because the pool didn't have one, spawn a new one
		if( null == effect )
		{
			effect = Instantiate(Prefab, Position, Rotation) as BasicEffect;
			effect.m_ParentFX = Prefab;
		}
		
		return effect;
	}
	
	/// <summary>
	/// Does nothing for a null prefab or one marked m_DontCache, since those are never taken from
	/// the pool.
	/// </summary>
	public static void PreCacheBasicEffect(BasicEffect Prefab, int numToCache = 1)
	{
		if( null == Prefab )
		{
			return;
		}
		if(!Prefab.m_DontCache)
		{
			GameObjectPoolManager.Preallocate(Prefab.gameObject, numToCache, false);	// false because I want preallocate to not return anything and do its thing silently
		}
	}

	// Private Methods /////////////////////////////////////////	

	void GenerateClipTag()
	{
		m_AnimationClipTag = "BEAnim" + s_AnimClipSeed;
		++s_AnimClipSeed;
	}
	
	public virtual void Awake()
	{
		if( m_LifeTime > 0 )
		{
			m_DieAt = Time.realtimeSinceStartup + m_LifeTime;
		}
		
		UpdateUILayer();
		
		m_CameraShakeEffect = GetComponent<CameraShakeEffect>();
		
		m_ParticleEmitters = gameObject.GetComponentsInChildren<ParticleEmitter>();
		if( m_ParticleEmitters.Length == 0 )
		{
			m_ParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
		}
		
		m_ParticleAnimators = gameObject.GetComponentsInChildren<ParticleAnimator>();
		foreach( ParticleAnimator animator in m_ParticleAnimators )
		{
			animator.autodestruct = false;
		}
		TrailRenderer[] trailrenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
		foreach( TrailRenderer renderer in trailrenderers )
		{
			renderer.autodestruct = false;
		}
		
		m_AudioEmitters = gameObject.GetComponentsInChildren<AudioEmitter>();
		foreach( AudioEmitter audioEmitter in m_AudioEmitters )
		{
			audioEmitter.m_PlayAtStart = false;
		}
		
		m_LightningComponent = gameObject.GetComponentInChildren<Lightning>();
		m_LineRendererComponent = gameObject.GetComponentInChildren<LineRenderer>();
		
		m_BasicEffectPriorities = gameObject.GetComponentsInChildren<BasicEffectPriority>();
		
		GenerateClipTag();
		
		StopParticles(false);		// Make sure the particles are off
	}

	/// <summary>
	/// The layer is looked up once and kept; while it is still -1 the lookup is retried on every
	/// call.
	/// </summary>
	public static void UpdateUILayer()
	{
		//Check for layer change every time we want to play an effect
		// Needed since UILayers get redone a few seconds into startup
		if(sUILayer == -1)
		{
			sUILayer = LayerMask.NameToLayer("UI");
		}
	}
	
	public virtual void OnEnable()
	{
		Messenger<string>.AddListener(gameObject, "PreSceneLoad", OnScenePreLoad);
		Messenger<int>.AddListener(gameObject, "GetTeam", OnGetTeam);
	}
	
	// Virtual so derived classes can do whatever extra stuff they need on disable
	public virtual void OnDisable()
	{
		Messenger<string>.RemoveListener(gameObject, "PreSceneLoad", OnScenePreLoad);
		Messenger<int>.RemoveListener(gameObject, "GetTeam", OnGetTeam);
	}
	
	public void OnApplicationQuit()
	{
		m_IsApplicationQuitting = true;
	}
	
	/// <summary>
	/// Returns null when the effect or source is null, while quitting or loading a level, when
	/// culled, or when no instance could be made. TeamOverride -2 keeps the prefab's team. Position
	/// and rotation come from the source unless overridden.
	/// </summary>
	public static BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect, GameObject TargetGameObject = null,
										 bool UseTargetGameObjectPosition = false, int TeamOverride = -2, bool LocalPlayer = false,
										 Vector3? positionOverride = null, Quaternion? rotationOverride = null)
	{	
		BasicEffect EffectInstance = null;

		if( null != Effect && null != SourceGameObject && !m_IsApplicationQuitting && !LoadLevelUtility.isLoadingLevel )
		{
			Transform xform = SourceGameObject.transform;
			Vector3 pos = positionOverride.HasValue ? positionOverride.Value : xform.position;
			Quaternion rot = rotationOverride.HasValue ? rotationOverride.Value : xform.rotation;
		
			// Is this effect visible?
			if( !Effect.m_DoNotCull )
			{
				if( !CheckCulling( Effect, pos, SourceGameObject ))
				{
					return null;
				}
			}
			
			EffectInstance = GetEffect(Effect, pos, rot);
			if( null == EffectInstance )
			{
				return null;
			}
			
			if( TeamOverride != -2 )
			{
				EffectInstance.m_TeamID = TeamOverride;
			}
			EffectInstance.m_EffectBelongsToLocalPlayer = LocalPlayer;
			EffectInstance.Play(SourceGameObject, TargetGameObject, UseTargetGameObjectPosition);
		}

		return EffectInstance;
	}
	
	public static bool CheckCulling( BasicEffect Effect, Vector3 position, GameObject SourceGameObject = null )
	{
		UpdateUILayer();
		
		//Don't play anything too far away that isn't a loop
		if( !Effect.m_LoopParticles && Camera.main )
		{
			//Unless it is on the UI Layer (Since the UI Camera might still be using a particle effect... Maybe)
			if( null == SourceGameObject || SourceGameObject.layer != sUILayer )
			{
				// Distance is measured in the XY plane only, with z dropped. An effect 400 right
				// and 300 above the camera is 500 away, exactly the limit, so it still plays;
				// anything further is culled.
				Vector3 vDistance = position - Camera.main.transform.position;
				vDistance.z = 0.0f;
				const float cMaxCullDistanceSq = 500.0f * 500.0f;
				if( vDistance.sqrMagnitude > cMaxCullDistanceSq )
				{
					return false;	// I'm sure there is a more elegant generalizable equation for frustums, but for now, lets do this
				}
			}
		}
		return true;
	}
	
	public bool Play(GameObject SourceGameObject, GameObject TargetGameObject, bool UseTargetGameObjectPosition)
	{
		// On a server or cell server, or while quitting or loading, nothing plays but true is
		// returned, so callers see success.
		if( uLink.Network.isServerOrCellServer || m_IsApplicationQuitting || LoadLevelUtility.isLoadingLevel )
		{
			return true;
		}
		
		if( null == SourceGameObject )
		{
			Debug.LogError("Cannot play BasicEffect without source GameObject!");
			return false;
		}

		// Stop first so a reused pooled instance starts clean, with looping emitters and the
		// previous clip shut off.
		Stop();

		// Update life time timer ASAP, so any animations or particles have good lifetimes
		if( m_LifeTime > 0 )
		{
			m_DieAt = Time.realtimeSinceStartup + m_LifeTime;
		}

		m_SourceGameObject = SourceGameObject;
		// Only the root's renderer is kept; Update stops the effect when that renderer is
		// disabled.
		m_SourceRenderer = m_SourceGameObject.transform.root.renderer;
		m_SourceGameObjectExists = true;
		
		m_TargetGameObject = TargetGameObject;
		m_TargetGameObjectExists = null != TargetGameObject;
		
		// TargetGameObject must be non-null when this is true, since its transform is read
		// directly.
		if( UseTargetGameObjectPosition )
		{
			transform.position = m_TargetGameObject.transform.position;
		}
		
		// Attach to parent so that everything happens relative to it
		if( m_Attach )
		{
			try
			{
				transform.parent = m_SourceGameObject.transform;
			}
			catch(UnityException e)
			{
				Debug.LogError(m_SourceGameObject.name + " " + e.ToString());
			}
			m_AttachedParent = transform.parent;
			// With the target position in use, the world position set above is kept; otherwise the
			// effect sits on the source's origin.
			if(!UseTargetGameObjectPosition)
			{
				transform.localPosition = Vector3.zero;
			}
			UpdateRegardingGameObjects();
		}
		
		PlayAudio();
		
		PlayVisual();
		
		PlayAnimation(SourceGameObject);
		
		m_IsStopped = false;
		
		// Priority components run after particles start, so they can switch off emitters and
		// renderers that PlayVisual just turned on.
		foreach(BasicEffectPriority priority in m_BasicEffectPriorities)
		{
			priority.OnPlay(m_EffectBelongsToLocalPlayer);
		}
		
		if( null != m_ChainEffect )
		{
			// The chained effect is always made with Instantiate, not taken from the pool, and is
			// played with the same source but no target.
			m_ChainEffectInstance = Instantiate(m_ChainEffect, transform.position, transform.rotation) as BasicEffect;
			m_ChainEffectInstance.Play(SourceGameObject);
		}
		
		// Zero marks the Play frame; Update skips DestroyIfDone on that frame so the effect isn't
		// removed before anything has started.
		m_TimeSincePlay = 0;
		
		return true;
	}
	
	public bool Play(GameObject SourceGameObject)
	{
		return Play(SourceGameObject, null, false);
	}
	
	/// <summary>
	/// StopEffect passes OnlyLoops true so one-shots can finish, while InterruptEffect stops
	/// everything. Both clear the caller's reference.
	/// </summary>
	public static void StopEffect( ref BasicEffect EffectInstance )
	{
		if( null != EffectInstance )
		{
			EffectInstance.Stop(true);
			EffectInstance = null;
		}
	}
	
	public static void InterruptEffect( ref BasicEffect EffectInstance )
	{
		if( null != EffectInstance )
		{
			EffectInstance.Stop(false);
			EffectInstance = null;
		}
	}
	
	public void Stop(bool OnlyLoops)
	{
		StopAudio(OnlyLoops);
		
		StopVisual(OnlyLoops);
		
		StopAnimation(OnlyLoops);
		
		m_IsStopped = true;
		if( null != m_ChainEffectInstance )
		{
			m_ChainEffectInstance.Stop(OnlyLoops);
		}
	}
	
	public void Stop()
	{
		Stop(false);
	}
	
	public void Update()
	{
		// A disabled renderer on the source root stops the effect; it is then pooled once nothing
		// reports playing.
		if( null != m_SourceGameObject && null != m_SourceRenderer && !m_SourceRenderer.enabled)
		{
			Stop();
		}
		
		UpdateAudio();
		
		UpdateVisual();
		
		UpdateAnimation();
		
		UpdateRegardingGameObjects();
		
		if(!Utilities.AreFloatsEqual(0, m_TimeSincePlay))
		{
			DestroyIfDone();
		}
		
		// This count uses scaled time, while the lifetime deadline uses real time.
		m_TimeSincePlay += Time.deltaTime;
	}
	
	/// <summary>
	/// True while any audio, enabled emitter with particles or emission, particle system, weighted
	/// clip, chained effect or lightning is active. It is also true while m_RunUntilStopped is set
	/// and the effect is not stopped. DestroyIfDone pools the effect once this is false.
	/// </summary>
	public virtual bool GetIsPlaying()
	{
		foreach( AudioEmitter audioEmitter in m_AudioEmitters )
		{
			if( null != audioEmitter && audioEmitter.GetIsPlaying() )
			{
				return true;
			}
		}
		
		foreach( ParticleEmitter particleEmitter in m_ParticleEmitters )
		{
			if( null == particleEmitter )
			{
				continue;
			}
			
			//particleEmitter.enabled is a pretty awful hack to clean up some basiceffects that got left on after they shoudld've already been off
			if( particleEmitter.enabled )
			{
				if( particleEmitter.particleCount != 0 ||
					particleEmitter.emit )
				{
					return true;
				}
			}
		}
		
		if( null != m_ParticleSystems )
		{
			foreach( ParticleSystem particleSystem in m_ParticleSystems )
			{
				if( null == particleSystem )
				{
					continue;
				}
				
				if( particleSystem.isPlaying )
				{
					return true;
				}
			}
		}
		
		// The clip only counts while enabled with weight above zero, so a clip blended out to 0
		// lets the effect finish.
		if( null != m_AnimationComponent && m_AnimationComponent.IsPlaying(m_AnimationClipTag) )
		{
			AnimationState animState = m_AnimationComponent[m_AnimationClipTag];
			if(animState.enabled && animState.weight > 0)
			{
				return true;
			}
		}
		
		if( null != m_ChainEffectInstance && m_ChainEffectInstance.GetIsPlaying() )
		{
			return true;
		}
		
		if( null != m_LightningComponent && m_LightningComponent.GetIsPlaying() )
		{
			return true;
		}
		
		if( m_RunUntilStopped && !m_IsStopped )
		{
			return true;
		}
		
		return false;
	}
	
	public void SetEffectBelongsToLocalPlayer(bool belongsToLocal)
	{
		m_EffectBelongsToLocalPlayer = belongsToLocal;
	}
	
	// Virtual Methods /////////////////////////////////////////////////////////////////
	
	protected virtual void PlayAudio()
	{
		if( m_IsBreath )
		{
			// Breath effects skip their own audio emitters; the sound is requested by broadcast
			// with the breath ID.
			Messenger<int, bool>.BroadcastToAllListeners(MsgKeys.PlayBreathSound, ref m_BreathID, ref m_EffectBelongsToLocalPlayer );	
		}
		else
		{
			foreach( AudioEmitter audioEmitter in m_AudioEmitters )
			{
				if( null != audioEmitter )
				{
					audioEmitter.SetVolumeScalar(m_BasicEffectVolumeScalar);
					audioEmitter.Play();
				}
			}
		}
	}
	
	protected virtual void PlayVisual()
	{
		BroadcastMessage("OnPlayBasicEffectVisual", SendMessageOptions.DontRequireReceiver);
		
		UpdateVisual();
		
		StartParticles();
		
		SetTargets();
		
		StartLightning();
		
		DoCameraShake();
	}
	
	protected void SetTargets()
	{
		// Set Lightning to point to target if we have one and we have a lightning compent
		if( null != m_TargetGameObject && null != m_LightningComponent )
		{
			m_LightningComponent.targetTransform = m_TargetGameObject.transform;
		}
	}
	
	protected virtual void PlayAnimation(GameObject SourceGameObject)
	{
		if( null != m_AnimationToPlayOnObject )
		{
			// Under load, only high-priority animations play.
			if(PerformanceManager.m_NeedToPrioritize && !m_AnimationHighPriority)
			{
				return;
			}
			
			if( null == m_AnimationComponent )
			{
				// Get the animation component (has to be on parent because it has to be different from its own component for blending to work
				m_AnimationComponent = SourceGameObject.GetComponent<Animation>();
				
				if( null == m_AnimationComponent )
				{
					// Check if it was on a child
					m_AnimationComponent = SourceGameObject.GetComponentInChildren<Animation>();
					if( null == m_AnimationComponent )
					{
						// If is not there, lets add one
						m_AnimationComponent = SourceGameObject.AddComponent<Animation>();
					}
				}
			}
			
			// A new tag on every play keeps this clip apart from one from an earlier play that may
			// still be fading on the same Animation.
			GenerateClipTag();
			
			m_AnimationComponent.AddClip(m_AnimationToPlayOnObject, m_AnimationClipTag);
			if( m_BlendAnimation ) 																				// Set up layer and animate
			{
				// The high layer puts the clip above the object's other animations while blending.
				m_AnimationComponent[m_AnimationClipTag].layer = cFXAnimLayer;
				m_AnimationComponent.Blend(m_AnimationClipTag, 1.0f, m_BlendTime);
			}
			else 																								// Normal animation play has a different interface
			{
				m_AnimationComponent.Play(m_AnimationClipTag);
			}
			
			// This is here because it ensures the animation happens on the first frame.  This is critical for stuff that moves bones
			// because it fixes an issue where the animation was starting the frame after the param retrieval script updates
			m_AnimationComponent.Sample();	
		}
	}
	
	protected virtual void UpdateAudio()
	{
	}
	
	protected virtual void UpdateVisual()
	{
		if( Facing.FULL != m_AttachedRotationInherit )
		{
			// ONLY_Z keeps just the parent's z rotation, while NONE, or ONLY_Z with no parent,
			// resets to identity. This runs every Update, so it replaces inherited rotation each
			// frame.
			Vector3 facingForward = new Vector3(0.0f, 0.0f, Facing.ONLY_Z == m_AttachedRotationInherit && null != m_AttachedParent ? m_AttachedParent.rotation.eulerAngles.z : 0.0f);
			transform.rotation = Quaternion.Euler(facingForward);
		}
	}
	
	protected virtual void UpdateAnimation()
	{
	}
	
	protected virtual void StopAudio(bool OnlyLoops)
	{
		foreach( AudioEmitter audioEmitter in m_AudioEmitters )
		{
			if( null != audioEmitter )
			{
				audioEmitter.Stop(OnlyLoops);
			}
		}
	}
	
	protected virtual void StopVisual(bool OnlyLoops)
	{
		StopParticles(OnlyLoops);

		StopLightning();
	}

	protected void StartLightning()
	{
		if( null != m_LightningComponent )
		{
			m_LightningComponent.Run();
		}
		
		if( null != m_LineRendererComponent )
		{
			m_LineRendererComponent.enabled = true;
		}
	}

	protected void StopLightning()
	{
		if( null != m_LightningComponent )
		{
			m_LightningComponent.Clear();
		}
	}
	
	protected void DoCameraShake()
	{
		if( null != m_CameraShakeEffect && m_CameraShakeEffect.enabled )
		{
			m_CameraShakeEffect.Play();
		}
	}
	
	
	
	protected virtual void StopAnimation(bool OnlyLoops)
	{
		if( null != m_AnimationComponent )
		{
			AnimationClip clip = m_AnimationComponent.GetClip (m_AnimationClipTag);
			
			if( null != clip )
			{
				// With OnlyLoops, clips set to WrapMode.Once are left to run out.
				if(!OnlyLoops || m_AnimationComponent[clip.name].wrapMode != WrapMode.Once)
				{
					if(m_BlendAnimation)
					{
						m_AnimationComponent.Blend(clip.name, 0.0f, m_BlendTime );
					}
					else
					{
						int AnimationCount = GetAnimationPlayingCount(0);
						bool bClipIsPlaying = m_AnimationComponent.IsPlaying(clip.name);
						
						// If this clip is the only one enabled on layer 0, or none are, crossfade
						// to the default animation so the object isn't left without one.
						if( (bClipIsPlaying && AnimationCount == 1) || AnimationCount == 0 )
						{
							m_AnimationComponent.CrossFade(m_AnimationDefault);
						}
						else if(bClipIsPlaying)
						{
							m_AnimationComponent.Stop(clip.name); // If we are the only animation playing left, run default.  Otherwise stopping and moving on is fine.
						}
					}
				}
			}
		}
	}
	
	protected int GetAnimationPlayingCount(int Layer)
	{
		int AnimationCount = 0;
		if(null != m_AnimationComponent)
		{
			foreach( AnimationState anim in m_AnimationComponent )
			{
				if(anim.enabled && anim.layer == Layer)
				{
					AnimationCount++;
				}
			}
		}
		return AnimationCount;
	}
	
	///////////////////////////////////////////////////////////////////////////////////
	
	private void OnScenePreLoad(ref string LoadingSceneName)
	{
		//Wiping out because scene is changing
		Stop();
		Destroy();
	}
	
	private void OnGetTeam(ref int Team)
	{
		Team = m_TeamID;
	}
	
	/////////////////////////////////////////////////////////////////////////////////////

	private void StartParticles()
	{
		foreach( ParticleEmitter particleEmitter in m_ParticleEmitters )
		{
			if( null == particleEmitter )
			{
				continue;
			}
			
			if( m_LoopParticles )
			{
				particleEmitter.emit = true;
			}
			else
			{
				particleEmitter.Emit();
			}
		}

		if( null != m_ParticleSystems && m_ParticleSystems.Length > 0 )
		{
			foreach( ParticleSystem particleSystem in m_ParticleSystems )
			{
				if( null == particleSystem )
				{
					continue;
				}
				particleSystem.Play();
			}
		}
	}
	
	private void StopParticles(bool OnlyLoops)
	{
		if(!OnlyLoops || m_LoopParticles)
		{
			foreach( ParticleEmitter particleEmitter in m_ParticleEmitters )
			{
				if( null != particleEmitter )
				{
					particleEmitter.emit = false;
				}
			}
		}
		
		if( null != m_ParticleSystems && m_ParticleSystems.Length > 0 )
		{
			foreach( ParticleSystem particleSystem in m_ParticleSystems )
			{
				// Particle systems are stopped whether or not only loops were asked for.
				particleSystem.Stop();
			}
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////////////
	
	// This happens if the player dies or stuff before the SFX is finished
	// It auto-removes whatever effect was referencing that object (since it probably doesn't exist by now anyway
	private void UpdateRegardingGameObjects()
	{
		// A lost source or target only stops looping parts; the effect is removed once the rest
		// finishes.
		if( m_SourceGameObjectExists && null == m_SourceGameObject )
		{
			Stop(true);
			m_SourceGameObjectExists = false;
		}
		
		if( m_TargetGameObjectExists && null == m_TargetGameObject )
		{
			Stop(true);
			m_TargetGameObjectExists = false;
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////////////

	private void DestroyIfDone()
	{
		// The deadline is cleared so Stop runs once, and the effect is pooled as soon as nothing
		// reports playing.
		if( m_DieAt > 0.0f && Time.realtimeSinceStartup >= m_DieAt )
		{
			m_DieAt = 0.0f;
			Stop();
		}
		
		if( !GetIsPlaying() )
		{
			// The clip is removed so the source's Animation doesn't keep gaining one clip per
			// play.
			if( null != m_AnimationComponent )
			{
				AnimationClip clip = m_AnimationComponent.GetClip (m_AnimationClipTag);
				if( null != clip )
				{
					m_AnimationComponent.RemoveClip(clip);
				}
				
				m_AnimationComponent = null;
			}
			
			Destroy();
		}
	}

	/// <summary>
	/// Pooled instances are unparented first so they aren't destroyed along with the source object.
	/// </summary>
	public void Destroy()
	{
		if(!m_DontCache)
		{
			transform.parent = null;
			m_AttachedParent = null;
			
			GameObjectPoolManager.Destroy(gameObject, true);
		}
		else
		{
			GameObject.Destroy(gameObject);
		}
	}
}
