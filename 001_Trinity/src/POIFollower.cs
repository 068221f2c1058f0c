/*
 * Moves a camera to follow the latest POI position broadcast, adding an offset and rotation
 * interpolated from zoom waypoints. Each notification first eases the current offset and rotation
 * toward their desired values, then smooth-damps the position. While a camera animation plays, an
 * animated dummy object drives the pose instead, and notifications only record the POI position.
 * The follower can flip the view for a rotated team, shake, toggle grayscale, and swap its
 * AudioListener for a separate object that tracks the POI. m_ShakePosition and m_ShakeRotation
 * hold the resting pose a shake returns to, so every movement path writes them too.
 */
using UnityEngine;
using System.Collections;

public class POIFollower : MonoBehaviour {
	public bool m_UseCameraPreloadPosition;
	public Vector3 m_CameraPreloadPosition = new Vector3(0.0f, 0.0f, 0.0f);
	/// <summary>
	/// Ordered from zoom 0 to zoom 1; UpdateCameraZoom spreads m_CameraZoom evenly across them.
	/// </summary>
	public CameraWaypoint[] m_CameraZoomWaypoints;
	public bool m_SupportsCameraZoom = true;
	public bool m_AudioListenerRelativeToPOI = true;
	/// <summary>
	/// Added to the POI position, not the camera position, when placing the separate audio
	/// listener.
	/// </summary>
	public Vector3 m_AudioListenerFollowerOffset = new Vector3(0.0f, 0.0f, 0.0f);

	[System.Serializable]
	public class CameraWaypoint {
		public Vector3 Position;
		public Vector3 Rotation;
		[HideInInspector]
		public Quaternion QRotation;

		public void Init() {
			QRotation = Quaternion.Euler( Rotation );
		}
	}

	/// <summary>
	/// Offset currently added to the POI position; MoveToZoomLevel eases it toward m_DesiredOffset.
	/// </summary>
	private Vector3 m_InitialOffset;
	private Vector3 m_DesiredOffset;
	/// <summary>
	/// Velocity state carried between SmoothDamp calls.
	/// </summary>
	private Vector3 m_CurrentVelocity;
	/// <summary>
	/// Kept even while an animation runs, so relative animations can be placed around the POI.
	/// </summary>
	private Vector2 m_LastPositionNotification = Vector3.zero;
	private Quaternion m_DesiredRotation;
	private bool m_IsRotated = false; // do we need to rotate for a custom team POI
	
	// animated camera dummy parent object
	private GameObject m_CameraAnimDummyObj;
	/// <summary>
	/// Non-null dummy object means an animation is in progress; it suppresses following and
	/// zooming.
	/// </summary>
	private bool m_CameraAnimIsRelative;
	private bool m_CameraAnimIsInfinite;
	
	//custom audio listener handling
	private AudioListener m_AudioListener;
	private bool m_HasAudio = false;

	//post animation dampening
	private float m_TimeAtAnimEnd;
	/// <summary>
	/// For m_PostAnimDampening seconds after m_TimeAtAnimEnd, movement blends back with a linear
	/// ramp instead of the usual factors.
	/// </summary>
	private float m_PostAnimDampening;
	
	//shaking
	private bool m_Shaking = false;
	private float m_ShakeIntensity = 0.0f;
	private float m_ShakeFrequency = 0.0f;
	private float m_ShakeStart;
	private float m_ShakeDurationFadeIn;
	private float m_ShakeDurationFullIntensity;
	private float m_ShakeDurationFadeOut;
	private Vector3 m_ShakePosition = Vector3.zero;
	private Quaternion m_ShakeRotation = Quaternion.identity;

	//zooming
	public float m_CameraZoom = 0.75f;

	public void Awake() {
		m_InitialOffset = m_DesiredOffset = transform.localPosition;
		m_DesiredRotation = transform.rotation;

		// setup audio listener
		m_AudioListener = (null != gameObject.GetComponent<AudioListener>() && m_AudioListenerRelativeToPOI) ? gameObject.GetComponent<AudioListener>() : null;
		m_HasAudio = (null != m_AudioListener);
		if( m_HasAudio ) {
			DestroyImmediate( m_AudioListener );
		}

		// allow the camera to preload a starting position to avoid rendering/resource loading issues coming from zoomed in positions
		if( m_UseCameraPreloadPosition ) {
			// Also sets the shake base, so a shake started before any movement returns to the
			// preload position.
			transform.position = m_ShakePosition = m_CameraPreloadPosition;
		}

		//jank
		if (!PlatformExtraInfo.IsMobile(true)) {
			GlowEffect glow = GetComponent<GlowEffect>();
			// Disabling and re-enabling an enabled glow runs its OnDisable and OnEnable once more.
			if (null != glow && glow.enabled) {
				glow.enabled = false;
				glow.enabled = true;
			}
		}
	}

	public void Start() {
		//create the new audio listener
		if (m_HasAudio) {
			GameObject goAudioListener = new GameObject("POIFollowerAudioListener");
			m_AudioListener = goAudioListener.AddComponent<AudioListener>();
			m_AudioListener.transform.position = transform.position;
			m_AudioListener.transform.rotation = transform.rotation;
		}
		// QRotation must be ready before UpdateCameraZoom reads it on the next line.
		foreach (CameraWaypoint waypoint in m_CameraZoomWaypoints) {
			waypoint.Init();
		}

		UpdateCameraZoom();
		// Starts the current offset at the zoom-derived offset, so the first notification does not
		// ease from the Awake offset. Rotation is not copied and still eases in.
		m_InitialOffset = m_DesiredOffset;

		// give position notifications and POIs a chance to initialize
		Invoke("CheckCameraRotation", 0.1f);
	}

	public void OnEnable() {
		// Every listener added here has a matching removal in OnDisable.
		Messenger<float, float, float, float>.AddListener( gameObject, "POIPositionNotification", new Callback<float, float, float, float>(OnPOIPositionNotification) );
		Messenger.AddListener( gameObject, MsgKeys.RotateCameraForTeam, new Callback(CheckCameraRotation) );
		Messenger<float>.AddListener( gameObject, "ZoomCamera", new Callback<float>(OnZoomCamera) );
		Messenger<CameraAnimParams>.AddListener( gameObject, "PlayCameraAnim", new Callback<CameraAnimParams>(OnPlayCameraAnim) );
		Messenger<bool>.AddListener( gameObject, "IsCameraAnimInProgress", new Callback<bool>(OnIsCameraAnimInProgress) );
		Messenger<bool>.AddListener( gameObject, MsgKeys.GrayscalePOI, new Callback<bool>(OnGrayscalePOI) );
		Messenger<float, float, float, float, float>.AddListener( gameObject, "CameraShake", new Callback<float, float, float, float, float>(OnCameraShake) );
	}

	public void OnDisable() {
		Messenger<float, float, float, float>.RemoveListener( gameObject, "POIPositionNotification", new Callback<float, float, float, float>(OnPOIPositionNotification) );
		Messenger.RemoveListener( gameObject, MsgKeys.RotateCameraForTeam, new Callback(CheckCameraRotation) );
		Messenger<float>.RemoveListener( gameObject, "ZoomCamera", new Callback<float>(OnZoomCamera) );
		Messenger<CameraAnimParams>.RemoveListener( gameObject, "PlayCameraAnim", new Callback<CameraAnimParams>(OnPlayCameraAnim) );
		Messenger<bool>.RemoveListener( gameObject, "IsCameraAnimInProgress", new Callback<bool>(OnIsCameraAnimInProgress) );
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.GrayscalePOI, new Callback<bool>(OnGrayscalePOI) );
		Messenger<float, float, float, float, float>.RemoveListener( gameObject, "CameraShake", new Callback<float, float, float, float, float>(OnCameraShake) );
	}

	private void OnPOIPositionNotification( ref float POIPositionX, ref float POIPositionY, ref float ActivationSmoothTimeRemaining, ref float Dampening ) {
		m_LastPositionNotification.x = POIPositionX;
		m_LastPositionNotification.y = POIPositionY;

		// Zoom runs first because it updates m_InitialOffset, which MoveToPosition reads in the
		// same call.
		if (m_CameraAnimDummyObj == null) {
			MoveToZoomLevel();
			MoveToPosition(POIPositionX, POIPositionY, ActivationSmoothTimeRemaining, Dampening);
		}
	}

	private void MoveToPosition(float POIPositionX, float POIPositionY, float ActivationSmoothTimeRemaining, float dampening) {
		// apply initial offset
		Vector3 NewPosition = m_InitialOffset;

		// calculate the requested position
		NewPosition.x += POIPositionX;
		// The target's z comes from the offset alone.
		NewPosition.y += POIPositionY;
		// re-introduce dampening right after an animation
		if (Time.time - m_TimeAtAnimEnd < m_PostAnimDampening) {
			// The ramp overrides the POI's dampening. For example, with m_PostAnimDampening 2 and
			// 0.5 s after the end, the target sits a quarter of the way from the current position.
			dampening = (Time.time - m_TimeAtAnimEnd) / m_PostAnimDampening;
			NewPosition.x = Mathf.Lerp(transform.position.x, NewPosition.x, dampening);
			NewPosition.y = Mathf.Lerp(transform.position.y, NewPosition.y, dampening);
		} else if (dampening>0.0f) {
			// The factor is per second. Dampening 5 at 60 fps gives about 0.083 per frame;
			// dampening 0 uses the full target.
			NewPosition.x = Mathf.Lerp(transform.position.x, NewPosition.x, dampening * Time.deltaTime);
			NewPosition.y = Mathf.Lerp(transform.position.y, NewPosition.y, dampening * Time.deltaTime);
		}

		// update current position
		// apply current position
		m_ShakePosition = transform.position = Vector3.SmoothDamp(transform.position, NewPosition, ref m_CurrentVelocity, ActivationSmoothTimeRemaining);

		// if we have a custom audio listener, update its position
		if (null != m_AudioListener) {
			// The audio listener sits at the POI itself at z 0 plus the follower offset, not at
			// the camera.
			m_AudioListener.transform.position = new Vector3(POIPositionX, POIPositionY, 0.0f) + m_AudioListenerFollowerOffset;
		}
	}

	private void MoveToZoomLevel() {
		float coefficient = 10;
		// At 60 fps, 10 times delta is about 0.167 of the remaining gap per notification.
		float dampen = Time.deltaTime * coefficient;

		if (Time.time - m_TimeAtAnimEnd < m_PostAnimDampening) {
			dampen = (Time.time - m_TimeAtAnimEnd) / m_PostAnimDampening;
		}
		if (m_DesiredOffset != m_InitialOffset) {
			// Slerp treats the offsets as directions with lengths, so the path curves rather than
			// running straight.
			m_InitialOffset = Vector3.Slerp(m_InitialOffset, m_DesiredOffset, dampen);
		}
		if (m_DesiredRotation != transform.rotation) {
			transform.rotation = Quaternion.Slerp(transform.rotation, m_DesiredRotation, dampen);
			if (null != m_AudioListener) {
				m_AudioListener.transform.rotation = transform.rotation;
			}
		}
	}

	// check if we have to rotate the camera to face upwards
	private void CheckCameraRotation() {
		bool cameraShouldBeRotated = false;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref cameraShouldBeRotated);
		// Only a change of state flips anything, and each flip is its own inverse. It turns the
		// desired rotation 180 degrees about z and negates y of both offsets. With no listener the
		// answer is false.
		if( cameraShouldBeRotated != m_IsRotated ) {
			m_DesiredRotation = Quaternion.AngleAxis( 180, Vector3.forward ) * m_DesiredRotation;
			m_InitialOffset.y *= -1.0f;
			m_DesiredOffset.y *= -1.0f;
		}
		m_IsRotated = cameraShouldBeRotated;
	}

	// switch team POIs to grayscale
	private void OnGrayscalePOI( ref bool showGrayscale ) {
		GrayscaleEffect grayscale = GetComponent<GrayscaleEffect>();
		if (null != grayscale) {
			// Does nothing when no GrayscaleEffect is attached.
			grayscale.enabled = showGrayscale;
		}
	}

	public void OnCameraShake( ref float intensity, ref float frequency, ref float fadein, ref float full, ref float fadeout) {
		DoShake(intensity, frequency, fadein, full, fadeout);
	}

	public void DoShake(float intensity, float frequency, float fadein, float full, float fadeout) {
		if( m_Shaking ) {
			// While shaking, a weaker request is ignored. An equal or stronger one restarts the
			// envelope with the new values but keeps the base pose and running coroutine.
			if( intensity < m_ShakeIntensity ) {
				return;
			}
		}

		// set parameters
		m_ShakeIntensity = intensity;
		m_ShakeDurationFadeIn = fadein;
		m_ShakeDurationFullIntensity = full;
		m_ShakeDurationFadeOut = fadeout;
		m_ShakeFrequency = frequency;
		m_ShakeStart = Time.time;

		if( !m_Shaking ) {
			m_Shaking = true;
			// The base pose is captured only when a shake starts from rest.
			m_ShakePosition = transform.position;
			m_ShakeRotation = transform.rotation;
			StartCoroutine(ShakeRoutine());
		}
	}

	private IEnumerator ShakeRoutine() {
		while (true) {
			UpdateShake();
			if (!m_Shaking) {
				break;
			}
			// The wait uses the frequency in effect at that moment, so a restarted shake changes
			// the interval from the next wait on.
			yield return new WaitForSeconds(m_ShakeFrequency);
		}
	}

	private void UpdateShake() {
		if (m_Shaking) {
			bool finished = false;

			float effectiveIntensity = 0.0f;
			float currentTime = Time.time - m_ShakeStart;

			// Envelope example: with fade-in 0.5, full 1, fade-out 0.5 and intensity 2, t=0.25
			// gives 1, t=1.0 gives 2, t=1.75 gives 1, and t≥2 finishes. A zero-length phase is
			// skipped by the strict comparisons, so no division by zero occurs.
			if (currentTime < m_ShakeDurationFadeIn) {
				effectiveIntensity = (currentTime / m_ShakeDurationFadeIn) * m_ShakeIntensity;
			} else if (currentTime < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity) {
				effectiveIntensity = m_ShakeIntensity;
			} else if (currentTime < m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity + m_ShakeDurationFadeOut) {
				effectiveIntensity = (1.0f - (currentTime - (m_ShakeDurationFadeIn + m_ShakeDurationFullIntensity)) / m_ShakeDurationFadeOut) * m_ShakeIntensity;
			} else {
				finished = true;
			}

			if (!finished) {
				// Rotation jitter is a fifth of the position jitter, added to each raw quaternion
				// component.
				float effectiveRotationMod = 0.2f * effectiveIntensity;

				transform.position = m_ShakePosition + Random.insideUnitSphere * effectiveIntensity;
				transform.rotation = new Quaternion(
					m_ShakeRotation.x + Random.Range(-effectiveRotationMod, effectiveRotationMod),
					m_ShakeRotation.y + Random.Range(-effectiveRotationMod, effectiveRotationMod),
					m_ShakeRotation.z + Random.Range(-effectiveRotationMod, effectiveRotationMod),
					m_ShakeRotation.w + Random.Range(-effectiveRotationMod, effectiveRotationMod));
			} else {
				// Restores the exact base pose, so the shake leaves no drift.
				transform.position = m_ShakePosition;
				transform.rotation = m_ShakeRotation;
				m_Shaking = false;
			}
		}
	}

	//zoom in or out
	private void OnZoomCamera(ref float delta) {
		if (m_SupportsCameraZoom) {
			if (m_CameraAnimDummyObj != null) {
				return;
			}
			// Clamped, so 0.9 plus 0.3 gives 1.
			m_CameraZoom = Mathf.Clamp01(m_CameraZoom + delta);
			UpdateCameraZoom();
		}
	}

	//animate camera to offset
	private void OnPlayCameraAnim(ref CameraAnimParams p) {
		m_CameraAnimIsRelative = p.relative;
		m_CameraAnimIsInfinite = p.infinite;
		// Stored before ending any previous animation, so that ending already uses this call's
		// dampening.
		m_PostAnimDampening = p.postAnimDampening;
		if( null != m_CameraAnimDummyObj ) {
			EndCameraAnim();
			// A string-started coroutine can only be stopped by the same string.
			StopCoroutine("MonitorCameraAnim");
		}
		// A null clip only ends the current animation, returning control to position
		// notifications.
		if( null != p.animClip ) {
			// create an empty object with an animation
			m_CameraAnimDummyObj = new GameObject("CameraAnimDummy");
			Animation animComp = m_CameraAnimDummyObj.AddComponent<Animation>();
			animComp.AddClip(p.animClip, p.animClip.name);
			animComp.Play(p.animClip.name);
			// Sampling applies the clip's first frame now, so the camera pose is correct before
			// the monitor's first frame.
			animComp.Sample();
			//update position once
			UpdateCameraPositionFromAnimation(m_CameraAnimDummyObj.transform);
			//begin monitoring animation
			StartCoroutine("MonitorCameraAnim");
		}
	}
	
	private IEnumerator MonitorCameraAnim() {
		Animation animComp = m_CameraAnimDummyObj.GetComponent<Animation>();
		Transform animTransform = m_CameraAnimDummyObj.transform;
		while (null != m_CameraAnimDummyObj) {
			// if we're not infinite, we need to check if the animation is done
			if (!m_CameraAnimIsInfinite && (!animComp.isPlaying)) {
				// animation is done
				EndCameraAnim();
				break;
			}
			//update position
			UpdateCameraPositionFromAnimation(animTransform);
			//wait for next frame
			yield return null;
		}
	}
	
	private void UpdateCameraPositionFromAnimation(Transform animTransform) {
		Vector3 finalPosition = animTransform.position;
		if (m_CameraAnimIsRelative) {
			// A relative animation is placed around the last known POI x/y.
			finalPosition += new Vector3(m_LastPositionNotification.x, m_LastPositionNotification.y, 0);
		}
		transform.position = m_ShakePosition = finalPosition;
		transform.rotation = m_ShakeRotation = animTransform.rotation;
		if (null != m_AudioListener) {
			m_AudioListener.transform.position = transform.position;
			m_AudioListener.transform.rotation = transform.rotation;
		}
	}
	
	private void EndCameraAnim() {
		if (null != m_CameraAnimDummyObj) {
			DestroyObject(m_CameraAnimDummyObj);
			m_CameraAnimDummyObj = null;
			//stash time of animation end and animation dampening to allow for smooth transition back to default offset
			m_TimeAtAnimEnd = Time.time;
			// With no blend time the rotation snaps back now; otherwise MoveToZoomLevel eases it
			// back over the ramp.
			if (m_PostAnimDampening <= 0) {
				transform.rotation = m_ShakeRotation = m_DesiredRotation;
			}
		}
	}

	private void OnIsCameraAnimInProgress(ref bool inProgress) {
		inProgress = m_CameraAnimDummyObj != null;
	}

	private void UpdateCameraZoom() {
		// With no waypoints, the desired offset and rotation keep their Awake values.
		if (m_CameraZoomWaypoints.Length == 0) {
			return;
		}

		//figure out closest grand waypoint
		int wayIndex = Mathf.FloorToInt(m_CameraZoom * (m_CameraZoomWaypoints.Length - 1));
		if (wayIndex >= m_CameraZoomWaypoints.Length) {
			wayIndex = m_CameraZoomWaypoints.Length - 1;
		}
		
		//if we're at the last one (or beyond?), we have nothing to compute
		if ((wayIndex+1) >= m_CameraZoomWaypoints.Length) {
			// A single waypoint lands here too, which avoids dividing by zero in waypointDelta.
			SetCameraFromWaypoint(m_CameraZoomWaypoints[wayIndex]);
		} else {
			//compute percentage between each zoom waypoint
			float waypointDelta = 1.0f / (m_CameraZoomWaypoints.Length - 1);
			//compute percentage between waypoints
			float percent = (m_CameraZoom - wayIndex * waypointDelta) / waypointDelta;
			//interpolate
			CameraWaypoint finalWaypoint;
			GetWaypointDelta(m_CameraZoomWaypoints[wayIndex], m_CameraZoomWaypoints[wayIndex+1], percent, out finalWaypoint);
	
			//apply to desired zoom
			SetCameraFromWaypoint(finalWaypoint);
		}
	}
	
	private void GetWaypointDelta(CameraWaypoint wp1, CameraWaypoint wp2, float t, out CameraWaypoint final) {
		//lerp between positions,slerp for rotations
		final = new CameraWaypoint();
		final.Position = Vector3.Lerp(wp1.Position, wp2.Position, t);
		final.QRotation = Quaternion.Slerp(wp1.QRotation, wp2.QRotation, t);
	}

	private void SetCameraFromWaypoint(CameraWaypoint waypoint) {
		//switch the rotation if the camera is at a different angle (rotated)
		m_DesiredOffset = waypoint.Position;
		m_DesiredRotation = waypoint.QRotation;
		// Applies the same flip as CheckCameraRotation, so a zoom change keeps the rotated team
		// view.
		if (m_IsRotated) {
			m_DesiredRotation = Quaternion.AngleAxis( 180, Vector3.forward ) * m_DesiredRotation;
			m_DesiredOffset.y *= -1.0f;
		}
	}
}
