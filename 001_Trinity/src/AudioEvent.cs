using UnityEngine;

/// <summary>
/// Plays the AudioSource beside it each time this object is enabled (a sound tied to an object appearing).
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioEvent : MonoBehaviour
{
	void OnEnable()
	{
		GetComponent<AudioSource>().Play();
	}
}
