using UnityEngine;

/// <summary>
/// A bolt from this object to targetTransform. A Run lasts m_Duration seconds (0: until Clear).
/// </summary>
public class Lightning : MonoBehaviour
{
	public Transform targetTransform;
	public float m_Duration = 0.5f;

	protected bool m_IsPlaying = false;
	protected float m_StopTime;

	public void Run()
	{
		m_IsPlaying = true;
		m_StopTime = Time.time + m_Duration;
	}

	public void Clear()
	{
		m_IsPlaying = false;
	}

	public bool GetIsPlaying()
	{
		return m_IsPlaying;
	}

	void Update()
	{
		if (m_IsPlaying && m_Duration > 0.0f && Time.time >= m_StopTime)
		{
			Clear();
		}
	}
}
