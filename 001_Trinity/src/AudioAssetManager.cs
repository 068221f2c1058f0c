/*
 * A single AudioAssetManager maps audio entries by name and category bundle entries by category,
 * then gives clips to AudioSources on request. AssignSourceClip picks the current locale's clip,
 * or the default one when no locale matches. If that clip is null, a coroutine builds a
 * platform-specific bundle path from the category and its hash, downloads the bundle through
 * AssetBundleManager, and loads the clip. It stores the clip back on the entry before setting the
 * source. Awake must run first, since every lookup reads the dictionaries it fills.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AudioAssetManager : MonoBehaviour
{
	[System.Serializable]
	public class AudioAsset
	{
		public string name;
		public AudioClip clip;
		[HideInInspector]
		public string filename;
		public string category;
		public AudioFileByLanguage[] localized;
	}
	
	[System.Serializable]
	public class AudioFileByLanguage
	{
		public QuavaVo.Localization.Locale locale;
		public AudioClip clip;
		[HideInInspector]
		public string filename;
	}
	
	[System.Serializable]
	public class CategoryToBundle
	{
		public string category;
		
		public string bundleHashWeb;
		public string bundleHashAndroid;
		public string bundleHashIOS;
	}
	
	public AudioAsset[] m_AudioAssets;
	public CategoryToBundle[] m_CategoryBundles;
	
	protected Dictionary<string, AudioAsset> m_AudioAssetsByName = new Dictionary<string, AudioAsset>();
	protected Dictionary<string, CategoryToBundle> m_CategoryToBundle = new Dictionary<string, CategoryToBundle>();
	
	/// <summary>
	/// Holds the first instance to run Awake; later copies destroy themselves and never register.
	/// </summary>
	protected static AudioAssetManager sm_This = null;
	/// <summary>
	/// The single allowed instance.
	/// </summary>
	public static AudioAssetManager Instance {
		get {
			return sm_This;
		}
	}

	public void Awake()
	{
		//This is essential, otherwise we can not find or get our parent's scripts when this one becomes the only object that exists.
		transform.parent = null;
		if (null != sm_This)
		{
			DestroyImmediate(gameObject);
			return;
		}

		sm_This = this;
		
		// Keeps the manager across scene loads, so the dictionaries and any downloaded clips
		// stored on entries persist.
		DontDestroyOnLoad(this);
		
		foreach (AudioAsset asset in m_AudioAssets)
		{
			if ((null != asset) && !string.IsNullOrEmpty(asset.name))
			{
				try
				{
					// Dictionary.Add throws on a repeated key, so the first entry with a name wins
					// and later ones are only logged. Entries with a null or empty name are
					// skipped and can never be found by AssignSourceClip.
					m_AudioAssetsByName.Add(asset.name, asset);
				}
				catch
				{
					Debug.LogWarning("AudioAssetManager: Duplicate Audio Name!  All Audio Names Must Be Unique!  (" + asset.name + ")");
				}
			}
		}
		
		foreach (CategoryToBundle c2b in m_CategoryBundles)
		{
			if ((null != c2b) && !string.IsNullOrEmpty(c2b.category))
			{
				try
				{
					m_CategoryToBundle.Add(c2b.category, c2b);
				}
				catch
				{
					Debug.LogWarning("AudioAssetManager: Duplicate Category Name!  All Category Names Must Be Unique!  (" + c2b.category + ")");
				}
			}
		}
	}

	public void AssignSourceClip(AudioSource source, string name)
	{
		// Cleared first, so an unknown name or a pending download leaves the source silent rather
		// than playing its previous clip.
		source.clip = null;
		
		AudioAsset asset;
		if (m_AudioAssetsByName.TryGetValue(name, out asset))
		{
			AudioClip clip = asset.clip;
			AudioFileByLanguage localized = null;
			
			if ((null != asset.localized) && (asset.localized.Length > 0))
			{
				for (int i=0; i < asset.localized.Length; i++)
				{
					// The first matching locale wins. If that localized clip is null, the default
					// clip is not used as a fallback; the localized bundle is downloaded instead.
					if (LocalizationManager.CurrentLocale == asset.localized[i].locale)
					{
						localized = asset.localized[i];
						clip = asset.localized[i].clip;
						break;
					}
				}
			}
			
			if (null != clip)
			{
				source.clip = clip;
			}
			else
			{
				// The matched localized entry, or null, tells the coroutine which suffixed names
				// to use and where to store the loaded clip.
				StartCoroutine(GetBundleAndAssignClip(source, asset, localized));
			}
		}
	}
	
	private IEnumerator GetBundleAndAssignClip(AudioSource source, AudioAsset asset, AudioFileByLanguage localized)
	{
		string name = asset.name;
		string category = asset.category;
		
		if (null != localized)
		{
			// For example, asset "Intro" in category "Voice" becomes "Intro_" and "Voice_"
			// followed by the locale's enum name.
			name += "_" + localized.locale.ToString();
			category += "_" + localized.locale.ToString();
		}
		
		CategoryToBundle c2b;
		if (!m_CategoryToBundle.TryGetValue(category, out c2b))
		{
			// With no bundle entry for the category, the coroutine ends and the source keeps no
			// clip.
			yield break;
		}

		string pathPrefix;

		if (Application.isEditor)
		{
			pathPrefix = "file:///" + Application.dataPath;
		}
		else if (Application.platform == RuntimePlatform.Android ||
				 Application.platform == RuntimePlatform.IPhonePlayer ||
		         Application.isWebPlayer) 
		{
			pathPrefix = Utilities.GetCdnPath();
		}
		else
		{
			pathPrefix = Application.dataPath;
		}

		string pathBundleDirectory;
		if (Application.isEditor)
		{
			pathBundleDirectory = "/Bundles/Android/Audio/";
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			pathBundleDirectory = "/Android/Bundles/Audio/";
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			pathBundleDirectory = "/IOS/Bundles/Audio/";
		}
		else
		{
			pathBundleDirectory = "/Bundles/Audio/";
		}
		
		// For example, category "Voice" with hash "abc" gives "Voice_abc.unity3d". In an Android
		// player the full path is the CDN path plus "/Android/Bundles/Audio/Voice_abc.unity3d".
		string pathSuffix = category + "_" + GetBundleHash(c2b) + ".unity3d";
		
		string path = pathPrefix + pathBundleDirectory + pathSuffix;

		// The same path and version 0 are passed to the download and to the lookup that follows.
		yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(path, 0));
		AssetBundle bundle = AssetBundleManager.getAssetBundle(path, 0);
		
		if (null != bundle)
		{
			AudioClip clip = bundle.Load(name, typeof(AudioClip)) as AudioClip;
			
			if (null != localized)
			{
				// Storing the clip on the entry lets later AssignSourceClip calls set it directly,
				// with no new download.
				localized.clip = clip;
			}
			else
			{
				asset.clip = clip;
			}

			// The source may have been destroyed while the download was awaited.
			if (null != source)
			{
				source.clip = clip;
			}
		}
	}

	/// <summary>
	/// Overriding class(es) can use the hash to check if they need to download a new version.
	/// Example of a hash might be the creation date/time.
	/// </summary>
	/// <returns>The bundle hash value for the current platform.</returns>
	public static string GetBundleHash(CategoryToBundle c2b)
	{
			// iOS and web player builds read their own hash; the editor and other platforms
			// read the Android hash, matching the folder chosen for the download path.
			if (!Application.isEditor && Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return c2b.bundleHashIOS;
			}
			if (!Application.isEditor && Application.isWebPlayer)
			{
				return c2b.bundleHashWeb;
			}
			return c2b.bundleHashAndroid;
	}

	/// <summary>
	/// Overriding class(es) must be able to set the hash during runtime.
	/// </summary>
	public static void SetBundleHash(CategoryToBundle c2b, string newHash)
	{
			// Writes the same field that GetBundleHash reads on this platform, so the next bundle
			// path uses the new hash.
			if (!Application.isEditor && Application.platform == RuntimePlatform.IPhonePlayer)
			{
				c2b.bundleHashIOS = newHash;
				return;
			}
			if (!Application.isEditor && Application.isWebPlayer)
			{
				c2b.bundleHashWeb = newHash;
				return;
			}
			c2b.bundleHashAndroid = newHash;
    }
}
