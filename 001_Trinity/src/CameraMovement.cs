/*
 * Moves the attached transform through a single coroutine, UpdateCameraMovement, which each frame
 * adds a shake offset to a base pose. The base pose comes from one of three sources, checked in
 * this order: a dummy object playing an AnimationClip ("PlayCameraAnim"), an eased move toward a
 * target pose ("SetCameraPosition"), or the last base pose left in place. "CameraShake" and
 * DoShake run ShakeRoutine, which picks new random offsets at a set interval while the movement
 * loop applies them every frame. m_CameraIsMoving keeps a second movement loop from starting, and
 * the loop exits once there is no animation, move or shake. Other messages report the pose
 * captured in Awake and whether a clip is playing.
 */
using UnityEngine;
using System.Collections;

public class CameraMovement : MonoBehaviour
{
	public bool m_SupportsCameraZoom = true;
	/// <summary>
	/// The local pose captured in Awake; it is never changed and is returned by
	/// "GetOriginalCameraPosition".
	/// </summary>
	private Vector3 m_OriginalPosition;
	private Quaternion m_OriginalRotation;
	private float m_InitialZoom = 0.0f;
	private float m_DesiredZoom = 0.0f;
	/// <summary>
	/// The pose before shake is added; the movement loop writes it, plus any shake offset, to the
	/// world transform.
	/// </summary>
	private Vector3 m_BasePosition;
	private Quaternion m_BaseRotation;
	private GameObject m_CameraAnimDummyObj;
	private bool m_CameraAnimIsRelative;
	private bool m_CameraIsMoving;
	private Vector3 m_DesiredPosition;
	private Quaternion m_DesiredRotation;
	private Vector3 m_StartInterpPosition;
	private Quaternion m_StartInterpRotation;
	/// <summary>
	/// Counts down from m_CameraInterpolateTimeStart by Time.deltaTime while the loop runs; the
	/// move is done once it reaches 0 or below.
	/// </summary>
	private float m_CameraInterpolateTimeRemaining;
	private float m_CameraInterpolateTimeStart;
	private bool m_CameraIsInterpolating;
	private EZAnimation.Interpolator m_CameraInterpFunc;
	private bool m_Shaking;
	private float m_ShakeIntensity;
	private float m_ShakeFrequency;
	private float m_ShakeStart;
	private float m_ShakeDurationFadeIn;
	private float m_ShakeDurationFullIntensity;
	private float m_ShakeDurationFadeOut;
	private Vector3 m_ShakePositionOffset = Vector3.zero;
	/// <summary>
	/// One random offset for each quaternion component, applied in x, y, z, w order in
	/// UpdateCameraMovement.
	/// </summary>
	private float[] m_ShakeRotationIntensity = new float[4]; // framework only does quaternions

	public void Awake() 
	{
		m_BasePosition = m_OriginalPosition = transform.localPosition;
		m_BaseRotation = m_OriginalRotation = transform.localRotation;
		if (!PlatformExtraInfo.IsMobile())
		{
			// HACK: this fixes a weird bug in the glow effect where switching the camera angle doesn't update the shader right away
			GlowEffect glowEffect = GetComponent<GlowEffect>();
			if (null != glowEffect && glowEffect.enabled)
			{
				glowEffect.enabled = false;
				glowEffect.enabled = true;
			}
		}
	}

	public void Start()
	{
	}
	
	public void OnEnable()
	{
		Messenger<Vector3, Quaternion>.AddListener(gameObject, "GetOriginalCameraPosition", OnGetOriginalCameraPosition);
		Messenger<Vector3, Quaternion, float>.AddListener(gameObject, "SetCameraPosition", OnSetCameraPosition);
		Messenger<float>.AddListener(gameObject, "ZoomCamera", OnZoomCamera);
		Messenger<CameraAnimParams>.AddListener(gameObject, "PlayCameraAnim", OnPlayCameraAnim);
		Messenger<bool>.AddListener(gameObject, "IsCameraAnimInProgress", OnIsCameraAnimInProgress);
		Messenger<float, float, float, float, float>.AddListener(gameObject, "CameraShake", OnCameraShake);
		// A movement still flagged as running when the component is enabled is resumed here.
		if (m_CameraIsMoving)
			StartCoroutine("UpdateCameraMovement");
		// A shake cut off by disabling resumes here too.
		if (m_Shaking)
			StartCoroutine(ShakeRoutine());
	}
	
	public void OnDisable()
	{
		Messenger<Vector3, Quaternion>.RemoveListener(gameObject, "GetOriginalCameraPosition", OnGetOriginalCameraPosition);
		Messenger<Vector3, Quaternion, float>.RemoveListener(gameObject, "SetCameraPosition", OnSetCameraPosition);
		Messenger<float>.RemoveListener(gameObject, "ZoomCamera", OnZoomCamera);
		Messenger<CameraAnimParams>.RemoveListener(gameObject, "PlayCameraAnim", OnPlayCameraAnim);
		Messenger<bool>.RemoveListener(gameObject, "IsCameraAnimInProgress", OnIsCameraAnimInProgress);
		Messenger<float, float, float, float, float>.RemoveListener(gameObject, "CameraShake", OnCameraShake);
	}
	
	private void OnGetOriginalCameraPosition(ref Vector3 pos, ref Quaternion rot)
	{
		pos = m_OriginalPosition;
		rot = m_OriginalRotation;
	}
	
	private void OnSetCameraPosition(ref Vector3 pos, ref Quaternion rot, ref float time)
	{
		// initialize destination information
		m_StartInterpPosition = transform.position;
		m_StartInterpRotation = transform.rotation;
		// While a clip is playing, the animation owns the base pose. The loop checks the dummy
		// first, so this move waits and then continues from where it stands once the dummy is
		// gone.
		if (null == m_CameraAnimDummyObj)
		{
			m_BasePosition = m_StartInterpPosition;
			m_BaseRotation = m_StartInterpRotation;
		}
		m_DesiredPosition = pos;
		m_DesiredRotation = rot;		

		// initialize and start move to position script
		m_CameraInterpolateTimeRemaining = time;
		m_CameraInterpolateTimeStart = time;
		m_CameraIsInterpolating = true;
		// Position uses this easing curve, while rotation is slerped on the linear fraction
		// computed in the loop.
		m_CameraInterpFunc = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Custom_StrongEaseIn);
		if (!m_CameraIsMoving)
			StartCoroutine("UpdateCameraMovement");
	}
	
	protected IEnumerator UpdateCameraMovement()
	{
		m_CameraIsMoving = true;

		while (true)
		{
			if (null != m_CameraAnimDummyObj)
			{
				SetPositionFromAnim(transform, m_CameraAnimDummyObj.transform);
			}
			else if (m_CameraIsInterpolating)
			{
				//calculate fraction step amount
				float coeff = m_CameraInterpolateTimeStart > 0.0f ? m_CameraInterpolateTimeRemaining / m_CameraInterpolateTimeStart : 0.0f;
				float interp = 1.0f - coeff;


				// lerp camera position
				if (null != m_CameraInterpFunc)
				{
					float time = m_CameraInterpolateTimeStart - m_CameraInterpolateTimeRemaining;
					m_BasePosition.x = m_CameraInterpFunc(time, m_StartInterpPosition.x, m_DesiredPosition.x - m_StartInterpPosition.x, m_CameraInterpolateTimeStart);
					m_BasePosition.y = m_CameraInterpFunc(time, m_StartInterpPosition.y, m_DesiredPosition.y - m_StartInterpPosition.y, m_CameraInterpolateTimeStart);
					m_BasePosition.z = m_CameraInterpFunc(time, m_StartInterpPosition.z, m_DesiredPosition.z - m_StartInterpPosition.z, m_CameraInterpolateTimeStart);
				}
				else
				{
					m_BasePosition = Vector3.Lerp(m_StartInterpPosition, m_DesiredPosition, interp);
				}
				m_BaseRotation = Quaternion.Slerp(m_StartInterpRotation, m_DesiredRotation, interp);
				// The time is decremented after the pose is applied, so the first frame uses time
				// 0 (the start pose) and the frame that crosses zero snaps exactly to the target.
				m_CameraInterpolateTimeRemaining = m_CameraInterpolateTimeRemaining - Time.deltaTime;
				if (m_CameraInterpolateTimeRemaining <= 0.0f)
				{
					m_CameraIsInterpolating = false;
					m_BasePosition = m_DesiredPosition;
					m_BaseRotation = m_DesiredRotation;
				}
			}
			
			// calculate shake
			Vector3 camPos = m_BasePosition;
			Quaternion camRot = m_BaseRotation;
			if (m_Shaking)
			{
				camPos += m_ShakePositionOffset;
				camRot = new Quaternion(
					camRot.x + m_ShakeRotationIntensity[0],
					camRot.y + m_ShakeRotationIntensity[1],
					camRot.z + m_ShakeRotationIntensity[2],
					camRot.w + m_ShakeRotationIntensity[3]);
			}
			
			// set it
			transform.position = camPos;
			transform.rotation = camRot;
			
			// stop if not animating
			if (!m_CameraIsInterpolating && !m_Shaking && null == m_CameraAnimDummyObj)
			{
				m_CameraIsMoving = false;
				break;
			}
			yield return null;
		}
	}

	public void OnCameraShake(ref float intensity, ref float frequency, ref float fadein, ref float full, ref float fadeout)
	{
		DoShake(intensity, frequency, fadein, full, fadeout);
	}
	public void DoShake(float intensity, float frequency, float fadein, float full, float fadeout)
	{
		// A weaker shake during an active one is ignored. An equal or stronger one replaces the
		// parameters and restarts the envelope from now, while the running ShakeRoutine carries
		// on.
		if (m_Shaking && intensity < m_ShakeIntensity)
			return;

		// initialize it
		m_ShakeIntensity = intensity;
		m_ShakeDurationFadeIn = fadein;
		m_ShakeDurationFullIntensity = full;
		m_ShakeDurationFadeOut = fadeout;
		m_ShakeFrequency = frequency;
		m_ShakeStart = Time.time;
		
		// start it
		if (!m_Shaking)
		{
			m_Shaking = true;
			StartCoroutine(ShakeRoutine());
			
			// HACK: automatically move camera too
			if (!m_CameraIsInterpolating && null == m_CameraAnimDummyObj)
			{
				m_BasePosition = transform.position;
				m_BaseRotation = transform.rotation;
			}
			if (!m_CameraIsMoving)
				StartCoroutine("UpdateCameraMovement");
		}
	}
	private IEnumerator ShakeRoutine()
	{
		while (true)
		{
			UpdateShake();
			
			// stop shaking
			if (!m_Shaking)
				break;
			
			// Offsets are picked again every m_ShakeFrequency seconds and held in between, while
			// the movement loop applies them every frame.
			yield return new WaitForSeconds(m_ShakeFrequency);
		}
	}
	private void UpdateShake()
	{
		if (m_Shaking)
		{
			// The envelope ramps up, holds, then ramps down. Example: intensity 2 with fade-in
			// 0.5, full 1 and fade-out 0.5 gives 1 at 0.25 s, 2 at 1 s, 1 at 1.75 s, and finishes
			// from 2 s on. A fade duration of 0 skips its branch, so there is no division by zero.
			bool doFinish = false;
			float intensity = 0.0f;
			
			// calculate elapsed time
			float elapsed = Time.time - m_ShakeStart;
			
			// fading in?
			if (elapsed < m_ShakeDurationFadeIn)
			{
				// calculate intensity fraction
				intensity = elapsed / m_ShakeDurationFadeIn * m_ShakeIntensity;
			}
			// at full intensity?
			else if (elapsed < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity)
			{
				// calculate intensity fraction
				intensity = m_ShakeIntensity;
			}
			// fading out?
			else if (elapsed < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity + m_ShakeDurationFadeOut)
			{
				// calculate intensity fraction
				intensity = (1.0f - ((elapsed - (m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity)) / m_ShakeDurationFadeOut)) * m_ShakeIntensity;
			}
			else
			{
				// time to stop shaking
				doFinish = true;
			}
			
			// apply shake
			if (!doFinish)
			{
				// Position moves by up to the intensity in any direction, and each quaternion
				// component by up to 20% of it.
				float rotMax = 0.2f * intensity;
				m_ShakePositionOffset = UnityEngine.Random.insideUnitSphere * intensity;
				for (int i = 0; i < m_ShakeRotationIntensity.Length; ++i)
				{
					m_ShakeRotationIntensity[i] = Random.Range(-rotMax, rotMax);
				}
			}
			else
			{
				// reset stuff
				m_ShakePositionOffset = Vector3.zero;
				for (int i = 0; i < m_ShakeRotationIntensity.Length; ++i)
				{
					m_ShakeRotationIntensity[i] = 0.0f;
				}
				// Clearing the flag ends ShakeRoutine after this call and lets the movement loop
				// stop.
				m_Shaking = false;
			}
		}
	}
	
	private void OnZoomCamera(ref float delta)
	{
		if (m_SupportsCameraZoom)
		{
			// calculate desired zoom
			m_DesiredZoom = Mathf.Clamp01(m_DesiredZoom + delta);
			
			// start camera zoom in/out
			UpdateCameraZoom();
		}
	}
	
	private void UpdateCameraZoom()
	{
		
	}
	
	private void OnPlayCameraAnim(ref CameraAnimParams p)
	{
		// initialize animation stuff
		m_CameraAnimIsRelative = p.relative;
		// Every request discards the current dummy and its completion watcher, so a request with
		// no clip simply stops the clip that is playing.
		if (null != m_CameraAnimDummyObj)
		{
			StopCoroutine("UpdateCameraAnim");
			DestroyObject(m_CameraAnimDummyObj);
			m_CameraAnimDummyObj = null;
		}
		
		// play animation requests
		if (null != p.animClip)
		{
			// create a dummy holder and play the animation
			m_CameraAnimDummyObj = new GameObject("CameraAnimDummy");
			Animation animation = m_CameraAnimDummyObj.AddComponent<Animation>();
			animation.AddClip(p.animClip, p.animClip.name);
			animation.Play(p.animClip.name);
			// Any move in progress is dropped so the clip alone drives the base pose.
			m_CameraIsInterpolating = false;
			
			// check if we want to start updating the camera position all the time
			if (!p.infinite)
				StartCoroutine("UpdateCameraAnim");
			if (!m_CameraIsMoving)
				StartCoroutine("UpdateCameraMovement");
		}
	}
	
	private void OnIsCameraAnimInProgress(ref bool inProgress)
	{
		inProgress = null != m_CameraAnimDummyObj;
	}
	
	private IEnumerator UpdateCameraAnim()
	{
		// destroy the object once the animation completes
		Animation animation = m_CameraAnimDummyObj.GetComponent<Animation>();
		while (null != m_CameraAnimDummyObj)
		{
			// check if the animation completed
			if (!animation.isPlaying)
			{
				// The clip's final pose is applied once before the dummy is destroyed, so the
				// camera holds that pose afterwards.
				SetPositionFromAnim(transform, m_CameraAnimDummyObj.transform);
				DestroyObject(m_CameraAnimDummyObj);
				m_CameraAnimDummyObj = null;
				break;
			}
			yield return null;
		}
	}
	
	private void SetPositionFromAnim(Transform myTrans, Transform animTrans)
	{
		// set position from animation's position
		if (m_CameraAnimIsRelative)
		{
			myTrans.localPosition = animTrans.position;
			myTrans.localRotation = animTrans.rotation;
			m_StartInterpPosition = m_BasePosition = myTrans.position;
			m_StartInterpRotation = m_BaseRotation = myTrans.rotation;
		}
		// else, set position from original 
		else
		{
			m_StartInterpPosition = m_BasePosition = animTrans.position;
			m_StartInterpRotation = m_BaseRotation = animTrans.rotation;
		}
	}
}
