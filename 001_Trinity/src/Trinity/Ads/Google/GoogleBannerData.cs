namespace Trinity.Ads.Google
{
	// One banner ad unit and the tag the game shows it by.
	public class GoogleBannerData
	{
		public string adUnitId;
		public string tag;
	}
}
