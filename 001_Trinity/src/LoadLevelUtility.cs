// Scene loads that mark the time until the new level is in, so objects torn down by the load can tell.
using UnityEngine;

public static class LoadLevelUtility
{
	/// <summary>
	/// True from a load request until the new level has loaded.
	/// </summary>
	public static bool isLoadingLevel = false;

	public static void LoadLevel(string sceneName)
	{
		BeginLoad();
		Application.LoadLevel(sceneName);
	}

	public static AsyncOperation LoadLevelAsync(string sceneName)
	{
		BeginLoad();
		return Application.LoadLevelAsync(sceneName);
	}

	private static LoadWatcher s_Watcher;

	private static void BeginLoad()
	{
		isLoadingLevel = true;
		if(s_Watcher == null)
		{
			GameObject go = new GameObject("LoadLevelUtility");
			Object.DontDestroyOnLoad(go);
			s_Watcher = go.AddComponent<LoadWatcher>();
		}
	}

	/// <summary>
	/// Lives across loads and clears isLoadingLevel once a level has loaded.
	/// </summary>
	private class LoadWatcher : MonoBehaviour
	{
		private void OnLevelWasLoaded(int level)
		{
			isLoadingLevel = false;
		}
	}
}
