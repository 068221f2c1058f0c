namespace SteamworksAPI
{
	/// <summary>
	/// Steam achievements.
	/// </summary>
	public class Stats
	{
		/// <summary>
		/// Unlocks the named achievement and stores it; does nothing without a logged-on user.
		/// </summary>
		public void SetAchievement(string name)
		{
			if (Steamworks.IsLoggedOn)
			{
				Steamworks.SteamInterface.Stats.SetAchievement(name);
				Steamworks.SteamInterface.Stats.StoreStats();
			}
		}
	}
}
