/*
 * Broadcasts the five inspector shake settings to every listener of the CameraShake message when
 * Play is called; the object must also carry a BasicEffect.
 */
using UnityEngine;

[RequireComponent(typeof(BasicEffect))]
public class CameraShakeEffect : MonoBehaviour
{
	public float Intensity = 0.1f;

	public float Frequency = 0.05f;

	public float DurationFadeIn = 0.2f;

	public float DurationFullIntensity = 0.4f;

	public float DurationFadeOut = 0.4f;

	public void Play()
	{
		Messenger<float, float, float, float, float>.BroadcastToAllListeners("CameraShake", ref this.Intensity, ref this.Frequency, ref this.DurationFadeIn, ref this.DurationFullIntensity, ref this.DurationFadeOut);
	}
}
