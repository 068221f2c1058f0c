/*
 * Loads a web image onto this object's SimpleSprite, or onto its renderer's material when no
 * sprite is present, then fades the sprite from a start color to an end color. Start picks the
 * requested pixel size from the platform overrides and scales it through WebUIImageManager, then
 * calls LoadImage. LoadImage rewrites the URL for resizing or transcoding and hands it to the
 * manager. If the renderer is not visible, loading waits for OnBecameVisible. ImageLoaded accepts
 * only the callback whose URL matches the latest request, and SetImage then applies the texture
 * and starts the FadeIn coroutine.
 */
using UnityEngine;
using System.Collections;

public class WebUIImage : MonoBehaviour {
	public enum ScaleType {
		Stretch,
		Fit,
	}

	[System.Serializable]
	public class DimensionSettings {
		public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
		public Vector2 Dimensions = new Vector2();
	}

	public string m_URL;
	public DimensionSettings[] m_PlatformOverrides;
	public Vector2 m_PixelDimensions = new Vector2();
	private int m_Quality = 80;
	public ScaleType m_ScaleType = ScaleType.Fit;
	public QuavaVoAPIImageHelpers.ImageFormat m_Format;
	public float m_FadeInSeconds = 1.0f;
	public EZAnimation.EASING_TYPE m_FadeType;
	public bool m_LoadWhenInvisible;
	public bool m_NoFadeIfCached = true;
	public bool m_CacheImage = true;
	public bool m_HasAlpha;

	private SimpleSprite m_Sprite;
	private Renderer m_Renderer;
	private string m_FinalURL;
	/// <summary>
	/// Set when a load was deferred because the renderer was invisible; OnBecameVisible retries the
	/// load, and a successful callback clears the flag.
	/// </summary>
	private bool m_LoadOnVisible;
	private bool m_Loading;

	private Color m_StartColor = Color.clear;
	private Color m_EndColor = Color.white;
	/// <summary>
	/// Fade progress from 0 to 1; any value below 1 means a FadeIn is running. SetEndColor and
	/// OnDisable use this to tell whether a fade is active.
	/// </summary>
	private float m_FadeTime = 1.0f;
	private EZAnimation.Interpolator m_EasingInterp;
	/// <summary>
	/// Only Hide sets this, and only while neither sprite nor renderer is cached, so a Hide call
	/// made before Awake is applied here.
	/// </summary>
	private bool m_HideAtStart;

	void Awake() {
		m_Renderer = this.renderer;
		m_Sprite = GetComponent<SimpleSprite>();

		if (null != m_Sprite) {
			m_Sprite.autocalculatePixelDimensions = false;
			if (m_HideAtStart) {
				m_Sprite.Hide(true);
			}
		}
		else if (null != m_Renderer) {
			if (m_HideAtStart) {
				m_Renderer.enabled = false;
			}
		}

		m_EasingInterp = EZAnimation.GetInterpolator(m_FadeType);
	}

	void OnDisable() {
		// Disabling stops coroutines, so a fade cut short would leave the sprite partly faded;
		// this snaps it to the end color instead.
		if (m_FadeTime < 1.0f) {
			if (null != m_Sprite) {
				m_Sprite.SetColor(m_EndColor);
			}

			m_FadeTime = 1.0f;
		}
	}

	void Start() {
		if (null != m_PlatformOverrides) {
			// The first entry matching the current platform wins; if none match, the inspector
			// dimensions are kept.
			for (int i = 0, iend = m_PlatformOverrides.Length; i < iend; ++i) {
				if (m_PlatformOverrides[i].Platform == PlatformExtraInfo.GetPlatform(true)) {
					m_PixelDimensions = m_PlatformOverrides[i].Dimensions;
					break;
				}
			}
		}

		WebUIImageManager.Scale(ref m_PixelDimensions);

		// If LoadImage already ran before Start, the sprite already has its start color, and
		// resetting it here could overwrite a texture that arrived meanwhile.
		if (null != m_Sprite && !m_Loading) {
			m_Sprite.SetColor(m_StartColor);
		}

		if (!string.IsNullOrEmpty(m_URL)) {
			LoadImage(m_URL);
		}
	}

	void OnBecameVisible() {
		if (m_LoadOnVisible) {
			LoadImage(m_URL);
		}
	}

	public void LoadImage(string url) {
		if (string.IsNullOrEmpty(url)) {
			return;
		}
		m_URL = url;

		if (null == m_Sprite && null == m_Renderer) {
			return;
		}

		// The URL is already stored in m_URL, so OnBecameVisible can reload it later.
		if (!this.renderer.isVisible && !m_LoadWhenInvisible) {
			m_LoadOnVisible = true;
			return;
		}

		if (null != QuavaVoAPI.m_GameInfo) {
			if (url.StartsWith(QuavaVoAPI.m_GameInfo.CdnPath) || url.StartsWith(QuavaVoAPI.m_GameInfo.SecureCdnPath)) {
				url = ProcessApiImage(url);
			}
		}

		if (url.Contains("graph.facebook.com")) {
			url = ProcessFacebookImage(url);
		}

		// This is the rewritten URL the loader will echo back; ImageLoaded compares against it to
		// drop stale results. Example: load A, then B before A returns; A's callback carries A ≠
		// m_FinalURL and is ignored.
		m_FinalURL = url;

		if (null != m_Sprite) {
			m_Sprite.SetColor(m_StartColor);
		}

		m_Loading = true;
		WebUIImageManager.LoadImage(url, ImageLoaded, m_CacheImage);
	}

	protected void ImageLoaded(Texture2D texture, bool wasCached, string url) {
		if (url != m_FinalURL) {
			return;
		}

		m_Loading = false;
		m_LoadOnVisible = false;

		// On a failed load the texture is null, so the sprite keeps its start color.
		if (null != texture) {
			SetImage(texture, wasCached);
		}
	}

	public void Hide(bool tf) {
		if (null != m_Sprite) {
			m_Sprite.Hide(tf);
		}
		else if (null != m_Renderer) {
			m_Renderer.enabled = !tf;
		}
		else {
			m_HideAtStart = tf;
		}
	}

	public Color StartColor {
		get {
			return m_StartColor;
		}
		set {
			SetStartColor(value);
		}
	}
	public void SetStartColor(Color c) {
		m_StartColor = c;
	}

	public Color EndColor {
		get {
			return m_EndColor;
		}
		set {
			SetEndColor(value);
		}
	}
	public void SetEndColor(Color c) {
		m_EndColor = c;

		// While a load or fade is pending, the new color is only stored; the fade or the applied
		// image uses it when it ends.
		if (!m_Loading && null != m_Sprite && m_FadeTime >= 1.0f) {
			m_Sprite.Color = c;
		}
	}

	private string ProcessApiImage(string url) {
		OverrideApiImageFormat();

		if (m_PixelDimensions.x > 0 || m_PixelDimensions.y > 0) {
			// Stretching is allowed when either side is 0 (an unconstrained side) or the scale
			// type is Fit. Example: 200×0 allows stretching, while 200×100 with Stretch does not.
			bool allowStretch = m_PixelDimensions.x == 0 || m_PixelDimensions.y == 0 || (m_ScaleType == ScaleType.Fit);
			url = QuavaVoAPIImageHelpers.ScaledImage(url, (int)m_PixelDimensions.x, (int)m_PixelDimensions.y, 0, 0, allowStretch, m_Format, m_Quality);
		}
		else if (m_Format != QuavaVoAPIImageHelpers.ImageFormat.PNG) {
			url = QuavaVoAPIImageHelpers.TranscodedImage(url, m_Format);
		}

		return url;
	}

	private string ProcessFacebookImage(string url) {
		if (m_PixelDimensions.x > 0) {
			// Appends with '?' or '&' as needed, e.g. a width of 50 turns ".../picture" into
			// ".../picture?width=50".
			url = url + (url.Contains("?") ? "&" : "?") + "width=" + m_PixelDimensions.x;
		}
		if (m_PixelDimensions.y > 0) {
			url = url + (url.Contains("?") ? "&" : "?") + "height=" + m_PixelDimensions.y;
		}
		return url;
	}

	private void SetImage(Texture2D texture, bool wasCached) {
		// A destroyed Unity object compares equal to null, so a callback arriving after
		// destruction does nothing.
		if (this == null) {
			return;
		}

		if (enabled && gameObject.activeInHierarchy)	{
			// Any fade already running is stopped before a new one starts, so two coroutines never
			// fight over the color.
			StopCoroutine("FadeIn");
		}

		if (null != m_Sprite) {
			m_Sprite.SetTexture(texture);
			m_Sprite.SetPixelDimensions(texture.width, texture.height);
			m_Sprite.SetLowerLeftPixel(0, texture.height-1);

			// A cached image skips the fade when m_NoFadeIfCached is set. Coroutines need an
			// enabled, active object, so otherwise the end color is applied at once.
			if (!m_NoFadeIfCached || !wasCached) {
				if (m_FadeInSeconds > 0 && enabled && gameObject.activeInHierarchy) {
					m_FadeTime = 0.0f;
					StartCoroutine("FadeIn");
					return;
				}
			}

			m_Sprite.SetColor(m_EndColor);
		}
		else if (null != m_Renderer && null != m_Renderer.material) {
			m_Renderer.material.mainTexture = texture;
		}
	}

	private IEnumerator FadeIn() {
		if (null == m_Sprite) {
			yield break;
		}

		while (m_FadeTime < 1.0f) {
			// A paused game would never advance deltaTime, so the loop exits and the color snaps
			// to the end.
			if (Time.timeScale == 0.0f) {
				break;
			}

			Color newColor;
			if (null == m_EasingInterp) {
				newColor = Color.Lerp(m_StartColor, m_EndColor, m_FadeTime);
			}
			else {
				newColor.a = m_EasingInterp(m_FadeTime, m_StartColor.a, m_EndColor.a, 1.0f);
				newColor.r = m_EasingInterp(m_FadeTime, m_StartColor.r, m_EndColor.r, 1.0f);
				newColor.g = m_EasingInterp(m_FadeTime, m_StartColor.g, m_EndColor.g, 1.0f);
				newColor.b = m_EasingInterp(m_FadeTime, m_StartColor.b, m_EndColor.b, 1.0f);
			}

			m_Sprite.SetColor(newColor);

			yield return null;

			// Example: with m_FadeInSeconds = 1 at 60 fps, each frame adds about 0.0167, so the
			// fade takes about 60 frames.
			m_FadeTime += Time.deltaTime / m_FadeInSeconds;
		}

		m_FadeTime = 1.0f;
		m_Sprite.SetColor(m_EndColor);
	}

	private void OverrideApiImageFormat() {
		TextureFormat format = WebUIImageManager.s_TextureFormat;

		// Alpha images need the alpha variant of the manager's format, e.g. DXT1 becomes DXT5.
		if (m_HasAlpha) {
			if (format == TextureFormat.DXT1)	{
				format = TextureFormat.DXT5;
			}
			else if (format == TextureFormat.PVRTC_RGB4) {
				format = TextureFormat.PVRTC_RGBA4;
			}
		}

		switch(format) {
			case TextureFormat.DXT1:
				m_Format = QuavaVoAPIImageHelpers.ImageFormat.DXT1;
				break;
			case TextureFormat.DXT5:
				m_Format = QuavaVoAPIImageHelpers.ImageFormat.DXT5;
				break;
			case TextureFormat.PVRTC_RGB4:
				m_Format = QuavaVoAPIImageHelpers.ImageFormat.PVRTC4;
				break;
			case TextureFormat.PVRTC_RGBA4:
				m_Format = QuavaVoAPIImageHelpers.ImageFormat.PVRTCA4;
				break;
			case TextureFormat.ETC_RGB4:
				// ETC has no alpha variant here, so m_Format is left as configured; other unlisted
				// formats also leave it unchanged.
				if (!m_HasAlpha) {
					m_Format = QuavaVoAPIImageHelpers.ImageFormat.ETC1;
				}
				break;
		}
	}
}
