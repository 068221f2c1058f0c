/*
 * Downloads asset bundles through Unity's cache and keeps them in two static dictionaries keyed by
 * URL plus version: finished bundles, and in-flight downloads with their progress. A caller runs
 * downloadAssetBundle as a coroutine, for example on Instance, and then reads the result with
 * getAssetBundle. Unload releases a finished bundle or flags an in-flight one, so the download
 * coroutine unloads it on arrival instead of storing it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AssetBundleManager : MonoBehaviour
{
	#region Inner Types
	private class AssetBundleRef
	{
		public AssetBundle assetBundle;
		public int version;
		public string url;
		public AssetBundleRef(string strUrlIn, int intVersionIn)
		{
			url = strUrlIn;
			version = intVersionIn;
		}
	};

	/// <summary>
	/// Shared between the download coroutine, which writes progress every frame, and Unload, which
	/// may set the unload flags while the download runs.
	/// </summary>
	private class DownloadProgress
	{
		public float progress;
		public bool unload;
		public bool allObjects;
	}
	#endregion

	private static Dictionary<string, AssetBundleRef> dictAssetBundleRefs_Loaded;
	private static Dictionary<string, DownloadProgress> dictAssetBundleRefs_Downloading;
	
	protected static AssetBundleManager sm_Instance;
	/// <summary>
	/// Creates a new game object carrying this component on first access; all data is static, so
	/// the instance only hosts coroutines.
	/// </summary>
	public static AssetBundleManager Instance
	{
		get
		{
			if(null == sm_Instance)
			{
				GameObject manager = new GameObject("AssetBundleManager");
				sm_Instance = manager.AddComponent<AssetBundleManager>();
			}
			
			return sm_Instance;
		}
	}

	static AssetBundleManager()
	{
		dictAssetBundleRefs_Loaded = new Dictionary<string, AssetBundleRef>();
		dictAssetBundleRefs_Downloading = new Dictionary<string, DownloadProgress>();
	}

	#region Unity MonoBehaviour Methods
	protected void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(this);
	}
	#endregion

	public static AssetBundle getAssetBundle(string url, int version)
	{
		string keyName = url + version.ToString();
		AssetBundleRef abRef;
		if (dictAssetBundleRefs_Loaded.TryGetValue(keyName, out abRef))
		return abRef.assetBundle;
		return null;
	}

	public static IEnumerator downloadAssetBundle(string url, int version)
	{
		string keyName = url + version.ToString();
		if (dictAssetBundleRefs_Loaded.ContainsKey(keyName))
		{
			// Already loaded: end after one frame.
			yield return null;
		}
		else if (dictAssetBundleRefs_Downloading.ContainsKey(keyName))
		{
			// Another coroutine owns this download; wait until it removes its entry, which also
			// happens when that download fails, so getAssetBundle can still return null
			// afterwards.
			while (dictAssetBundleRefs_Downloading.ContainsKey(keyName))
			yield return null;
		}
		else
		{
			// Up to three attempts; each download error retries, and after the third nothing is
			// stored.
			int numRetries = 3;
			int retry = 0;
			while (retry < numRetries) {
				using(WWW www = WWW.LoadFromCacheOrDownload (url, version)) {
					www.threadPriority = ThreadPriority.Low;
					DownloadProgress dlProgress = new DownloadProgress();
					// Registered before the first yield so concurrent callers wait on this
					// download instead of starting another.
					dictAssetBundleRefs_Downloading[keyName] = dlProgress;
					while (!www.isDone)
					{
						dlProgress.progress = www.progress;
						yield return null;
					}
					// Removed before the error check, so waiters are released on success and on
					// failure alike.
					dictAssetBundleRefs_Downloading.Remove(keyName);
					
					Debug.Log("Download Finished: " + url);
					if(null != www.error)
					{
						Debug.LogWarning("Asset Bundle (" + url+ ") download error: " + www.error);
						++retry;
						continue;
					}

					// Unload was requested mid-download: release the bundle rather than store it.
					if(dlProgress.unload)
					{
						www.assetBundle.Unload(dlProgress.allObjects);
						break;
					}
					
					AssetBundleRef abRef = new AssetBundleRef(url, version);
					abRef.assetBundle = www.assetBundle;
					dictAssetBundleRefs_Loaded.Add(keyName, abRef);

					SceneBundleManager.RefreshCacheTimestamps();
					break;
				}
			}
		}
	}

	public static void Unload(string url, int version, bool allObjects)
	{
		string keyName = url + version.ToString();
		AssetBundleRef abRef;
		if (dictAssetBundleRefs_Loaded.TryGetValue(keyName, out abRef))
		{
			abRef.assetBundle.Unload(allObjects);
			abRef.assetBundle = null;
			dictAssetBundleRefs_Loaded.Remove(keyName);	
		}
		
		DownloadProgress dlProgress;
		if (dictAssetBundleRefs_Downloading.TryGetValue(keyName, out dlProgress))
		{
			dlProgress.unload = true;
			// OR-ing keeps any request to unload all objects, even if a later request does not ask
			// for it.
			dlProgress.allObjects |= allObjects;
		}
	}

	public static float GetDownloadProgress(string url, int version)
	{
		string keyName = url + version.ToString();
		
		DownloadProgress dlProgress;
		if (dictAssetBundleRefs_Downloading.TryGetValue(keyName, out dlProgress))
			return dlProgress.progress;
		
		if (dictAssetBundleRefs_Loaded.ContainsKey(keyName))
			return 1;
		
		return 0;
	}
	
	public static bool IsAnythingDownloading()
	{
		return dictAssetBundleRefs_Downloading.Count > 0;
	}

	public static int GetActiveDownloadCount()
	{
		return dictAssetBundleRefs_Downloading.Count;	
	}
	
	public static float GetAverageDownloadProgress()
	{
		int numDownloading = dictAssetBundleRefs_Downloading.Count;
		// No downloads in flight reads as complete; otherwise progress values 0.2 and 0.6 average
		// to 0.4.
		if (numDownloading <= 0)
		return 1;
		
		float avg = 0;
		foreach (DownloadProgress dl in dictAssetBundleRefs_Downloading.Values)
		avg += dl.progress;
		return avg / (float)numDownloading;
	}
}
