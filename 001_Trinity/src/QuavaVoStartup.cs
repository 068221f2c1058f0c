/*
 * Drives the startup loading screen: it waits for the user, the option data and the server
 * preloads, then either starts the tutorial scene or loads the preload scenes additively while
 * filling a progress bar. Events from the Messenger system (user options loaded, preload finished
 * or failed, player data responses, news panel) each set a flag and call Proceed, which returns
 * until every required flag is set and then picks exactly one outcome: an error message, the
 * tutorial or the scene load. LoadScenes splits the bar into fixed bands, runs its phases in
 * order, then tears down the loading panel and starts lazy loading. Static fields carry some state
 * across instances, so later instances skip work done once per application run.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class QuavaVoStartup : MonoBehaviour 
{
	public bool m_LoadGlobalSettingsRemotely = true;
	public bool m_CheckTutorial = true;
	public string[] m_ScenesToPreload;
	public string[] m_ScenesToLazyload;
	public GameObject[] _DeleteObjs;
	public bool m_WaitUntilLoadingCounterFinished = true;
	public string m_PreloadFailedMessageBoxName = string.Empty;
	public bool m_LoadAndroidOBB;
	public SpriteText m_loadingPercent;
	public UIProgressBar m_loadingBar;
	public GameObject m_loadingObject;
	public UIPanel m_loadingPanel;
	public SpriteText m_loadingStatusText;
	public string[] m_LoadingStatus;
	public WebUIImage m_LoadingImage;
	public SpriteText m_LoadingTipText;
	public float m_KeepLoadingPanelAfterPreload;
	
	public System.String m_TutorialSceneName = "Zone-Tutorial";
	public TutorialManager.Type m_TutorialType = TutorialManager.Type.BASIC;
	public bool m_AlwaysFirstPlay = false;
	public int m_TutorialAdventureAct = -1;
	public int m_TutorialAdventureStage = -1;
	public int m_TutorialAdventureDifficulty = -1;
	public int m_TutorialAdventureChallenge = -1;
	Dictionary<QuavaVoAPI.LoadType, string> m_PreloadErrors = new Dictionary<QuavaVoAPI.LoadType, string>();
	
	public bool m_DEBUG_ForceTutorial = false;
	
	public bool m_PreloadPlayerStats;
	public bool m_PreloadPlayerMatches;
	public bool m_PreloadPlayerAchievements;
	public bool m_PreloadNewsPanel;
	public bool m_WaitUntilWebUIImageQueueEmpty;
	public bool m_ReconcileAdventureRewards;
	private bool m_PlayerStatsPreloaded = false;
	private bool m_PlayerMatchesPreloaded = false;
	private bool m_PlayerAchievementsPreloaded = false;
	private bool m_NewsPanelPreloaded = false;
	
	
	#region Loadingcounter
	/// <summary>
	/// Shared by any code that calls the two static methods; LoadScenes waits for it to reach zero
	/// before ending the preload, and Start resets it.
	/// </summary>
	static int sm_LoadingCounter = 0;
	public static void IncrementLoadingCount()
	{
		sm_LoadingCounter++;
	}
	public static void DecrementLoadingCount()
	{
		sm_LoadingCounter--;
	}
	#endregion
	
	#region Preview Loading Handling Stuff
	
	/// <summary>
	/// With no preload scenes there is no preload event to wait for, so the preload is marked
	/// complete at once.
	/// </summary>
	void OnEnable()
	{
		if (m_ScenesToPreload.Length > 0)
		{
			Messenger.AddListener(gameObject, "EndAPI:PreloadComplete", OnPreloadComplete);
			Messenger<Dictionary<QuavaVoAPI.LoadType, string>>.AddListener(gameObject, "EndAPI:PreloadFailed", OnPreloadFailed);
		}
		else
			m_PreloadComplete = true;
		
		Messenger.AddListener(gameObject, "NewsPanelLoaded", OnNewsPanelLoaded);
		
		Messenger<string>.AddListener(gameObject, "PreSceneLoad", OnPreSceneLoad);
		Messenger<string>.AddListener(gameObject, "EndAPI:LoadGameInfoError", OnLoadGameInfoError);
		Messenger.AddListener(gameObject, "SteamLoginError", OnSteamLoginError);
		Messenger<string>.AddListener(gameObject, "EndAPI:CreateAccountError", OnCreateAccountError);
	}
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "NewsPanelLoaded", OnNewsPanelLoaded);
		Messenger<string>.RemoveListener(gameObject, "PreSceneLoad", OnPreSceneLoad);
		Messenger<string>.RemoveListener(gameObject, "EndAPI:LoadGameInfoError", OnLoadGameInfoError);
		Messenger.RemoveListener(gameObject, "SteamLoginError", OnSteamLoginError);
		Messenger<string>.RemoveListener(gameObject, "EndAPI:CreateAccountError", OnCreateAccountError);
	}
	
	
	Color m_cameraBgColor;
	public Camera m_BgCamera;
	/// <summary>
	/// Restores normal time, clears the shared counter and lowers background loading priority; the
	/// camera's color is saved here so RemoveLoadingPanel can restore it after showing black during
	/// loading.
	/// </summary>
	void Start()
	{
		Time.timeScale = 1.0f;
		
		sm_LoadingCounter = 0;
		
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		
		
		if (m_BgCamera != null)
		{
			m_cameraBgColor = m_BgCamera.backgroundColor;
			m_BgCamera.backgroundColor = Color.black;
		}
		
		m_UserLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", 
		                                        ref m_UserLoaded);
		
		// The handler waits for the options: they are requested once the local account arrives, so
		// their completion is when both the user and the missions the tutorial decision reads are there.
		// If the user is already loaded, the handler is called directly. The listener is added first
		// because the handler removes it.
		if (!m_UserLoaded || (m_UserLoaded && m_LoadGlobalSettingsRemotely))
		{
			Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnUserInfoLoaded);
			if (m_UserLoaded)
				OnUserInfoLoaded();
		}
		else if (!ShouldLoadTutorial())
			CheckPreloads();
		
		
		StartCoroutine(FinishStart());
		
	}
	
	/// <summary>
	/// m_Init is static, so only the first instance in a run calls Proceed directly; later
	/// instances call OnPreloadComplete themselves instead of waiting for the preload event.
	/// </summary>
	IEnumerator FinishStart()
	{	
		yield return StartCoroutine(DownloadOBB());
		
		if (!m_Init)
		{
			m_Init = true;
			Debug.Log("Loading first time");
			
			Proceed();
		}
		else if (m_ScenesToPreload.Length > 0)
		{
			OnPreloadComplete();
		}
	}
	
	
	
	static bool m_Init = false;
	
	/// <summary>
	/// For one platform it asks for extra local options in ru when the current locale differs. With
	/// metrics on, a user loaded and not the web player, completion is deferred to StartSession;
	/// otherwise the preload is marked complete here.
	/// </summary>
	private void OnPreloadComplete()
	{
		PlatformExtraInfo.Platform platform = PlatformExtraInfo.GetPlatform(true);
		if (platform == PlatformExtraInfo.Platform.VK && LocalizationManager.GetLocaleCode() != QuavaVo.Localization.Locale.ru)
		{
			string k = "requests,feedposts";
			QuavaVo.Localization.Locale vv = QuavaVo.Localization.Locale.ru;
			Messenger<string, QuavaVo.Localization.Locale>.BroadcastToAllListeners("EndAPI:LoadLocalOptions", ref k, ref vv);
		}
		
		
		if (platform == PlatformExtraInfo.Platform.STEAM)
		{
			Steamworks.ClientReady();
		}
		
		if (!Application.isWebPlayer && MetricsAPI.s_MetricsEnabled && m_UserLoaded)
		{
			StartSession();
		}
		else
		{
			m_PreloadComplete = true;
			SurfaceItems.Init();
			Proceed();
		}
	}
	
	
	
	/// <summary>
	/// Errors are stored before marking complete so Proceed takes its error branch; Dictionary.Add
	/// throws if a load type is already recorded.
	/// </summary>
	void OnPreloadFailed(ref Dictionary<QuavaVoAPI.LoadType, string> errors)
	{
		string msg = string.Empty;
		foreach (KeyValuePair<QuavaVoAPI.LoadType, string> kvp in errors)
		{
			m_PreloadErrors.Add(kvp.Key, kvp.Value);
			msg += kvp.Value +
				"; ";
		}
		m_PreloadComplete = true;
		Proceed();
	}
	
	void OnLoadingImageInfo(object response)
	{
		
		QuavaVoAPIModels.NewsList img = response as QuavaVoAPIModels.NewsList;
		if (img.success && img.NewsItems.Count > 0)
		{
			m_LoadingImage.LoadImage(img.NewsItems[0].Image);
		}
	}
	void OnLoadingTipInfo(object response)
	{
		
		QuavaVoAPIModels.NewsList tip = response as QuavaVoAPIModels.NewsList;
		if (tip.success && tip.NewsItems.Count > 0)
		{
			m_LoadingTipText.Text = tip.NewsItems[0].Body;
		}
	}
	
	
	/// <summary>
	/// Falls back to English text when localization is not ready, and appends the error in
	/// parentheses, e.g. "...try again. (:Timeout)".
	/// </summary>
	void ShowFailedMessage(string error)
	{
		string errorMsg = LocalizationManager.Translate("Error_Therewasanerrorconnectingtotheserver");
		if (!LocalizationManager.IsReady)
		{
			errorMsg = "There was an error connecting to the server. Please try again.";
		}
		JavaScriptCommunicator.DisplayError(string.Format("{0} ({1})", errorMsg, error), "ReloadPage");
	}
	
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Hooked up through Unity editor")]
	public void OnPreloadFailConfirm()
	{
		JavaScriptCommunicator.ReloadPage();
	}
	
	/// <summary>
	/// Removes its own listener so it runs once per instance. m_LoadedGlobalSettings is static, so
	/// the user's app settings are applied only once per run; m_AlwaysFirstPlay then forces a login
	/// count of 1 after any server value.
	/// </summary>
	void OnUserInfoLoaded()
	{
		Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnUserInfoLoaded);
		
		if (m_LoadGlobalSettingsRemotely && !m_LoadedGlobalSettings)
		{
			m_LoadedGlobalSettings = true;
			
			QuavaVoAPIModels.UserRecord record = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", 
				ref record);
			if (record != null)
			{
				GlobalSettings.Load(record.AppSettings);
				GlobalSettings.IsDev = record.IsDeveloper;
				GlobalSettings.IsAdmin = record.IsAdmin;
				GlobalSettings.PlayerLoginCount = record.NumOfLogins;
			}
			if (m_AlwaysFirstPlay)
				GlobalSettings.PlayerLoginCount = 1;
		}
		m_UserLoaded = true;
		
		// Player data preloads are only requested outside the tutorial, matching the wait in
		// Proceed, which skips them for the tutorial.
		if (!ShouldLoadTutorial())
			CheckPreloads();
		
		Proceed();
	}
	
	/// <summary>
	/// Polls for the local account ID; while it is not positive the method re-invokes itself with
	/// zero delay, so it retries on a later frame until the account exists.
	/// </summary>
	void StartSession()
	{
		long accountID = -1;
		Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref accountID);   
		
		
		if (accountID <= 0)
		{   
			//wait until the local user has been loaded and then start the session
			Invoke("StartSession", 0.0f);
			return;
		}
		
		
		m_PreloadComplete = true;
		SurfaceItems.Init();
		Proceed();
	}
	
	static bool m_LoadedGlobalSettings = false;
	bool m_LoadingPanelBroughtIn = false;
	bool m_PreloadComplete;
	bool m_ScenePreloadComplete;
	bool m_Loading;
	bool m_UserLoaded;
	bool m_RequestedTutorialLoad;
	static bool m_AdventureRewardsReconciled;
	/// <summary>
	/// Every event handler funnels here; it returns early until the preload is complete, no scene
	/// load is running, and the user is loaded. Once LoadScenes sets m_Loading, all later calls
	/// stop at the first check.
	/// </summary>
	void Proceed()
	{
		if (!m_PreloadComplete || m_Loading)
		{
			Debug.Log(string.Format("Preload:{0},Loading:{1}", m_PreloadComplete, m_Loading));
			return;
		}
		
		if (!m_UserLoaded)
			return;
		
		MissionManager.Init();
		
		
		bool isTutorial = ShouldLoadTutorial();
		// Outside the tutorial and with no errors, each enabled player data preload must have
		// answered; each response handler calls Proceed again.
		if ((!isTutorial)
		    && m_PreloadErrors.Count == 0
		    && 
		    ((m_PreloadPlayerStats && !m_PlayerStatsPreloaded) ||
             (m_PreloadPlayerMatches && !m_PlayerMatchesPreloaded) ||
             (m_PreloadPlayerAchievements && !m_PlayerAchievementsPreloaded)
		 ))
			return;
		
		Debug.Log(string.Format("Preload:{0},Loading:{1}", m_PreloadComplete, m_Loading));
		
		UpdateProgress(0.01f, true);
		if (m_PreloadErrors.Count > 0)
		{
			// Only the text before the first colon of each error containing one is shown, e.g.
			// "Timeout:details" and "Auth:denied" give ":Timeout:Auth"; errors without a colon are
			// skipped.
			string errorStr = string.Empty;
			foreach (string value in m_PreloadErrors.Values)
			{
				if (!value.Contains(":"))
					continue;
				
				string[] eSplit = value.Split(':');
				errorStr = errorStr + ":" + eSplit[0];
			}
			ShowFailedMessage(errorStr);
			return;
		}
		else if (isTutorial)
		{
			string[] externalScenes = null;
			// An adventure tutorial replaces the configured scene name and type with the adventure
			// map, loads the sub map as an extra scene, and applies the stage's option
			// prerequisites when the challenge parses.
			if (m_TutorialAdventureAct >= 0)
			{
				ChallengeBase challenge = null;
				string bid = string.Empty;
				if (ChallengeManager.Instance != null)
					ChallengeManager.Instance.ParseChallenges(QuavaVoAPIUtilities.GetStageOption(m_TutorialAdventureAct, m_TutorialAdventureStage),
					                                          m_TutorialAdventureChallenge, m_TutorialAdventureDifficulty,
					                                          out challenge, out bid);
				int[] prereqs = challenge != null ? challenge.GetOptionPrereqs(bid) : null;
				PanelActChallengeButton.SetGlobalAdventureSettings(m_TutorialAdventureAct, m_TutorialAdventureStage,
				                                                   m_TutorialAdventureDifficulty, m_TutorialAdventureChallenge, prereqs);
				m_TutorialSceneName = GlobalSettings.sAdventureMapName;
				externalScenes = new string[]{ GlobalSettings.sSubMapName };
				m_TutorialType = TutorialManager.Type.ADVENTURE;
			}
			
			MainMenuManager.m_HadPlayedBasicTutorial = false;
			MainMenuManager.m_FirstTimeThisSession = false;
			
			TutorialManager.SetTutorialActive(true, m_TutorialType);
			// Flag read by OnPreSceneLoad to report the tutorial scene load once.
			m_RequestedTutorialLoad = true;
			float delayLevelChange = 0.0f;
			SceneLoadHelper.LoadCallbackDelegate tutorialLoadCallback = LoadProgressUpdate;
			Messenger<string, string[], float, SceneLoadHelper.LoadCallbackDelegate>.BroadcastToAllListeners("LoadGameScene", 
				ref m_TutorialSceneName, ref externalScenes, 
				ref delayLevelChange,
				ref tutorialLoadCallback);
			
			return;
		}
		
		if (m_ScenesToPreload.Length > 0)
		{
			// The preload listeners are dropped here, not in OnDisable, because after this point
			// the scene load has begun and further preload events must not re-enter.
			Messenger.RemoveListener(gameObject, "EndAPI:PreloadComplete", OnPreloadComplete);
			Messenger<Dictionary<QuavaVoAPI.LoadType, string>>.RemoveListener(gameObject, "EndAPI:PreloadFailed", OnPreloadFailed);
			
			StartCoroutine(LoadScenes(m_ScenesToPreload, true));
		}
	}
	
	/// <summary>
	/// Forced on by the debug flag, off when the check is off or the player is past the first
	/// mission. For an adventure stage, the tutorial runs until the star for the configured
	/// difficulty and challenge is earned; otherwise until the player has either tutorial option.
	/// </summary>
	bool ShouldLoadTutorial()
	{
		if (m_DEBUG_ForceTutorial)
			return true;
		
		if (m_CheckTutorial)
		{
			if (!MissionManager.IsFirstMission())
				return false;
			
			if (m_TutorialAdventureAct >= 0)
			{
				bool alreadyGotStar = false;
				QuavaVoAPIModels.Option opt = QuavaVoAPIUtilities.GetStageOption(m_TutorialAdventureAct, m_TutorialAdventureStage);
				if (opt != null)
				{
					QuavaVoAPIModels.UserOption stageUserOpt = opt.GetSiblingValues(opt.OptionID);
					
					StageProgress spr = stageUserOpt != null ? stageUserOpt.DeserializeData<StageProgress>() : null;
					if (spr != null)
						alreadyGotStar = spr.Star(m_TutorialAdventureDifficulty, m_TutorialAdventureChallenge);
				}
				
				return !alreadyGotStar;
			}
			else
				return !PlayerHasPlayedTutorial();
		}
		
		return false;
	}
	
	/// <summary>
	/// Progress bands: 0.01 base, up to 0.24 for the primary bundle or streaming, up to 0.69 across
	/// the scenes, 0.7 to 0.9 for images, and 0.9 to 1.0 for the loading counter.
	/// </summary>
	IEnumerator LoadScenes(string[] scenes, bool isPreload = false)
	{
		m_Loading = true;
		Queue queue = new Queue(scenes);
		int scenesToLoad = scenes.Length;
		int scenesLoaded = 0;
		
		UpdateProgress(0.01f, isPreload);
		while (queue.Count > 0)
		{
			yield return null;
			
			// The scene is only peeked; it leaves the queue once its additive load finishes, so a
			// scene that cannot be loaded yet is retried each frame.
			string curScene = (string)queue.Peek();
			if(SceneBundleManager.Instance != null && SceneBundleManager.Instance.m_UsingPrimarySceneBundle && !SceneBundleManager.Instance.PrimarySceneLoaded)
			{
				SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine("primary"));
				
				while (SceneBundleManager.Instance.PreloadSceneInProgress)
				{
					float progress = AssetBundleManager.IsAnythingDownloading() ? AssetBundleManager.GetAverageDownloadProgress() : 0.0f;
					if(ShaderBundleLoader.Instance != null && ShaderBundleLoader.Instance.IsLoading)
					{
						progress = 0.0f;
					}
					// Bundle download maps to 0.01 to 0.25; while shaders are loading the bar
					// stays at 0.01.
					float displayProgress = progress * 0.24f;
					
					displayProgress += 0.01f;
					UpdateProgress(displayProgress, isPreload);
					yield return null;
				}
			}
			
			if (Application.CanStreamedLevelBeLoaded(curScene))
			{
				AsyncOperation task = Application.LoadLevelAdditiveAsync(curScene);
				while (!task.isDone)
				{
					if (!m_ScenePreloadComplete)
					{	
						// With 2 scenes, 1 loaded and the task at 0.5: (0.225 + 0.24) / 2 =
						// 0.2325, plus 0.5 * 0.69 = 0.345, plus 0.01 gives 0.5875, shown as 59%.
						// The lazy pass skips this because m_ScenePreloadComplete is already set.
						float displayProgress = (task.progress * 0.45f + 0.24f) / scenesToLoad;	
						displayProgress += ((float)scenesLoaded / (float)scenesToLoad) * 0.69f;
						displayProgress += 0.01f;
						UpdateProgress(displayProgress, isPreload);
					}
					yield return null;
				}
				queue.Dequeue();
				++scenesLoaded;
			}
			else
			{
				float progress = Application.GetStreamProgressForLevel(curScene);
				float displayProgress = (progress * 0.24f) / scenesToLoad;
				displayProgress += ((float)scenesLoaded / (float)scenesToLoad) * 0.69f;
				displayProgress += 0.01f;
				UpdateProgress(displayProgress, isPreload);
			}
		}
		if (!ShouldLoadTutorial())
		{
			while (m_PreloadNewsPanel && !m_NewsPanelPreloaded)
			{
				yield return new WaitForSeconds(0.05f);
			}
		}
		
		UpdateProgress(0.7f, isPreload);
		
		if (m_WaitUntilWebUIImageQueueEmpty)
		{
			int maxImageCount = WebUIImageLoader.LoadingCount;
			float minProgress = 0;
			while (WebUIImageLoader.LoadingCount > 0)
			{
				yield return null;
				maxImageCount = Mathf.Max(WebUIImageLoader.LoadingCount, maxImageCount);
				// The peak count is the denominator, and minProgress stops the bar moving
				// backwards: with a peak of 4 and 2 left it reads 0.5; if a new image raises the
				// peak to 5 with 5 loading, the raw 0 is held at 0.5.
				float progress = (float)(maxImageCount - WebUIImageLoader.LoadingCount) / (float)maxImageCount;
				progress = Mathf.Max(minProgress, progress);
				minProgress = progress;
				float displayProgress = (progress * 0.2f) + 0.45f + 0.24f + 0.01f;
				UpdateProgress(displayProgress, isPreload);
			}
		}
		UpdateProgress(0.9f, isPreload);
		
		
		if (m_WaitUntilLoadingCounterFinished)
		{
			int maxLoadingCount = sm_LoadingCounter;
			float minProgress = 0;
			while (sm_LoadingCounter > 0)
			{
				yield return null;
				maxLoadingCount = Mathf.Max(sm_LoadingCounter, maxLoadingCount);
				float progress = (float)(maxLoadingCount - sm_LoadingCounter) / (float)maxLoadingCount;
				progress = Mathf.Max(minProgress, progress);
				minProgress = progress;
				// Maps the counter's progress to 0.9 to 1.0, using the same peak and no-backwards
				// rule as the image wait.
				float displayProgress = (progress * 0.1f) + 0.2f + 0.45f + 0.24f + 0.01f;
				UpdateProgress(displayProgress, isPreload);
			}
		}
		
		
		// Runs once per instance: the first preload pass reconciles adventure rewards once per run
		// (static flag), notifies the page, removes the panel now or after the configured delay,
		// and starts the lazy scenes as a non-preload pass.
		if (isPreload && !m_ScenePreloadComplete)
		{
			if(m_ReconcileAdventureRewards && !m_AdventureRewardsReconciled)
			{
				Messenger.BroadcastToAllListeners("EndAPI:ReconcileAdventureRewards");
				m_AdventureRewardsReconciled = true;
			}
			JavaScriptCommunicator.OnPreloadComplete();
			m_ScenePreloadComplete = true;
			if (m_KeepLoadingPanelAfterPreload > 0.0f)
			{
				UpdateProgress(1.0f, true);
				Invoke("RemoveLoadingPanel", m_KeepLoadingPanelAfterPreload);
			}
			else
			{
				RemoveLoadingPanel();
			}
			
			if (m_ScenesToLazyload.Length > 0)
				StartCoroutine(LoadScenes(m_ScenesToLazyload));
		}
	}
	/// <summary>
	/// A negative progress hides the bar and panel; the listed objects are destroyed and the saved
	/// camera color returns.
	/// </summary>
	void RemoveLoadingPanel()
	{
		
		UpdateProgress(-1, true);
		foreach (GameObject go in _DeleteObjs)
		{
			GameObject.Destroy(go);
		}
		
		
		if (m_BgCamera != null)
			m_BgCamera.backgroundColor = m_cameraBgColor;
		
	}
	
	/// <summary>
	/// The isPreload argument is not read. A negative value hides every loading element and
	/// returns; any other value shows them and writes the percentage, rounded by "N0", so 0.5875
	/// shows "59%".
	/// </summary>
	void UpdateProgress(float progress, bool isPreload)
	{
		if (progress < 0.0f)
		{
			if (m_LoadProgressBar != null)
				m_LoadProgressBar.gameObject.SetActive(false);
			
			if (m_loadingPanel != null
			    && m_LoadingPanelBroughtIn)
			{
				m_loadingPanel.Dismiss();
				m_LoadingPanelBroughtIn = false;
			}
			if (m_loadingObject != null && m_loadingObject.activeSelf)
				m_loadingObject.SetActive(false);
			return;
		}
		
		string progressStr = (progress * 100.0f).ToString("N0") + "%";
		
		if (m_LoadProgressBar != null)
		{
			if (!m_LoadProgressBar.gameObject.activeSelf)
				m_LoadProgressBar.gameObject.SetActive(true);
			
			m_LoadProgressBar.Text = progressStr;
			m_LoadProgressBar.Value = progress;
		}
		
		
		if (m_loadingPanel != null
		    && !m_LoadingPanelBroughtIn)
		{
			m_loadingPanel.BringIn();
			m_LoadingPanelBroughtIn = true;
		}
		if (m_loadingObject != null && !m_loadingObject.activeSelf)
			m_loadingObject.SetActive(true);
		if (m_loadingPercent != null)
		{	
			m_loadingPercent.Text = progressStr;
		}
		if (m_loadingBar != null)
		{
			m_loadingBar.Value = progress;
		}
		if (m_loadingStatusText != null && m_LoadingStatus != null && m_LoadingStatus.Length > 0)
		{
			if (progress < 0.0f)
			{
				m_loadingStatusText.gameObject.SetActive(false);
				
			}
			else
			{
				// One status string per tenth of progress, capped at the last entry: 0.37 picks
				// index 3, and 1.0 picks index 10 clamped to the array end. Empty entries leave
				// the previous text.
				int statusIndex = Mathf.Min(
					Mathf.FloorToInt(progress * 10.0f),
					m_LoadingStatus.Length - 1);
				if (m_LoadingStatus.Length > statusIndex && !string.IsNullOrEmpty(m_LoadingStatus[statusIndex]))
					m_loadingStatusText.Text = m_LoadingStatus[statusIndex];
			}
		}
	}
	
	bool PlayerHasPlayedTutorial()
	{
		return QuavaVoAPIUtilities.GetHasOption(172) || QuavaVoAPIUtilities.GetHasOption(94);
	}
	
	
	public UIProgressBar m_LoadProgressBar;
	void LoadProgressUpdate(float progress, bool complete)
	{
		UpdateProgress(progress, true);
	}
	
	
	/// <summary>
	/// Each enabled request is sent with account ID -1 and a callback that sets its flag and calls
	/// Proceed; the shared delegate variable is reassigned before each broadcast.
	/// </summary>
	void CheckPreloads()
	{
		long accountID = -1;
		QuavaVoAPIModels.ResponseDelegate del;
		
		if (m_PreloadPlayerStats)
		{
			del = OnLoadDragonPlayerStats;
			Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonPlayerStats",
			                                                                            ref accountID, ref del);
		}
		
		if (m_PreloadPlayerMatches)
		{
			del = OnLoadDragonPlayerMatches;
			Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonPlayerMatches",
			                                                                            ref accountID, ref del);
		}
		if (m_PreloadPlayerAchievements)
		{
			del = OnLoadDragonPlayerAchievements;
			Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonPlayerAchievements",
			                                                                            ref accountID, ref del);
		}
	}
	void OnLoadDragonPlayerStats(object objResponse)
	{
		m_PlayerStatsPreloaded = true;
		Proceed();
	}
	void OnLoadDragonPlayerMatches(object objResponse)
	{
		m_PlayerMatchesPreloaded = true;
		Proceed();
	}
	void OnLoadDragonPlayerAchievements(object objResponse)
	{
		m_PlayerAchievementsPreloaded = true;
		Proceed();
	}
	/// <summary>
	/// Only sets the flag; LoadScenes polls it every 0.05 seconds outside the tutorial.
	/// </summary>
	void OnNewsPanelLoaded()
	{	
		m_NewsPanelPreloaded = true;
	}
	
	
	/// <summary>
	/// Notifies the page once, when the requested tutorial scene is about to load, and clears the
	/// flag so later loads of the same scene do not repeat it.
	/// </summary>
	void OnPreSceneLoad(ref string sceneName)
	{
      if (m_RequestedTutorialLoad &&
             sceneName == m_TutorialSceneName)
      {
         m_RequestedTutorialLoad = false;
         JavaScriptCommunicator.OnTutorialPreloadComplete();
      }   
	}
	
	#region Events
	
	void OnLoadGameInfoError(ref string error)
	{	
		ShowFailedMessage(error);
	}
	
	void OnSteamLoginError()
	{
		ShowFailedMessage("(Steam Error)");
	}
	
	
	void OnCreateAccountError(ref string error)
	{
		ShowFailedMessage(error);
	}
	
	#endregion
	
	
	/// <summary>
	/// Yields one frame and then ends, so FinishStart continues a frame after Start.
	/// </summary>
	IEnumerator DownloadOBB()
	{
		yield return null;
		
		if (!m_LoadAndroidOBB)
			yield break;
	}
	
	#endregion
}
