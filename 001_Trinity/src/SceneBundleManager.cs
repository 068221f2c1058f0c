/*
 * Maps scene names to asset bundles and fetches them on demand through AssetBundleManager. A
 * single persistent instance holds the scene table, which an index bundle named in the game record
 * can replace at runtime. PreloadSceneCoroutine waits for the shader bundle and the game record,
 * resolves the scene's bundle or the primary bundle, downloads it and marks it loaded, raising the
 * PreloadSceneInProgress counter at the start and lowering it on every exit.
 * RefreshCacheTimestamps re-marks all known bundles as used in Unity's cache.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneBundleManager : MonoBehaviour
{	
	public const int c_MaximumCachingDiskSpaceMB = 500;

	public SceneBundle[] m_SceneBundles;
	public string m_PrimarySceneBundleName = string.Empty;
	public bool m_UsingPrimarySceneBundle = false;
	public bool m_SkipPrimaryIfAlreadyExists = false;
	/// <summary>
	/// After GatherBundleInfos, scenes naming the same bundle share one BundleInfo object, so
	/// setting Loaded through one scene marks it for all of them.
	/// </summary>
	[System.Serializable]
	public class BundleInfo
	{
		public string BundleName;
		[HideInInspector]
		public bool Loaded;
	}
	
	[System.Serializable]
	public class SceneBundle
	{
		public BundleInfo Bundle;
		public string SceneName;
	}
		
	public string m_SceneBundleIndexFile = string.Empty;
	protected bool m_PrimarySceneLoaded = false;
	protected bool m_LoadedIndexFile = false;
	protected BundleInfo[] m_BundleInfos;
	protected int m_PreloadSceneCount = 0;
	
	public bool PrimarySceneLoaded
	{
		get
		{
			return m_PrimarySceneLoaded;
		}
	}
	
	public bool PreloadSceneInProgress
	{
		get
		{
			return m_PreloadSceneCount > 0;
		}
	}
	
	protected static SceneBundleManager sm_This;
	public static SceneBundleManager Instance
	{
		get
		{
			return sm_This;
		}
	}
	
	public void Awake()
	{
		if(null != sm_This)
		{
			DestroyImmediate(gameObject);
			return;
		}

		// 500 MB in bytes: 500 * 1024 * 1024 = 524,288,000.
		Caching.maximumAvailableDiskSpace = 500 * 1024 * 1024;

		sm_This = this;
		DontDestroyOnLoad(this);
		GatherBundleInfos();
	}

	/// <summary>
	/// Deduplicates by exact bundle name: if scenes A and B both name "Levels", B's BundleInfo is
	/// replaced with A's, and m_BundleInfos gets one entry per distinct name. Keys are
	/// case-sensitive here, while the lookups below ignore case.
	/// </summary>
	protected void GatherBundleInfos()
	{
		Dictionary<string, BundleInfo> dictBundleInfos = new Dictionary<string, BundleInfo>();
		for (int i = 0; i < m_SceneBundles.Length; ++i)
		{
			BundleInfo existingInfo;
			if (dictBundleInfos.TryGetValue(m_SceneBundles[i].Bundle.BundleName, out existingInfo))
			{
				//load a previously gathered bundled info instead of using
				//the duplicate.
				m_SceneBundles[i].Bundle = existingInfo;
			}
			else
			{
				dictBundleInfos.Add(m_SceneBundles[i].Bundle.BundleName, m_SceneBundles[i].Bundle);
			}
		}

		//Convert values in dict into an array.
		m_BundleInfos = new BundleInfo[dictBundleInfos.Count];
		int bundleIndex = 0;
		foreach( BundleInfo info in dictBundleInfos.Values)
		{
			m_BundleInfos[bundleIndex++] = info;	
		}
	}

	protected SceneBundle GetSceneBundleByName(string sceneName)
	{
		// The first case-insensitive match wins; entries with an empty scene name are skipped.
		string lowerSceneName = sceneName.ToLower();
		for (int i = 0; i < m_SceneBundles.Length; ++i)
		{
			if (!string.IsNullOrEmpty(m_SceneBundles[i].SceneName)
				&& m_SceneBundles[i].SceneName.ToLower() == lowerSceneName)
				return m_SceneBundles[i];
		}
		return null;
	}

	public bool HasScene(string sceneName)
	{
		SceneBundle sceneBundle = GetSceneBundleByName(sceneName);
		return sceneBundle != null;
	}

	public bool IsSceneAvailable(string sceneName)
	{
		SceneBundle sceneBundle = GetSceneBundleByName(sceneName);
		return sceneBundle != null && sceneBundle.Bundle != null ? sceneBundle.Bundle.Loaded : false;
	}

	protected BundleInfo GetBundleInfoByName(string bundleName)
	{
		string lowerBundleName = bundleName.ToLower();
		for (int i = 0; i < m_SceneBundles.Length; ++i)
		{
			if (null != m_SceneBundles[i].Bundle && m_SceneBundles[i].Bundle.BundleName.ToLower() == lowerBundleName)
				return m_SceneBundles[i].Bundle;
		}
		return null;
	}

	public static IEnumerator PreloadSceneCoroutine(string sceneName)
	{
		// Every exit below lowers this counter again, so PreloadSceneInProgress is true only while
		// a run is active.
		SceneBundleManager.Instance.m_PreloadSceneCount++;
		
		// The literal name "primary" selects the primary bundle instead of a table entry; with no
		// primary bundle in use the request ends at once.
		bool wantPrimaryScene = sceneName == "primary";
		if(!Instance.m_UsingPrimarySceneBundle && wantPrimaryScene)
		{
			Instance.m_PreloadSceneCount--;
			yield break;
		}
		
		if(null != ShaderBundleLoader.Instance && !ShaderBundleLoader.Instance.IsLoaded)
		{
			yield return ShaderBundleLoader.Instance.StartCoroutine(ShaderBundleLoader.Instance.LoadShaderBundle());
		}
		
		Debug.Log("Preloading Bundle For Scene: " + sceneName);
		QuavaVoAPIModels.GameRecord record = null;
		// Polls "EndAPI:GetGameInfo" listeners every frame until one fills the record, which
		// supplies the CDN location and index bundle name.
		while(true)
		{
			Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("EndAPI:GetGameInfo", ref record);
			if(null != record)
				break;
			
			yield return null;
		}
		
		// The index bundle is fetched at most once per instance; its main asset's table and
		// primary settings replace this instance's, and bundle infos are rebuilt. The flag is set
		// even when the bundle could not be read, so no retry happens.
		if(!SceneBundleManager.Instance.m_LoadedIndexFile && !string.IsNullOrEmpty(record.PlatformSettings.SceneBundle) && SceneBundleManager.Instance.m_SceneBundleIndexFile != record.PlatformSettings.SceneBundle)
		{
			string indexPath = GetAssetBundlePath(record, record.PlatformSettings.SceneBundle);
			yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(indexPath, 0));
			AssetBundle indexBundle = AssetBundleManager.getAssetBundle(indexPath, 0);
			if(null != indexBundle && null != indexBundle.mainAsset)
			{
				SceneBundleManager indexBundleManager = indexBundle.mainAsset as SceneBundleManager;
				SceneBundleManager.Instance.m_SceneBundles = indexBundleManager.m_SceneBundles;
				SceneBundleManager.Instance.m_UsingPrimarySceneBundle = indexBundleManager.m_UsingPrimarySceneBundle;
				SceneBundleManager.Instance.m_SkipPrimaryIfAlreadyExists = indexBundleManager.m_SkipPrimaryIfAlreadyExists;
				SceneBundleManager.Instance.m_PrimarySceneBundleName = indexBundleManager.m_PrimarySceneBundleName;
				SceneBundleManager.Instance.GatherBundleInfos();
			}
			SceneBundleManager.Instance.m_LoadedIndexFile = true;
		}
		
		SceneBundleManager.SceneBundle bundle = null;
		string bundleName;
		if(!wantPrimaryScene)
		{		
			bundle = SceneBundleManager.Instance.GetSceneBundleByName(sceneName);
			if(null == bundle || null == bundle.Bundle)
			{
				Debug.LogWarning("Bundle Does Not Exist For This Scene");
				SceneBundleManager.Instance.m_PreloadSceneCount--;
				yield break;
			}

			if(bundle.Bundle.Loaded)
			{
				//bundle has already been downloaded
				Debug.Log("Bundle Already Downloaded: " + bundle.Bundle.BundleName);
				SceneBundleManager.Instance.m_PreloadSceneCount--;
				yield break;	
			}
			
			bundleName = bundle.Bundle.BundleName;
		}
		else
		{
			if(SceneBundleManager.Instance.m_PrimarySceneLoaded)
			{
				//bundle has already been downloaded
				Debug.Log("Primary Scene Already Loaded");
				SceneBundleManager.Instance.m_PreloadSceneCount--;
				yield break;	
			}
			
			bundleName = SceneBundleManager.Instance.m_PrimarySceneBundleName;
		}
		
		if(string.IsNullOrEmpty(bundleName))
		{
			Debug.LogWarning("Could Not Get Bundle Name For Scene");
			SceneBundleManager.Instance.m_PreloadSceneCount--;
			yield break;
		}
		
		string path = GetAssetBundlePath (record, bundleName);
		
		// The download is skipped only when the skip flag is on and this is the primary bundle.
		if(!SceneBundleManager.Instance.m_SkipPrimaryIfAlreadyExists || bundleName != SceneBundleManager.Instance.m_PrimarySceneBundleName)
		{
			Debug.Log("Downloading Scene Bundle: " + path);
			yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(path, 0));
		}
		else
		{
			Debug.Log ("Skipping Scene Bundle Because It's Already Local: " + path);
		}
		
		// Primary requests also mark any table entry with the same bundle name, so
		// IsSceneAvailable reports those scenes too.
		if(null != bundle)
		{
			bundle.Bundle.Loaded = true;
		}
		else
		{
			SceneBundleManager.Instance.m_PrimarySceneLoaded = true;
			BundleInfo bInfo = SceneBundleManager.Instance.GetBundleInfoByName(bundleName);
			if(null != bInfo)
			{
				bInfo.Loaded = true;
			}
		}
		--SceneBundleManager.Instance.m_PreloadSceneCount;
	}

	/// <summary>
	/// The editor reads the Android folder under the project's Assets directory through a file URL;
	/// devices and the web player use the record's CDN path. Bundle "Levels" on Android becomes the
	/// CDN path plus "/Android/Bundles/Levels.unity3d".
	/// </summary>
	public static string GetAssetBundlePath(QuavaVoAPIModels.GameRecord record, string bundleName)
	{
		string path;
		if (Application.isEditor)
		{
		    string assetPath = "/Bundles/Android/";
		    path = "file:///" + Application.dataPath + assetPath;
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			path = Utilities.GetCdnPath(record) + "/Android/Bundles/";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			path = Utilities.GetCdnPath(record) + "/IOS/Bundles/";
		}
		else if (Application.isWebPlayer)
		{
		    path = Utilities.GetCdnPath(record) + "/Bundles/";
		}
		else
		{
			path = Application.dataPath + "/Bundles/";
		}
		
		path += bundleName + ".unity3d";
		return path;
	}
	
	public static void RefreshCacheTimestamps()
	{
		//Marks all the cached files as 'used'
		//this prevents any of them from being deleted randomly in the future.
		if(null == SceneBundleManager.Instance)
			return;
		
		// Without a game record no bundle URL can be built, so nothing is marked.
		QuavaVoAPIModels.GameRecord record = null;
		Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("EndAPI:GetGameInfo", ref record);
		if(null == record)
			return;
		
		// Version 0 matches the version every download here uses, so the marks hit the same cache
		// entries.
		if(SceneBundleManager.Instance.m_UsingPrimarySceneBundle)
			Caching.MarkAsUsed(SceneBundleManager.GetAssetBundlePath(record, SceneBundleManager.Instance.m_PrimarySceneBundleName), 0);
		
		for(int i = 0; i < SceneBundleManager.Instance.m_BundleInfos.Length; ++i)
		{
			Caching.MarkAsUsed(SceneBundleManager.GetAssetBundlePath(record, SceneBundleManager.Instance.m_BundleInfos[i].BundleName), 0);
		}
	}
}
