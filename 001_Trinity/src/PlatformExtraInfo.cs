/*
 * Holds the process-wide platform settings and answers platform queries for the rest of the game.
 * The first instance copies its inspector values into statics in Awake, persists across scenes and
 * detects the platform from the Android installer package; later instances destroy themselves.
 * GetPlatform resolves the answer in order: test platform when test mode applies, then any
 * override, then the detected platform. Most other queries build on GetPlatform.
 */
using UnityEngine;
using System;

using UDebug = UnityEngine.Debug;

public class PlatformExtraInfo : MonoBehaviour
{
	/// <summary>
	/// The numbers are stored as constants in prefabs, so existing values must not change.
	/// </summary>
	public enum Platform
	{
		UNKNOWN = -1,

		AUTO = 0,
		WEBPLAYER = 1,
		FACEBOOK = 2,
		KONGREGATE = 3,
		IOS = 4,
		ANDROID = 5,
		AMAZON_ANDROID = 6,
		EDITOR = 7,
		STANDALONE_OSX = 8,
		STANDALONE_WIN = 9,
		WEBPAGE = 12,
		FUHU = 13,
		NACL = 14,
		CONDUIT = 15,
		ZYNGA = 16,
		VK = 19,
		FACEBOOK_M = 20,
		OK = 21,
		STEAM = 22,
		WIIU = 23,
		XBOX_ONE = 24,
		OUYA = 25,
	}

	/// <summary>
	/// Decides whether m_TestPlatform is used; see IsTestMode.
	/// </summary>
	public enum TestModeOptions
	{
		DISABLED,
		ENABLED,
		ONLY_IN_EDITOR,
	}

	//Deprecated - kept as a string for compatibility, but use the cached value instead. Can be deleted probably once old prefabs are gone.
	public string m_BundleID = string.Empty;
	public string m_AppStoreUrl = string.Empty;
	
	public static string GetBundleID() { return s_BundleID; }
	public static string GetAppStoreUrl() { return s_AppStoreUrl; }

	/// <summary>
	/// Inspector values copied into the static fields below only by the first instance's Awake.
	/// </summary>
	public TestModeOptions m_TestMode;
	public bool m_SimulateOffline;
	public Platform m_PlatformOverride;
	public Platform m_TestPlatform = Platform.EDITOR;
	public string m_GooglePlayPublicKey = string.Empty;

	/// <summary>
	/// Set by the first Awake; any instance whose Awake runs after it destroys itself.
	/// </summary>
	private static bool s_Init = false;
	private static Platform s_Platform;
	private static Platform s_TestPlatform;
	private static Platform s_PlatformOverride;
	private static TestModeOptions s_TestMode;
	private static bool s_SimulateOffline;
	/// <summary>
	/// Lazily set on first call; IsIpad only ever sets it to false.
	/// </summary>
	private static bool? s_IsIpad = null;

	private static string s_BundleID = string.Empty;
	private static string s_AppStoreUrl = string.Empty;
	private static string s_GooglePlayPublicKey = string.Empty;

	public static string GetGooglePlayPublicKey() { return s_GooglePlayPublicKey; }

	public static bool IsTestMode()
	{
		// ENABLED applies everywhere, ONLY_IN_EDITOR only when running in the editor, DISABLED
		// never.
		return s_TestMode == TestModeOptions.ENABLED ||
				(Application.isEditor && s_TestMode == TestModeOptions.ONLY_IN_EDITOR);
	}

	//
	// NOTE: NEW PLATFORM TYPES HAVE TO BE ADDED TO THE ENUM
	// AT THE END, OTHERWISE CONSTANTS CODED IN PREFABS WILL BREAK
	//
	public static Platform GetPlatform(bool useTestMode=true)
	{
		// The static starts at 0 (AUTO), so a call before Awake triggers detection, though then
		// with an empty bundle ID.
		if(s_Platform == Platform.UNKNOWN || s_Platform == 0)
			SetPlatform();
		
		// Example: test mode ENABLED with test platform EDITOR returns EDITOR even if an override
		// is set; passing useTestMode false skips this.
		if(IsTestMode() && useTestMode && s_TestPlatform != PlatformExtraInfo.Platform.AUTO)
		{
			return s_TestPlatform;
		}

		// SetPlatformOverride never stores UNKNOWN or AUTO, so a nonzero value here is a real
		// platform.
		if(s_PlatformOverride != 0)
			return s_PlatformOverride;

		return s_Platform;
	}

	public static bool IsMobile(bool useTestMode=true)
	{
		Platform p = GetPlatform(useTestMode);
		return p == Platform.FACEBOOK_M || 
				p == Platform.AMAZON_ANDROID || 
				p == Platform.ANDROID || 
				p == Platform.IOS;
	}

	public static bool IsPlatform(bool useTestMode, params Platform[] platforms)
	{
		// Returns true if the resolved platform equals any listed one; a null or empty list gives
		// false.
		Platform platform = GetPlatform(useTestMode);

		if(platforms != null)
		{
			for(int i = 0, iMax = platforms.Length; i < iMax; ++i)
			{
				if(platforms[i] == platform)
				{
					return true;
				}
			}
		}

		return false;
	}

	void Awake ()
	{
		if (!s_Init)
		{
			// The first instance survives scene loads and owns the static settings.
			DontDestroyOnLoad(gameObject);
			s_Init = true;

			// Cache the important values because m_BundleID is deprecated, but kept
			// around so we don't need to update all the prefabs.
			s_BundleID = m_BundleID;
			s_AppStoreUrl = m_AppStoreUrl;

			s_TestMode = m_TestMode;
			s_TestPlatform = m_TestPlatform;
			s_SimulateOffline = m_SimulateOffline;
			s_GooglePlayPublicKey = m_GooglePlayPublicKey;

			// Override is applied before detection; GetPlatform still prefers the override over
			// the detected value.
			SetPlatformOverride(m_PlatformOverride);
			SetPlatform();
		}
		else
		{
			// Duplicates from later scenes are removed so the first instance stays the only one.
			DestroyImmediate(this.gameObject);
		}
	}

	public static void SetPlatformOverride(Platform platform, bool force = false)
	{
		// force reapplies an unchanged value, which still repopulates the supported languages.
		if (force || s_PlatformOverride != platform)
		{
			// UNKNOWN and AUTO are ignored, so an override set here cannot be cleared through this
			// method.
			if(platform != Platform.UNKNOWN && platform != Platform.AUTO)
			{
				UnityEngine.Debug.Log("Set Platform Override: " + s_PlatformOverride + " to " + platform);
				s_PlatformOverride = platform;

				// Repopulate the supported languages.
				LocalizationManager.PopulateSupportedLanguages(true);
			}
		}
	}
	
	public static void SetPlatformOverride(string platform, bool force = false)
	{
		try
		{
			// Case-insensitive, e.g. "steam" sets STEAM; an unknown name throws inside Parse and
			// is swallowed, leaving the override as it was.
			SetPlatformOverride((Platform)Enum.Parse(typeof(Platform), platform, true), force);
		}
		catch {}
	}

	public static bool IsInternetReachable()
	{
		// The simulate-offline flag reports no internet whatever the real reachability.
		if(s_SimulateOffline)
			return false;

		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	public static bool IsIpad()
	{
		// Always false here.
		if (!s_IsIpad.HasValue)
		{
			s_IsIpad = false;
		}

		return s_IsIpad.Value;
	}

	public static bool AllowPcPurchasing()
	{
		Platform platform = GetPlatform();
		// Only Steam disallows PC purchasing; every other platform allows it.
		return platform != Platform.STEAM;
	}

	public static bool IsStandaloneClient()
	{
		// Always false.
		return false;
	}

	private static void SetPlatform()
	{
		string installerPackageName = GetInstallerPackageName();
		
		// Only an installer package starting with "com.amazon" is treated as Amazon; everything
		// else, including an empty result, is Android.
		if(!string.IsNullOrEmpty(installerPackageName) && installerPackageName.StartsWith("com.amazon"))
		{
			s_Platform = Platform.AMAZON_ANDROID;
			return;
		}
		s_Platform = Platform.ANDROID;
	}
	
	private static string GetInstallerPackageName()
	{
		string installerPackageName = string.Empty;
		try
		{
			AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activityObject = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject packageManagerObject = activityObject.Call<AndroidJavaObject>("getPackageManager");
			
			// Asks the Android package manager which installer installed this bundle ID, so it
			// relies on Awake having cached s_BundleID.
			installerPackageName = packageManagerObject.Call<string>("getInstallerPackageName", s_BundleID);
		}
		catch (Exception ex)
		{
			// Any Java bridge failure is logged and leaves the result empty, which SetPlatform
			// treats as plain Android.
			UDebug.LogError ("Error getting installer package: " + ex.Message);
		}

		UDebug.Log("InstallerPackage: " + installerPackageName);
		return installerPackageName;
	}

	public static string GetPlatformAbbrev(Platform platform)
	{
		// Platforms without a case, such as EDITOR or WEBPLAYER, get an empty string.
		switch(platform)
		{
			case Platform.FACEBOOK:
				return "FB";
				
			case Platform.STEAM:
				return "ST";
				
			case Platform.KONGREGATE:
				return "KO";
				
			case Platform.AMAZON_ANDROID:
				return "AM";
				
			case Platform.ANDROID:
				return "AN";
				
			case Platform.IOS:
				return "IOS";

			case Platform.OK:
				return "OK";

			case Platform.VK:
				return "VK";
				
			case Platform.WIIU:
				return "WU";
				
			case Platform.XBOX_ONE:
				return "XO";
				
			default:
				return string.Empty;
		}
	}
}
