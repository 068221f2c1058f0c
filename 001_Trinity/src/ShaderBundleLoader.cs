/*
 * Downloads the shader bundle once per run through AssetBundleManager, choosing the file by a
 * per-platform hash. An empty hash for the current platform means nothing to download, so the
 * loader counts as loaded from Awake on. SceneBundleManager waits on LoadShaderBundle before
 * preloading any scene.
 */
using UnityEngine;
using System.Collections;

public class ShaderBundleLoader : MonoBehaviour
{
	public string m_BundleHashWeb;
	public string m_BundleHashAndroid;
	public string m_BundleHashIOS;
	
	protected bool m_ShaderBundleLoaded = false;
	/// <summary>
	/// Count of LoadShaderBundle runs between the hash check and the end of their download.
	/// </summary>
	protected int m_ShaderBundleLoading = 0;
	
	protected static ShaderBundleLoader sm_This;
	public static ShaderBundleLoader Instance
	{
		get
		{
			return sm_This;	
		}
	}
	
	public bool IsLoaded
	{
		get 
		{
			return m_ShaderBundleLoaded;
		}
	}
	
	public bool IsLoading
	{
		get
		{
			return m_ShaderBundleLoading > 0;	
		}
	}
	
	/// <summary>
	/// iOS and web player builds read and write their own hash; the editor and other platforms use the
	/// Android hash, matching the folder chosen in SceneBundleManager.GetAssetBundlePath.
	/// </summary>
	public string GetBundleHash()
	{
		if (!Application.isEditor && Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return m_BundleHashIOS;
		}
		if (!Application.isEditor && Application.isWebPlayer)
		{
			return m_BundleHashWeb;
		}
		return m_BundleHashAndroid;
	}
	
	public void SetBundleHash(string newHash)
	{
		if (!Application.isEditor && Application.platform == RuntimePlatform.IPhonePlayer)
		{
			m_BundleHashIOS = newHash;
			return;
		}
		if (!Application.isEditor && Application.isWebPlayer)
		{
			m_BundleHashWeb = newHash;
			return;
		}
		m_BundleHashAndroid = newHash;
	}
	
	public void Awake()
	{
		if(null != sm_This)
		{
			// A duplicate removes only this component, not its game object.
			DestroyImmediate(this);
			return;
		}
		
		// Set here so an empty hash makes every later LoadShaderBundle call return at once.
		sm_This = this;
		DontDestroyOnLoad(this);
		
		//needs to be loaded?
		m_ShaderBundleLoaded = string.IsNullOrEmpty(GetBundleHash());
	}
	
	public IEnumerator LoadShaderBundle()
	{
		if(m_ShaderBundleLoaded)
			yield break;
		
		string bundleHash = GetBundleHash();
		if(string.IsNullOrEmpty(bundleHash))
			yield break;
		
		++m_ShaderBundleLoading;
		
		QuavaVoAPIModels.GameRecord record = null;
		while(true)
		{
			Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("EndAPI:GetGameInfo", ref record);
			if(null != record)
				break;
			
			yield return null;
		}
		
		string bundlePrefix = ShaderBundle.GetBundleName();
		
		// With hash "h1" the file becomes "Shaders_h1.unity3d" under the platform's bundle folder.
		string indexPath = SceneBundleManager.GetAssetBundlePath(record, bundlePrefix + "_" + bundleHash);
		yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(indexPath, 0));

		--m_ShaderBundleLoading;
		
		// Set once the download coroutine returns, so later calls exit at the first check.
		if(!m_ShaderBundleLoaded)
			m_ShaderBundleLoaded = true;

	}
}
