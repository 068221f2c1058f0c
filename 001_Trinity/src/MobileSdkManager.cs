using UnityEngine;
using System.Collections.Generic;

using Trinity.Ads.Google;

/// <summary>
/// Chooses the interstitial ad units for the running platform and iPad flag, and allows at most one
/// interstitial per 30 seconds.
/// </summary>
public class MobileSdkManager : MonoBehaviour
{
	#region Property classes

	[System.Serializable]
	public class AdUnitSettings
	{
		public PlatformExtraInfo.Platform Platform;
		public bool ForIpad;
		public string Tag = string.Empty;
		public string AdID = string.Empty;
	}

	#endregion

	public static MobileSdkManager Instance = null;

	#region Serialized properties

	public AdUnitSettings[] m_GoogleAdUnits;

	#endregion Serialized properties

	#region Private properties

	private GoogleAdsService _GoogleAds;
	/// <summary>
	/// MinValue makes the very first ShowInterstitial call pass the 30-second check.
	/// </summary>
	private System.DateTime _LastInterstitialShown = System.DateTime.MinValue;

	#endregion

	/// <summary>
	/// Called on the first frame this component is enabled.
	/// </summary>
	private void Start()
	{
        Instance = this;

		// Initialize ads
		if(m_GoogleAdUnits != null && m_GoogleAdUnits.Length > 0)
		{
			// Gather google ad units
			var banners = new List<GoogleBannerData>();
			var interstitials = new List<GoogleInterstitialData>();
			// A unit is kept only if it matches both the platform and the iPad flag. If none
			// match, _GoogleAds stays null and every ShowInterstitial call just runs its callback
			// at once.
			foreach(var adUnit in m_GoogleAdUnits)
			{
				// Check against platform
				if(adUnit.Platform != PlatformExtraInfo.GetPlatform(true) ||
					adUnit.ForIpad != PlatformExtraInfo.IsIpad())
				{
					continue;
				}

				// Add to interstitial
				interstitials.Add(new GoogleInterstitialData{ adUnitId = adUnit.AdID, tag = adUnit.Tag });
			}

			// Check counts
			if(interstitials.Count > 0) _GoogleAds = new GoogleAdsService(banners, interstitials, 0f, null);
		}

		// Show initial interstitial
		ShowStartupInterstitial();
	}

    /// <summary>
    /// Resuming tries the startup interstitial again, still under the 30-second limit.
    /// </summary>
    public void OnApplicationPause(bool didPause)
    {
        //we know the user has come from pausing the game if didPause is false
        if (!didPause)
        {
            ShowStartupInterstitial();
        }
    }

    public void ShowStartupInterstitial()
    {
        ShowInterstitial("sInt", 0.0f, null);
    }

    public void ShowGameplayInterstitial(System.Action callback)
    {
        ShowInterstitial("gInt", 5.0f, callback);
    }

    /// <summary>
    /// The time is stored before the ad is shown, so a show that fails still blocks the next one.
    /// Example: shown at 0s, a call at 20s is skipped and a call at 31s shows. A skipped call runs
    /// the callback right away.
    /// </summary>
    public void ShowInterstitial(string tag, float timeoutSeconds, System.Action callback)
    {
        //the user does not want to be bothered with ads often because it takes away from attention
        //the limit is 30 seconds between interstitials:
        var limitAds = (System.DateTime.UtcNow - _LastInterstitialShown).TotalSeconds > 30.0;

        // Only show if enough time has passed
        if(_GoogleAds != null && limitAds)
        {
            // Update time
            _LastInterstitialShown = System.DateTime.UtcNow;

            //check if a callback method needs to be added
            if (callback == null)
            {
                // The service always gets a non-null callback.
                callback = DummyCallback;
            }

            // Show interstitial
            _GoogleAds.ShowInterstitial(tag, timeoutSeconds, callback);

            Debug.Log("Show interstitial: " + tag);
        }
        else if (callback!=null)
        {
            callback();
        }
    }

    private void DummyCallback()
    {
    }
}
