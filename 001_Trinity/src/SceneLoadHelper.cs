/*
 * Handles "LoadGameScene" messages by gathering the scene and its helper scenes, waiting for
 * everything they need, then loading the scene. LoadGameScene merges zone-specific helper scenes
 * and starts downloads for predownload bundles whose references are broken. The StartTryingToLoad
 * coroutine waits the requested delay, asks SceneBundleManager to preload the scenes it holds, and
 * marks the rest for streaming. It then polls every frame until the streamed scenes can load, no
 * asset bundle is downloading and no preload is in progress, reporting progress to the callback
 * meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneLoadHelper : MonoBehaviour
{
	[Serializable]
	public class PredownloadInfo
	{
		public string zoneName;

		public UsesAssetBundle[] predownloads;

		public string[] helperScenes;
	}

	/// <summary>
	/// progress runs from 0 to 1; complete is true only on the final call, just before the scene
	/// load begins.
	/// </summary>
	public delegate void LoadCallbackDelegate(float progress, bool complete);

	public PredownloadInfo[] m_ZonePredownloads;

	protected Dictionary<string, PredownloadInfo> m_ZonePredownloadMap = new Dictionary<string, PredownloadInfo>();

	private void Awake()
	{
		PredownloadInfo[] zonePredownloads = m_ZonePredownloads;
		foreach (PredownloadInfo predownloadInfo in zonePredownloads)
		{
			// Keyed by zone name; a later entry with the same name replaces an earlier one.
			m_ZonePredownloadMap[predownloadInfo.zoneName] = predownloadInfo;
		}
	}

	private void OnEnable()
	{
		Messenger<string, string[], float, LoadCallbackDelegate>.AddListener(base.gameObject, "LoadGameScene", OnLoadGameScene);
	}

	private void OnDisable()
	{
		Messenger<string, string[], float, LoadCallbackDelegate>.RemoveListener(base.gameObject, "LoadGameScene", OnLoadGameScene);
	}

	private void OnLoadGameScene(ref string sceneName, ref string[] helperScenes, ref float delay, ref LoadCallbackDelegate callback)
	{
		LoadGameScene(sceneName, helperScenes, delay, callback);
	}

	private void LoadGameScene(string sceneName, string[] helperScenes, float delay, LoadCallbackDelegate callback)
	{
		PredownloadInfo value = null;
		// A null list becomes empty so the length checks and the loop below work.
		if (helperScenes == null)
		{
			helperScenes = new string[0];
		}
		if (m_ZonePredownloadMap.TryGetValue(sceneName, out value))
		{
			UsesAssetBundle[] predownloads = value.predownloads;
			foreach (UsesAssetBundle usesAssetBundle in predownloads)
			{
				// Only bundles flagged _referencesBroken are downloaded here; null entries only
				// log a warning.
				if (null == usesAssetBundle)
				{
					Debug.LogWarning("Empty UsesAssetBundle reference in SceneLoadHelper's ZonePredownloadMap for " + sceneName);
				}
				else if (usesAssetBundle._referencesBroken)
				{
					AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(usesAssetBundle.GetAssetBundleDownloadPath(), usesAssetBundle.GetAssetBundleDownloadVersion()));
				}
			}
			if (helperScenes.Length == 0)
			{
				helperScenes = value.helperScenes;
			}
			else
			{
				// The caller's scenes come first, then the zone's: ["A"] plus ["B", "C"] gives
				// ["A", "B", "C"].
				string[] combined = new string[helperScenes.Length + value.helperScenes.Length];
				for (int j = 0; j < helperScenes.Length; j++)
				{
					combined[j] = helperScenes[j];
				}
				for (int k = 0; k < value.helperScenes.Length; k++)
				{
					combined[k + helperScenes.Length] = value.helperScenes[k];
				}
				helperScenes = combined;
			}
		}
		StartCoroutine(StartTryingToLoad(sceneName, helperScenes, delay, callback));
	}

	private IEnumerator StartTryingToLoad(string sceneName, string[] helperScenes, float delay, LoadCallbackDelegate callback)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		int InitialBundleDownloadCount = AssetBundleManager.GetActiveDownloadCount();
		Debug.Log("Preparing to load scene: " + sceneName + " (active bundle downloads: " + InitialBundleDownloadCount + ")");
		if (null != SceneBundleManager.Instance)
		{
			Debug.Log("Has SceneBundleManager:");
			foreach (SceneBundleManager.SceneBundle sceneBundle in SceneBundleManager.Instance.m_SceneBundles)
			{
				Debug.Log("SceneBundleManager Data: " + sceneBundle.SceneName + ", " + sceneBundle.Bundle.BundleName);
			}
		}
		// The primary scene bundle is preloaded first when it is in use and not yet loaded.
		if (null != SceneBundleManager.Instance && SceneBundleManager.Instance.m_UsingPrimarySceneBundle && !SceneBundleManager.Instance.PrimarySceneLoaded)
		{
			SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine("primary"));
		}
		List<string> scenesToStream = new List<string>();
		if (null != SceneBundleManager.Instance && SceneBundleManager.Instance.HasScene(sceneName))
		{
			Debug.Log("Scene Found In SceneBundleManager: " + sceneName);
			SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine(sceneName));
		}
		else
		{
			Debug.Log("Scene Should Be Streamed: " + sceneName);
			scenesToStream.Add(sceneName);
		}
		foreach (string helperScene in helperScenes)
		{
			if (null != SceneBundleManager.Instance && SceneBundleManager.Instance.HasScene(helperScene))
			{
				Debug.Log("Scene Found In SceneBundleManager: " + helperScene);
				SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine(helperScene));
			}
			else
			{
				Debug.Log("Scene Should Be Streamed: " + helperScene);
				scenesToStream.Add(helperScene);
			}
		}
		// Read again after the preloads are started, so the count includes any downloads they
		// began.
		InitialBundleDownloadCount = AssetBundleManager.GetActiveDownloadCount();
		Debug.Log("New Active bundle download count: " + InitialBundleDownloadCount + string.Empty);
		while (true)
		{
			bool scenesDone = true;
			foreach (string scene in scenesToStream)
			{
				if (!Application.CanStreamedLevelBeLoaded(scene))
				{
					scenesDone = false;
					break;
				}
			}
			bool assetBundlesDownloading = AssetBundleManager.IsAnythingDownloading();
			// A null SceneBundleManager counts as having no preload in progress.
			if (scenesDone && !assetBundlesDownloading && (null == SceneBundleManager.Instance || !SceneBundleManager.Instance.PreloadSceneInProgress))
			{
				if (callback != null)
				{
					callback(1f, true);
				}
				SceneLoader.GetInstance().LoadScene(sceneName, true, true, false, false);
				break;
			}
			if (callback != null)
			{
				// Each streamed scene adds one unit. While bundles download, the bundle count is
				// added too, with finished downloads counted whole and active ones at the average
				// progress; taking the max keeps the total from shrinking. Example: two scenes at
				// 0.5 and 1.0, initial count 4, two active at 0.5: total 6, current 1.5 + 2 + 1 =
				// 4.5, progress 0.75.
				float totalPercent = 1f * (float)scenesToStream.Count;
				float curPercent = 0f;
				foreach (string scene2 in scenesToStream)
				{
					curPercent += Application.GetStreamProgressForLevel(scene2);
				}
				if (assetBundlesDownloading)
				{
					float averageDownloadProgress = AssetBundleManager.GetAverageDownloadProgress();
					int activeDownloadCount = AssetBundleManager.GetActiveDownloadCount();
					InitialBundleDownloadCount = Mathf.Max(activeDownloadCount, InitialBundleDownloadCount);
					totalPercent += (float)InitialBundleDownloadCount;
					curPercent += (float)(InitialBundleDownloadCount - activeDownloadCount) + (float)activeDownloadCount * averageDownloadProgress;
				}
				// With nothing to stream and no downloads the total is 0, which is reported as 1.
				float progress = (totalPercent < float.Epsilon) ? 1f : (curPercent / totalPercent);
				callback(progress, false);
			}
			yield return null;
		}
	}
}
