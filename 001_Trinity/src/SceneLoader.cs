// The one scene loader: tells listeners a new scene is coming, frees the old scene's leftovers and loads the scene.
using UnityEngine;

public class SceneLoader
{
	private static SceneLoader s_Instance;

	public static SceneLoader GetInstance()
	{
		if(null == s_Instance)
		{
			s_Instance = new SceneLoader();
		}
		return s_Instance;
	}

	/// <summary>
	/// Loads sceneName in place of the current scene (asynchronously when async). announce
	/// broadcasts NewSceneLoading first so listeners can clean up (callers that already did pass
	/// false); unloadUnusedAssets and collectGarbage free what the old scene leaves behind.
	/// </summary>
	public void LoadScene(string sceneName, bool async = true, bool announce = true, bool unloadUnusedAssets = false, bool collectGarbage = false)
	{
		if(announce)
		{
			Messenger.BroadcastToAllListeners(QuavaVoAPI.NewSceneLoading);
		}
		if(unloadUnusedAssets)
		{
			Resources.UnloadUnusedAssets();
		}
		if(collectGarbage)
		{
			System.GC.Collect();
		}
		Debug.Log("SceneLoader: loading " + sceneName);
		if(async)
		{
			LoadLevelUtility.LoadLevelAsync(sceneName);
		}
		else
		{
			LoadLevelUtility.LoadLevel(sceneName);
		}
	}
}
