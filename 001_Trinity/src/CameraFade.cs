/*
 * Fades the attached SpriteRoot's color from a start color to an end color whenever a
 * "DoCameraFade" message arrives, easing each channel over the given duration with an EZAnimation
 * interpolator. OnDoCameraFade stores the settings in fields and restarts the ProcessCameraFade
 * coroutine, which reads those fields every frame. A new request therefore replaces any fade still
 * running. When the fade ends the sprite is set to the exact end color, and the renderer is
 * switched off if that color is fully transparent.
 */
using UnityEngine;
using System.Collections;

public class CameraFade : MonoBehaviour 
{
	// settings
	protected SpriteRoot m_Sprite;
	protected Color m_StartColor;
	protected Color m_EndColor;
	protected EZAnimation.EASING_TYPE m_EasingType;
	protected float m_Duration;

	void Awake()
	{
		// initialize sprite
		m_Sprite = GetComponent<SpriteRoot>();
		// Without a SpriteRoot the coroutine would have nothing to color, so the whole object is
		// removed.
		if (null == m_Sprite)
		{	Debug.LogError("CameraFade has no sprite! "+name);
			Destroy(gameObject);	// no sprite
			return;
		}
	}

	void OnEnable()
	{
		// register listeners
		Messenger<Color, Color, EZAnimation.EASING_TYPE, float>.AddListener(gameObject, "DoCameraFade", OnDoCameraFade);
	}

	void OnDisable()
	{
		// unregister listeners
		Messenger<Color, Color, EZAnimation.EASING_TYPE, float>.RemoveListener(gameObject, "DoCameraFade", OnDoCameraFade);
	}

	/// <summary>
	/// The arguments are copied into fields because the coroutine keeps reading them on later
	/// frames, after this call has returned.
	/// </summary>
	void OnDoCameraFade(ref Color startColor, ref Color endColor, ref EZAnimation.EASING_TYPE easingType, ref float duration)
	{
		// initialize config
		m_StartColor = startColor;
		m_EndColor = endColor;
		m_EasingType = easingType;
		m_Duration = duration;

		// start process
		StopCoroutine("ProcessCameraFade");
		// The coroutine is stopped by name first, so a second request restarts the fade from its
		// new start color rather than running two fades that fight over the sprite.
		StartCoroutine("ProcessCameraFade");
	}

	IEnumerator ProcessCameraFade()
	{
		// timer
		float startTime = Time.time;
		float curTime = startTime;

		// cache it
		EZAnimation.Interpolator animFunc = EZAnimation.GetInterpolator(m_EasingType);

		// start alpha
		Color tmpColor = Color.black;
		// The renderer is re-enabled so that a fade-in is visible even after an earlier fade-out
		// hid it.
		renderer.enabled = true;

		// A duration of zero or less skips the loop entirely, and the sprite jumps straight to the
		// end color.
		while((curTime = Time.time) - startTime < m_Duration)
		{
			// calculate lerp
			float deltaTime = curTime - startTime;
			// Each channel is passed as (elapsed, start, change, duration); a channel whose start
			// and end are equal has a change of 0.
			tmpColor.r = animFunc(deltaTime, m_StartColor.r, m_EndColor.r - m_StartColor.r, m_Duration);
			tmpColor.g = animFunc(deltaTime, m_StartColor.g, m_EndColor.g - m_StartColor.g, m_Duration);
			tmpColor.b = animFunc(deltaTime, m_StartColor.b, m_EndColor.b - m_StartColor.b, m_Duration);
			tmpColor.a = animFunc(deltaTime, m_StartColor.a, m_EndColor.a - m_StartColor.a, m_Duration);
			m_Sprite.Color = tmpColor;

			// wait for next frame
			yield return null;
		}

		// snap to final
		m_Sprite.Color = m_EndColor;

		// did we fade out completely?
		if (m_EndColor.a <= float.Epsilon)
			renderer.enabled = false;		// turn off
	}
}
