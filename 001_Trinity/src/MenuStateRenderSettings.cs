/*
 * Applies scene render settings (fog, ambient light, skybox, halo and flare) chosen by menu state
 * each time MenuStateChanged arrives. The first entry matching the new state wins; with no match
 * the entry for MenuState.None is used, and if there is none the current settings stay.
 */
using System;
using UnityEngine;

public class MenuStateRenderSettings : MonoBehaviour
{
	[Serializable]
	public class RenderSetting
	{
		public bool fog = false;
		public Color fogColor = Color.gray;
		public FogMode fogMode = FogMode.Linear;
		public float fogDensity = 0.01f;
		public float linearFogStart = 200.0f;
		public float linearFogEnd = 800.0f;
		public Color ambientLight = Color.gray;
		public Material skyboxMaterial;
		public float haloStrength = 0.5f;
		public float flareStrength = 1.0f;
	}

	[Serializable]
	public class MenuStateRenderSetting
	{
		public MenuState state;
		public RenderSetting setting;
	}
	
	public MenuStateRenderSetting[] m_Settings;
	
	protected MenuStateRenderSetting m_SettingsNone;
	protected MenuStateRenderSetting m_ActiveSetting;
	
	private void Awake()
	{
		// If several entries use None, the last one becomes the fallback.
		for (int i = 0; i < m_Settings.Length; ++i)
		{
			if (m_Settings[i].state == MenuState.None)
			{
				m_SettingsNone = m_Settings[i];
			}
		}
	}
	
	private void OnEnable()
	{
		Messenger<MenuState>.AddListener(gameObject, "MenuStateChanged", OnMenuStateChanged);
	}
	
	private void OnDestroy()
	{
		Messenger<MenuState>.RemoveListener(gameObject, "MenuStateChanged", OnMenuStateChanged);
	}
	
	private void OnMenuStateChanged(ref MenuState newState)
	{
		for (int i = 0; i < m_Settings.Length; ++i)
		{
			if (m_Settings[i].state == newState)
			{
				SetRenderSettings(m_Settings[i]);
				return;
			}
		}
		
		if (m_SettingsNone != null)
		{
			SetRenderSettings(m_SettingsNone);
		}
	}
	
	private void SetRenderSettings (MenuStateRenderSetting m)
	{
		// Reapplying the same entry is skipped; entries are compared by reference.
		if (m_ActiveSetting == m)
		{
			return;
		}
		
		m_ActiveSetting = m;
		
		RenderSetting r = m.setting;
		RenderSettings.fog = r.fog;
		RenderSettings.fogColor = r.fogColor;
		RenderSettings.fogMode = r.fogMode;
		RenderSettings.fogDensity = r.fogDensity;
		// Start and end distances only matter for linear fog; density is used by the exponential
		// modes.
		RenderSettings.fogStartDistance = r.linearFogStart;
		RenderSettings.fogEndDistance = r.linearFogEnd;
		RenderSettings.ambientLight = r.ambientLight;
		RenderSettings.skybox = r.skyboxMaterial;
		RenderSettings.haloStrength = r.haloStrength;
		RenderSettings.flareStrength = r.flareStrength;
	}
}
