namespace Trinity.Ads.Google
{
	// One interstitial ad unit and the tag the game shows it by.
	public class GoogleInterstitialData
	{
		public string adUnitId;
		public string tag;
	}
}
