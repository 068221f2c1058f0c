using ManagedSteam;

namespace SteamworksAPI
{
	/// <summary>
	/// The Steam user and Steam purchases.
	/// </summary>
	public class User
	{
		/// <summary>
		/// The logged-on user; null when Steam is not running.
		/// </summary>
		public SteamUser Me
		{
			get { return null == Steamworks.SteamInterface ? null : Steamworks.SteamInterface.User; }
		}

		/// <summary>
		/// A Steam purchase is opened by the game's server (iap/init), and Steam then asks the user
		/// to authorize it in the overlay.
		/// </summary>
		public void InitPayment(int optionID)
		{
			Messenger<int>.BroadcastToAllListeners("EndAPI:InitPurchase", ref optionID);
		}
	}
}
