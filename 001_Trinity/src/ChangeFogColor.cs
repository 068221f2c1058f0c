/*
 * Copies its fog colour, ambient light, fog density and linear fog start and end distances into
 * the global RenderSettings once, when Start runs.
 */
using UnityEngine;

public class ChangeFogColor : MonoBehaviour
{
	public Color FogColor;

	public Color AmbientLightColor;

	public float FogDensity = 0.05f;

	public float LinearFogStart = 250f;

	public float LinearFogEnd = 1300f;

	private void Start()
	{
		RenderSettings.fogColor = this.FogColor;
		RenderSettings.ambientLight = this.AmbientLightColor;
		RenderSettings.fogDensity = this.FogDensity;
		RenderSettings.fogStartDistance = this.LinearFogStart;
		RenderSettings.fogEndDistance = this.LinearFogEnd;
	}
}
