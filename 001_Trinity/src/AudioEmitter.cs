using UnityEngine;

// A sound on an effect or UI object: plays its AudioSource (its clip named in the AudioAssetManager when set) at its volume times a scalar.
public class AudioEmitter : MonoBehaviour
{
	public AudioSource m_AudioSource;
	public string m_AudioAssetName;
	public bool m_PlayAtStart = true;
	public float m_Volume = 1.0f;

	protected float m_VolumeScalar = 1.0f;

	void Awake()
	{
		if (null == m_AudioSource)
		{
			m_AudioSource = GetComponent<AudioSource>();
		}
	}

	void Start()
	{
		if (m_PlayAtStart)
		{
			Play();
		}
	}

	public void SetVolumeScalar(float scalar)
	{
		m_VolumeScalar = scalar;
	}

	public void Play()
	{
		if (null == m_AudioSource)
		{
			return;
		}
		if (null == m_AudioSource.clip && !string.IsNullOrEmpty(m_AudioAssetName) && null != AudioAssetManager.Instance)
		{
			AudioAssetManager.Instance.AssignSourceClip(m_AudioSource, m_AudioAssetName);
		}
		m_AudioSource.volume = m_Volume * m_VolumeScalar;
		m_AudioSource.Play();
	}

	public void Stop()
	{
		Stop(false);
	}

	// With onlyLoops set, a one-shot sound is left to finish.
	public void Stop(bool onlyLoops)
	{
		if (null != m_AudioSource && (!onlyLoops || m_AudioSource.loop))
		{
			m_AudioSource.Stop();
		}
	}

	public bool GetIsPlaying()
	{
		return null != m_AudioSource && m_AudioSource.isPlaying;
	}
}
