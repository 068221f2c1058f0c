namespace Trinity.Ads
{
	// Base of the ad services (the Google one shows nothing in this build).
	public abstract class AdsService
	{
	}
}
