/*
 * Holds inspector references to asset-bundle, audio, scene, shader, platform and version
 * components; the shown class has no behaviour of its own.
 */
using UnityEngine;

public class BuildOptimizer : MonoBehaviour {
	
	public UsesAssetBundle[] m_UsesAssetBundle;
	public AudioAssetManager m_AudioAssetManager;
	public SceneBundleManager m_SceneBundleManager;
	public PlatformMaterials m_PlatformMaterials;
	public VersionNumber[] m_VersionNumber;
	
	public ShaderBundle m_ShaderBundle;
	public PlatformExtraInfo m_PlatformExtraInfo;
	public QuavaVoAPI m_QuavaVoAPI;
	
	public Kochava m_Kochava;


}
