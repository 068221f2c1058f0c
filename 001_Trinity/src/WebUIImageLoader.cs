/*
 * Downloads images in coroutines and keeps a static in-memory cache keyed by URL, where a null
 * entry marks a download in progress. Later requests for that URL poll until the entry is filled
 * or removed. Images can also be read from and written to persistent storage under an MD5-based
 * file name. Decoding is throttled per frame by a counter that Update resets. Every path ends by
 * invoking the callback, even with a null texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WebUIImageLoader : MonoBehaviour {
	static Dictionary<string, Texture2D> s_TextureCache = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Counts requests currently downloading, reading from disk or waiting on another request for
	/// the same URL.
	/// </summary>
	static public int LoadingCount = 0;
	protected int m_ImagesLoadedThisFrame;
	public bool m_CacheLocally = true;
	protected int m_MaxImagesToLoadPerFrame = 1;
	
	void Update() {
		m_ImagesLoadedThisFrame = 0;
	}

	
	public delegate void TextureLoadedDelegate(Texture2D tex, bool wasCached, string url);
	
	public void LoadImage(string url, TextureLoadedDelegate callback, bool cache = true) {
		StartCoroutine(_loadImage(url, callback, cache));
	}
	
	private IEnumerator _loadImage(string url, TextureLoadedDelegate callback, bool cache) {
		// The manager's device scale factor can switch memory caching off for all requests.
		if (!WebUIImageManager.ShouldCache()) {
			cache = false;
		}

		Texture2D texture = null;
		bool wasCached = false;
		
		// Check for custom protocol
		if (url.StartsWith("steam:")) {
			// A "steam:" URL carries the ID as its second colon-separated part. The result is
			// never cached and is reported as not cached.
			string[] urlParts = url.Split(new char[]{':'});

			ManagedSteam.SteamTypes.SteamID steamID;
			if(urlParts.Length > 1 && Steamworks.Utils.TryParseSteamID(urlParts[1], out steamID)) {
			 	texture = Steamworks.Utils.GetTextureFromSteamID(steamID, SteamworksAPI.Utils.ImageSize.MEDIUM);
			}
		} else if (s_TextureCache.ContainsKey(url)) {
			wasCached = true;
			if (null == s_TextureCache[url]) {
				++LoadingCount;
				while (s_TextureCache.ContainsKey(url) && null == s_TextureCache[url]) {
					yield return new WaitForSeconds(0.2f);
					// Having to wait means the image was not really cached yet, so the fade is not
					// skipped.
					wasCached = false;
				}
				--LoadingCount;
			}
			// The entry may have been removed after a failure, which leaves the texture null.
			if (s_TextureCache.ContainsKey(url)) {
				texture = s_TextureCache[url];
			}
		} else {
			// The file name is the URL's MD5 plus its extension.
			string localPath = Utilities.Md5Sum(url)+System.IO.Path.GetExtension(url);

			// Mark the texture as loading so anyone else who shows up later knows to wait.
			if (cache) {
				// Without this placeholder (cache false), concurrent requests for one URL each
				// download separately.
				s_TextureCache.Add(url, null);	
			}
			
			++LoadingCount;
			// Waits whole frames until fewer than the per-frame limit have been decoded; a limit
			// of 0 or less disables throttling.
			while (m_MaxImagesToLoadPerFrame > 0 && m_ImagesLoadedThisFrame >= m_MaxImagesToLoadPerFrame) {
				yield return null;
			}

			if (m_CacheLocally && Utilities.IsPersistent(localPath, "images")) {
				byte[] image = null;

				if (Utilities.TryLoadPersistent(localPath, out image, "images")) {
					texture = LoadImageIntoTexture(image);
					if (cache) {
						s_TextureCache[url] = texture;
					}
				} else {
					if (cache) {
						// The placeholder is removed on failure so waiters stop polling and later
						// requests retry.
						s_TextureCache.Remove(url);
					}
					Debug.LogWarning("_loadApiImage from local failed("+url+")");
				}
			} else {
				using (WWW download = new WWW(url)) {
					download.threadPriority = ThreadPriority.Low;
					
					yield return download;
					if (download.error == null) {
						texture = LoadImageIntoTexture(download.bytes);
						if (cache) {
							s_TextureCache[url] = texture;
						} 

						if(m_CacheLocally) {
							Utilities.SavePersistent(localPath, download.bytes, "images");
						}
					} else {
						if (cache) {
							s_TextureCache.Remove(url);
						}
			            Debug.LogWarning("_loadApiImage failed("+url+"):"+download.error);
					}
				}
			}
			--LoadingCount;
		}
		
		if (null != callback) {
			callback(texture, wasCached, url);
		}
	}

	private Texture2D LoadImageIntoTexture(byte[] bytes) {
		// Load our image into our new texture
		QuavaVo.Graphics.TextureImage textureImage = QuavaVo.Graphics.TextureImageFactory.LoadTexture(bytes);
		// Counts decodes for the per-frame throttle.
		m_ImagesLoadedThisFrame++;
		return textureImage.GetTexture2D();
	}
}
