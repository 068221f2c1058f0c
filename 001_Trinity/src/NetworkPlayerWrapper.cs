namespace uLink
{
	// A class box around a NetworkPlayer, so it can travel through Messenger refs and lists.
	public class NetworkPlayerWrapper
	{
		public NetworkPlayer np;

		public NetworkPlayerWrapper(ref NetworkPlayer player)
		{
			np = player;
		}
	}
}
