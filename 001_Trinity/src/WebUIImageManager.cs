/*
 * Configures and serves web image loading for WebUIImage through static helpers. The first
 * instance to wake survives scene loads, and any later instances destroy themselves. Start creates
 * a persistent WebUIImageLoader host once, forces the texture format, and picks a scale factor for
 * the device closest to the screen resolution. Until Start has run, Scale is a no-op, ShouldCache
 * returns true, and LoadImage silently drops requests.
 */
using UnityEngine;

public class WebUIImageManager : MonoBehaviour {
	[System.Serializable]
	public class ScaleFactor {
		public Devices.Device Device;
		public float Scale = 1;
		/// <summary>
		/// When false, ShouldCache turns off the loader's in-memory cache for this device.
		/// </summary>
		public bool Cache = true;
	}
	public ScaleFactor[] m_ScaleFactors;
	public static TextureFormat s_TextureFormat = TextureFormat.DXT1;
	public Vector2 m_MinimumDimensions = new Vector2(32,32);
	public bool m_DebugMode = false;
	public bool m_CacheLocally = true;
	public Devices.Device m_DebugDevice;
	

	static bool s_Init = false;
	static WebUIImageLoader s_WebImageLoader;
	static ScaleFactor s_ScaleFactor;
	static Vector2 s_MinimumDimensions;
	
	void Awake() {
		if (!s_Init) {
			transform.parent = null;
			GameObject.DontDestroyOnLoad(gameObject);
			
			s_MinimumDimensions = m_MinimumDimensions;
			s_Init = true;
		} else {
			GameObject.DestroyImmediate(gameObject);
		}
	}

	void Start() {
		// Create a persistent host object for the WebUIImageLoader
		if (null == s_WebImageLoader) {
			GameObject host = new GameObject("WebUIImageLoader");
			GameObject.DontDestroyOnLoad(host);
			
			s_WebImageLoader = host.AddComponent<WebUIImageLoader>();
			if (m_CacheLocally) {
				// Disk caching stays on only if the cache reports that saving to disk is possible.
				m_CacheLocally = QuavaVoAPICache.CanSaveToDisk();
			}
			s_WebImageLoader.m_CacheLocally = m_CacheLocally;
		}
		
		SetTextureFormat();
		
		if (m_DebugMode) {
			SetScaleFactor(Devices.GetResolution(m_DebugDevice));
		} else {
			SetScaleFactor(Screen.currentResolution);
		}
	}
	
	public static void Scale(ref int input) {
		if (null == s_ScaleFactor || input <= 0) {
			return;
		}
		
		// Example: 100 with a scale of 1.5 becomes 150. Zero and negative inputs are left
		// unchanged.
		input = (int)Mathf.Round((float)input * s_ScaleFactor.Scale);
	}
	
	public static void Scale(ref Vector2 dimensions) {
		if (null == s_ScaleFactor) {
			return;
		}
		
		// Get rounded result, then floor to minimal (int) result, and then floor to
		// specified minimum value.
		if (dimensions.x > 0) {
			// The floor is the smaller of the minimum and the original, so small sizes are never
			// enlarged. Example: with a minimum of 32 and a scale of 0.25, 100 rounds to 25 and
			// becomes 32, while 20 at a scale of 0.5 gives 10 and stays 20.
			dimensions.x = Mathf.Max(Mathf.Min(s_MinimumDimensions.x, dimensions.x), (float)(int)Mathf.Round((float)dimensions.x * s_ScaleFactor.Scale));
		}

		if (dimensions.y > 0) {
			dimensions.y = Mathf.Max(Mathf.Min(s_MinimumDimensions.y, dimensions.y), (float)(int)Mathf.Round((float)dimensions.y * s_ScaleFactor.Scale));
		}
	}

	public static void LoadImage(string url, WebUIImageLoader.TextureLoadedDelegate callback, bool cache = true) {
		if (null == s_WebImageLoader) {
			return;
		}
        Debug.Log("Load web image: " + url);
		s_WebImageLoader.LoadImage(url, callback, cache);
	}
	
	public static bool ShouldCache() {
		if (null == s_ScaleFactor) {
			return true;
		}
		
		return s_ScaleFactor.Cache;
	}
	
	private void SetScaleFactor(Resolution resolution) {
		// The first entry matching the closest device is used. If none match, s_ScaleFactor keeps
		// its previous value, which starts as null.
		Devices.Device device = Devices.GetClosestDevice(resolution);
		
		if (m_ScaleFactors != null && m_ScaleFactors.Length > 0) {
			foreach (ScaleFactor factor in m_ScaleFactors) {
				if (factor.Device == device) {
					s_ScaleFactor = factor;
					break;
				}
			}
		}
	}
	
	private void SetTextureFormat() {
		// This overrides the DXT1 default, so WebUIImage's format override maps to ETC1 for images
		// without alpha.
		s_TextureFormat = TextureFormat.ETC_RGB4;
	}
}
