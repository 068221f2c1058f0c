using UnityEngine;
using System.Collections;
/// <summary>
/// UsesAssetBundle allows you to associate object references with assets stored in
/// an AssetBundle file.  When dependencies are listed in this script, running in the
/// Unity Editor will cause them to load without needing to load or find the AssetBundle.
/// </summary>
public class UsesAssetBundle : MonoBehaviour
{
	[System.Serializable]
	public class BundleBase
	{
		public bool isDependency;	// Set to true to have the asset bundle applier also process references on dependency objects
	}

	[System.Serializable]
	public class AssetIdentifier
	{
		public string file;			// The .unity3d file
		public string name;			// The asset name (object name, not extended name) that we are going to load out of the bundle
		public bool isSubAsset;		// True if the named asset is a sub-asset (only for single file meshes.  Ignore entirely for anything else)
	}
	
	/// <summary>
	/// The assets to connect to the skinned mesh bundle.
	/// Generally the mesh bundle will have one mesh asset and one or more material assets.
	/// </summary>
	[System.Serializable]
	public class SkinnedMeshBundle : BundleBase
	{
		public SkinnedMeshRenderer component;		// The component whose Mesh and Material need connecting to the asset bundle
		public AssetIdentifier meshAsset;			// The mesh
		public AssetIdentifier[] materialAssets;	// The materials
	}
	
	/// <summary>
	/// The assets to connect to the mesh filter bundle.
	/// </summary>
	[System.Serializable]
	public class MeshFilterBundle : BundleBase
	{
		public MeshFilter component;		// The component whose Mesh needs connecting to the asset bundle
		public AssetIdentifier meshAsset;			// The mesh
	}
	
	/// <summary>
	/// The assets to connect to the mesh renderer bundle.
	/// </summary>
	[System.Serializable]
	public class MeshRendererBundle : BundleBase
	{
		public MeshRenderer component;		// The component whose Materials need connecting to the asset bundle
		public AssetIdentifier[] materialAssets;	// The materials
	}
	
	/// <summary>
	/// The assets to connect to the audio source bundle.
	/// </summary>
	[System.Serializable]
	public class AudioSourceBundle : BundleBase
	{
		public AudioSource component;		// The component whose AudioClip needs connecting to the asset bundle
		public AssetIdentifier audioAsset;		// The audio clip
	}

	/// <summary>
	/// The assets to connect to the skin list bundle.
	/// 6 materials are generated per skin to support classic versions.
	/// First 3 are high res, second 3 are low res.
	/// </summary>
	[System.Serializable]
	public class SkinListBundle : BundleBase
	{
		public SkinList component;
		public AssetIdentifier[] materialAssets;
	}	
	
	/// <summary>
	/// The assets to connect to the change material bundle.
	/// one material are generated per team.
	/// </summary>
	[System.Serializable]
	public class ChangeMaterialBundle : BundleBase
	{
		public ChangeMaterialByTeam component;
		public AssetIdentifier[] materialAssets;
	}
	
	// The bundle that we're going to load from the network into the game.
	// Since this is only one bundle, it is advised that you save a reference to the
	// bundle and not embed it in scene objects so that it may be freed up when the scene changes.
	public string _bundleName;
		
	
	// The dependency list of assets that the good folks that set up the bundle ripped from the exporter
	public bool _referencesBroken;			// True if the references should be static. False (default) if they should dynamically connect to the AssetBundle file.
	public bool _refreshAutomatically = true;
	
	public string _bundleHashWeb = string.Empty;
	public string _bundleHashAndroid = string.Empty;
	public string _bundleHashIOS = string.Empty;
	
	public SkinnedMeshBundle[] _skinnedBundles = new SkinnedMeshBundle[0];
	public MeshFilterBundle[] _filterBundles = new MeshFilterBundle[0];
	public MeshRendererBundle[] _meshRenderBundles = new MeshRendererBundle[0];
	public AudioSourceBundle[] _audioSourceBundles = new AudioSourceBundle[0];
	public SkinListBundle[] _skinListBundles = new SkinListBundle[0];
	public ChangeMaterialBundle[] _changeMaterialBundles = new ChangeMaterialBundle[0];
	
	public LightmapBundle _lightmapBundle = new LightmapBundle();
	
	public GameObject[] _dependencies = new GameObject[0];
	
	[System.Serializable]
	public class LightmapBundle
	{
		public AssetIdentifier[] farAssets;
		public AssetIdentifier[] nearAssets;
	}
	
	[System.Serializable]
	public class LightmapAsset
	{
		public Texture2D far;
		public Texture2D near;
	}

	public LightmapAsset[] _lightmapDependencies = new LightmapAsset[0];
	public string _lightmapScene = string.Empty;

	void Start()
	{
		if (Application.isPlaying)
		{
			RestoreReferencesRuntime();
		}
	}
	
	/// <summary>
	/// Attempt to download the AssetBundle and copy the object references out of it into
	/// the slots that are listed on this class and its children.
	/// </summary>
	public void RestoreReferencesRuntime()
	{
		// Nothing is downloaded unless the references are marked broken. AssignAssetsFromBundle
		// clears the flag, so a later call does nothing.
		if (!_referencesBroken)
		{
			return;
		}

		StartCoroutine(DownloadAssetBundle());
	}
	
	public string GetAssetBundleDownloadPath()
	{
		string dlpath;
		
		if (Application.isEditor)
		{
			dlpath = "file:///" + Application.dataPath;
		}
		else if (Application.platform == RuntimePlatform.Android ||
				 Application.platform == RuntimePlatform.IPhonePlayer ||
		         Application.isWebPlayer)
		{
			dlpath = Utilities.GetCdnPath();
		}
		else
		{
			dlpath = Application.dataPath;
		}
		
		string platformPath;
		if (Application.isEditor)
		{
			// The editor reads from "/Bundles/Android/", while an Android device reads from
			// "/Android/Bundles/".
			platformPath = "/Bundles/" + "Android" + "/";
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			platformPath = "/Android/" + "Bundles/";
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			platformPath = "/IOS/" + "Bundles/";
		}
		else
		{
			platformPath = "/Bundles/";
		}
		
		// A bundle name "level" and hash "h1" give "level_h1.unity3d".
		string resPath = _bundleName + "_" + GetBundleHash() + ".unity3d";
		
		return dlpath + platformPath + resPath;
	}

	/// <summary>
	/// Overriding class(es) can use the hash to check if they need to download a new version.
	/// Example of a hash might be the creation date/time.
	/// </summary>
	/// <returns>The bundle hash value for the current platform.</returns>
	public string GetBundleHash()
	{
			// iOS and web player builds read their own hash; the editor and other platforms
			// read the Android hash, matching the folder chosen in GetAssetBundleDownloadPath.
			if (!Application.isEditor && Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return _bundleHashIOS;
			}
			if (!Application.isEditor && Application.isWebPlayer)
			{
				return _bundleHashWeb;
			}
			return _bundleHashAndroid;
	}

	/// <summary>
	/// Overriding class(es) must be able to set the hash during runtime.
	/// </summary>
	public void SetBundleHash( string newHash )
	{
			if (!Application.isEditor && Application.platform == RuntimePlatform.IPhonePlayer)
			{
				_bundleHashIOS = newHash;
				return;
			}
			if (!Application.isEditor && Application.isWebPlayer)
			{
				_bundleHashWeb = newHash;
				return;
			}
			_bundleHashAndroid = newHash;
    }

	/// <summary>
	/// Overriding class(es) can desiginate a download version for breaking old caches.
	/// </summary>
	/// <returns>The bundle download version.</returns>
	public int GetAssetBundleDownloadVersion()
	{
		return 0;
	}

	/// <summary>
	/// Downloads the asset bundle.  If we are using an overriding class to control
	/// the GetAssetBundleDownloadPath() or GetBundleHash() we may need to wait for
	/// some initialization before we do this.
	/// </summary>
	/// <returns>IEnumerator.</returns>
	protected IEnumerator DownloadAssetBundle()
	{
		//make sure we have a shader bundle
		if ((null != ShaderBundleLoader.Instance) && !ShaderBundleLoader.Instance.IsLoaded)
		{
			// Waits until the shader bundle has loaded before fetching this bundle. This is
			// skipped when no ShaderBundleLoader instance exists.
			yield return ShaderBundleLoader.Instance.StartCoroutine(ShaderBundleLoader.Instance.LoadShaderBundle());
		}
		
		string path = GetAssetBundleDownloadPath();
		int downloadVersion = GetAssetBundleDownloadVersion();
		
		// Uses a bundle that is already held for this path and version. It downloads only when
		// none is held, then asks again.
		AssetBundle bundle = AssetBundleManager.getAssetBundle(path, downloadVersion);
		
		if (null == bundle)
		{
			yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(path, downloadVersion));
			
			bundle = AssetBundleManager.getAssetBundle(path, downloadVersion);
		}
		
		// If the download fails, nothing is assigned and _referencesBroken stays true.
		if (null != bundle)
		{
			// Outside the editor, assignment goes in this order: the pointed-to prefab, then this
			// object's dependency entries, then its own entries. In the editor, only the entries
			// with isDependency false are assigned.
			if (!Application.isEditor)
			{
				PrefabPointer prefab = GetComponent<PrefabPointer>();
				// Skipped when the pointer refers back to this object, so the same entries are not
				// assigned twice.
				if ((null != prefab) && (prefab.m_Prefab != this))
				{
					if (null == prefab.m_Prefab)
					{
						Debug.Log("Prefab Pointer Missing Actual Prefab! " + name);
					}
					else
					{
						Debug.Log("Assigning Asset Bundle Assets To Prefab: " + prefab.m_Prefab.name);
						// Passing false assigns only the prefab's entries with isDependency false,
						// and clears that prefab's _referencesBroken.
						prefab.m_Prefab.GetComponent<UsesAssetBundle>().AssignAssetsFromBundle(bundle, false);
						Debug.Log("Prefab References Broken? " + GetComponent<PrefabPointer>().m_Prefab.GetComponent<UsesAssetBundle>()._referencesBroken);
					}
				}
				
				Debug.Log("Assigning Asset Bundle Assets To Dependencies: " + name);
				AssignAssetsFromBundle(bundle, true);
			}
			Debug.Log("Assigning Asset Bundle Assets To Self: " + name);
			AssignAssetsFromBundle(bundle, false);
			Debug.Log("Done Assigning Asset Bundle Assets");
		}
	}
	
	/// <summary>
	/// Assigns the assets from bundle.  Call this from an overriding class if you wish to take direct control
	/// of the bundle download process, but use this class's powerful bundle connector.
	/// </summary>
	/// <param name="assetBundle">The loaded asset bundle.</param>
	protected void AssignAssetsFromBundle( AssetBundle assetBundle, bool processingDependencies )
	{
		for ( int i = 0; i < _skinnedBundles.Length; i++ )
		{
			SkinnedMeshBundle skinnedBundle = _skinnedBundles[i];
			SkinnedMeshRenderer skinnedRenderer = skinnedBundle.component;
			

			if (skinnedBundle.isDependency != processingDependencies)
			{
				continue;
			}
			
			Mesh mesh = null;

			// An empty file name, or a load that returns null, keeps the mesh already on the
			// renderer.
			if (!string.IsNullOrEmpty(skinnedBundle.meshAsset.file))
			{
				mesh = LoadAssetFromBundle<Mesh>(assetBundle, skinnedBundle.meshAsset);
			}
			
			if (null != mesh)
			{
				skinnedRenderer.sharedMesh = mesh;
			}

			// The array is sized by the renderer's current material slots, not by materialAssets.
			// materialAssets must have at least that many entries, or indexing throws.
			Material[] mats = new Material[skinnedRenderer.sharedMaterials.Length];
			for (int materialIndex = 0;
			     materialIndex < skinnedRenderer.sharedMaterials.Length;
			     materialIndex++)
			{
				mats[materialIndex] = null;
				if (!string.IsNullOrEmpty(skinnedBundle.materialAssets[materialIndex].file))
				{
					mats[materialIndex] = LoadAssetFromBundle<Material>(assetBundle, skinnedBundle.materialAssets[materialIndex]);
				}
				
				// An empty file name or a failed load falls back to the material already in that
				// slot.
				if (null == mats[materialIndex])
				{
					mats[materialIndex] = skinnedRenderer.sharedMaterials[materialIndex];
				}
			}
			skinnedRenderer.sharedMaterials = mats;
		}
		
		for ( int i = 0; i < _filterBundles.Length; i++ )
		{
			MeshFilterBundle filterBundle = _filterBundles[i];
			MeshFilter filter = filterBundle.component;
			
			if (filterBundle.isDependency != processingDependencies)
			{
				continue;
			}
			
			Mesh mesh = null;
			
			if (!string.IsNullOrEmpty(filterBundle.meshAsset.file))
			{
				mesh = LoadAssetFromBundle<Mesh>(assetBundle, filterBundle.meshAsset);
			}
			
			if (null != mesh)
			{
				filter.sharedMesh = mesh;
			}			
		}
		
		for ( int i = 0; i < _meshRenderBundles.Length; i++ )
		{
			MeshRendererBundle renderBundle = _meshRenderBundles[i];
			MeshRenderer meshRenderer = renderBundle.component;
			

			if (renderBundle.isDependency != processingDependencies)
			{
				continue;
			}

			Material[] mats = new Material[meshRenderer.sharedMaterials.Length];
			for (int materialIndex = 0;
			     materialIndex < meshRenderer.sharedMaterials.Length;
			     materialIndex++)
			{
				mats[materialIndex] = null;
				if (!string.IsNullOrEmpty(renderBundle.materialAssets[materialIndex].file))
				{
					mats[materialIndex] = LoadAssetFromBundle<Material>(assetBundle, renderBundle.materialAssets[materialIndex]);
				}
				
				if (null == mats[materialIndex])
				{
					mats[materialIndex] = meshRenderer.sharedMaterials[materialIndex];
				}
			}
			meshRenderer.sharedMaterials = mats;			
		}
		
		for ( int i = 0; i < _audioSourceBundles.Length; i++ )
		{
			AudioSourceBundle audioBundle = _audioSourceBundles[i];
			AudioSource audioSource = audioBundle.component;
			

			if (audioBundle.isDependency != processingDependencies)
			{
				continue;
			}
			
			AudioClip audioClip = null;
			
			if (!string.IsNullOrEmpty(audioBundle.audioAsset.file))
			{
				audioClip = LoadAssetFromBundle<AudioClip>(assetBundle, audioBundle.audioAsset);
			}
			
			if (null != audioClip)
			{
				audioSource.clip = audioClip;
			}
		}

		for ( int index = 0; index < _skinListBundles.Length; index++ )
		{
			SkinListBundle skinListBundle = _skinListBundles[index];
			SkinList skinList = skinListBundle.component;
			

			if (skinListBundle.isDependency != processingDependencies)
			{
				continue;
			}

			// A skin list with no skins array is skipped.
			if (skinList.m_Skins == null)
			{
				continue;
			}
			
			//textures
			for (int skinIndex=0; skinIndex < skinList.m_Skins.Length; skinIndex++)
			{
				// Each skin takes six consecutive entries, so skin i uses indices 6i to 6i+5. For
				// example, skin 2 needs entries 12 to 17, which requires Length of at least 18.
				// The loop stops at the first skin without a full set.
				if (skinListBundle.materialAssets.Length <= skinIndex*6+5)
				{
					break;
				}
				
				// Unlike the other loops, an empty file name or a failed load assigns null here,
				// which replaces whatever the skin held before.
				Material texture = null;
				if (!string.IsNullOrEmpty(skinListBundle.materialAssets[skinIndex*6].file))
				{
					texture = LoadAssetFromBundle<Material>(assetBundle, skinListBundle.materialAssets[skinIndex*6]);
				}
				
				Material secondTexture = null;
				if (!string.IsNullOrEmpty(skinListBundle.materialAssets[skinIndex*6+1].file))
				{
					secondTexture = LoadAssetFromBundle<Material>(assetBundle, skinListBundle.materialAssets[skinIndex*6+1]);
				}
				
				Material thirdTexture = null;
				if (!string.IsNullOrEmpty(skinListBundle.materialAssets[skinIndex*6+2].file))
				{
					thirdTexture = LoadAssetFromBundle<Material>(assetBundle, skinListBundle.materialAssets[skinIndex*6+2]);
				}
				
				Material mobileTexture = null;
				if (!string.IsNullOrEmpty(skinListBundle.materialAssets[skinIndex*6+3].file))
				{
					mobileTexture = LoadAssetFromBundle<Material>(assetBundle, skinListBundle.materialAssets[skinIndex*6+3]);
				}
				
				Material mobileSecondTexture = null;
				if (!string.IsNullOrEmpty(skinListBundle.materialAssets[skinIndex*6+4].file))
				{
					mobileSecondTexture = LoadAssetFromBundle<Material>(assetBundle, skinListBundle.materialAssets[skinIndex*6+4]);
				}
				
				Material mobileThirdTexture = null;
				if (!string.IsNullOrEmpty(skinListBundle.materialAssets[skinIndex*6+5].file))
				{
					mobileThirdTexture = LoadAssetFromBundle<Material>(assetBundle, skinListBundle.materialAssets[skinIndex*6+5]);
				}

				//assign materials here
				skinList.m_Skins[skinIndex].m_Texture = texture;
				skinList.m_Skins[skinIndex].m_SecondTexture = secondTexture;
				skinList.m_Skins[skinIndex].m_ThirdTexture = thirdTexture;
				skinList.m_Skins[skinIndex].m_MobileTexture = mobileTexture;
				skinList.m_Skins[skinIndex].m_MobileSecondTexture = mobileSecondTexture;
				skinList.m_Skins[skinIndex].m_MobileThirdTexture = mobileThirdTexture;
			}
		}

		for ( int i = 0; i < _changeMaterialBundles.Length; i++ )
		{
			ChangeMaterialBundle cmBundle = _changeMaterialBundles[i];
			ChangeMaterialByTeam cmTeam = cmBundle.component;
			

			if (cmBundle.isDependency != processingDependencies)
			{
				continue;
			}

			// Same rule as the renderers: materialAssets needs an entry for every team material,
			// and an empty or failed entry keeps the existing material.
			Material[] mats = new Material[cmTeam.m_Materials.Length];
			for (int materialIndex = 0;
			     materialIndex < cmTeam.m_Materials.Length;
			     materialIndex++)
			{
				mats[materialIndex] = null;
				if (!string.IsNullOrEmpty(cmBundle.materialAssets[materialIndex].file))
				{
					mats[materialIndex] = LoadAssetFromBundle<Material>(assetBundle, cmBundle.materialAssets[materialIndex]);
				}
				
				if (null == mats[materialIndex])
				{
					mats[materialIndex] = cmTeam.m_Materials[materialIndex];
				}
			}
			cmTeam.m_Materials = mats;			
		}
		
		// Only assign lightmaps to processingDependencies==false, else we will double-load the lightmaps.
		if ((null != _lightmapBundle) && (null != _lightmapBundle.farAssets) && (_lightmapBundle.farAssets.Length > 0) && !processingDependencies)
		{
			LightmapBundle lmBundle = _lightmapBundle;
			// The lightmap count comes from farAssets alone, so nearAssets must be at least as
			// long.
			LightmapData[] lightmaps = new LightmapData[lmBundle.farAssets.Length];
			
			for (int lightmapIndex = 0;
			     lightmapIndex < lightmaps.Length;
			     lightmapIndex++)
			{
				lightmaps[lightmapIndex] = new LightmapData();
				
				if ((null != lmBundle.farAssets[lightmapIndex]) && !string.IsNullOrEmpty(lmBundle.farAssets[lightmapIndex].file))
				{
					lightmaps[lightmapIndex].lightmapFar = LoadAssetFromBundle<Texture2D>(assetBundle, lmBundle.farAssets[lightmapIndex]);
				}
				else
				{
					lightmaps[lightmapIndex].lightmapFar = null;
				}

				if ((null != lmBundle.nearAssets[lightmapIndex]) && !string.IsNullOrEmpty(lmBundle.nearAssets[lightmapIndex].file))
				{
					lightmaps[lightmapIndex].lightmapNear = LoadAssetFromBundle<Texture2D>(assetBundle, lmBundle.nearAssets[lightmapIndex]);
				}
				else
				{
					lightmaps[lightmapIndex].lightmapNear = null;
				}
			}
			
			// Replaces the whole scene lightmap array, not just the entries listed here.
			LightmapSettings.lightmaps = lightmaps;
		}
		
		// Cleared after either pass, so a later RestoreReferencesRuntime returns without
		// downloading.
		_referencesBroken = false;
	}
	
	/// <summary>
	/// The lookup key is the lowercased file name. For a sub-asset it is file + "_" + name, so file
	/// "Hero" with name "Body" is loaded as "hero_body".
	/// </summary>
	protected static Type LoadAssetFromBundle<Type>( AssetBundle assetBundle, AssetIdentifier id )
		where Type:Object
	{
		//NOTE: The Unity AssetPipeline concats the filename with the skin name or object name, but lowercases everything
		string lowercaseFile = id.file.ToLower();
		
		if (id.isSubAsset)
		{
			lowercaseFile += "_" + id.name.ToLower();
		}
		
		return assetBundle.Load(lowercaseFile, typeof(Type)) as Type;
	}
}
