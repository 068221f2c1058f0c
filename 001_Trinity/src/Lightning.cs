using UnityEngine;

/// <summary>
/// A jagged bolt from this object to targetTransform, drawn with the LineRenderer beside it and redrawn every
/// m_RefreshInterval seconds while it runs. A Run lasts m_Duration seconds (0: until Clear).
/// </summary>
public class Lightning : MonoBehaviour
{
	public Transform targetTransform;
	public float m_Duration = 0.5f;
	public int m_Segments = 12;
	public float m_Jitter = 1.0f;
	public float m_RefreshInterval = 0.05f;

	protected LineRenderer m_Line;
	protected bool m_IsPlaying = false;
	protected float m_StopTime;
	protected float m_NextRefreshTime;

	void Awake()
	{
		m_Line = GetComponent<LineRenderer>();
	}

	public void Run()
	{
		m_IsPlaying = true;
		m_StopTime = Time.time + m_Duration;
		if (null != m_Line)
		{
			m_Line.enabled = true;
		}
		Refresh();
	}

	public void Clear()
	{
		m_IsPlaying = false;
		if (null != m_Line)
		{
			m_Line.enabled = false;
		}
	}

	public bool GetIsPlaying()
	{
		return m_IsPlaying;
	}

	void Update()
	{
		if (!m_IsPlaying)
		{
			return;
		}
		if (m_Duration > 0.0f && Time.time >= m_StopTime)
		{
			Clear();
		}
		else if (Time.time >= m_NextRefreshTime)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Joints spread evenly from start to target, each but the two ends pushed sideways (in the XY plane) at random.
	/// </summary>
	void Refresh()
	{
		m_NextRefreshTime = Time.time + m_RefreshInterval;
		if (null == m_Line || null == targetTransform)
		{
			return;
		}
		Vector3 start = transform.position;
		Vector3 end = targetTransform.position;
		Vector3 side = Vector3.Cross(end - start, Vector3.forward).normalized;
		int count = Mathf.Max(2, m_Segments + 1);
		m_Line.SetVertexCount(count);
		for (int i = 0; i < count; i++)
		{
			Vector3 point = Vector3.Lerp(start, end, i / (float)(count - 1));
			if (i > 0 && i < count - 1)
			{
				point += side * Random.Range(-m_Jitter, m_Jitter);
			}
			m_Line.SetPosition(i, point);
		}
	}
}
