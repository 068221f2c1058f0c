/*
 * Implements the ads service as no-ops: the constructor ignores its banner, interstitial,
 * refresh-interval and tracking arguments, and the banner and disable calls do nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Trinity.Ads.Google
{
	public class GoogleAdsService : AdsService
	{
        public GoogleAdsService(List<GoogleBannerData> banners, List<GoogleInterstitialData> interstitials, float bannerRefreshIntervalSeconds, string installTrackingID)
		{
			
		}
		
		public void ShowInterstitial(string tag, float timeoutSeconds, Action callback)
		{
			// The callback runs at once, with no ad shown and no timeout applied.
			callback();
		}
		
		public void ShowBanner(string tag)
		{
		}
		
		public void RefreshBanner(string tag)
		{
		}
		
		public void HideBanners()
		{
		}
		
		public void DisableAds()
		{
		}
	}
}
