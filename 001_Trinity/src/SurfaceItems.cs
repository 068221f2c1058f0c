/// <summary>
/// Holds two option IDs that Init chooses by platform, one set for VK and another for all other
/// platforms. On VK the half-off ID is -1.
/// </summary>
public static class SurfaceItems
{
	public static int s_BetaSeasonComboPack = 0;  // Beta Season 3
	public static int s_HalfOffDragonBucks = 0;

	private static bool s_Init = false;
	
	public static void Init()
	{
		if (s_Init)
		{
			return;
		}
		
		if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.VK)
		{
			InitForVK();
		}
		else
		{
			InitForDefault();
		}
	}
	
	private static void InitForDefault()
	{
		s_BetaSeasonComboPack = 4377;
		s_HalfOffDragonBucks = 4330;
	}
	
	private static void InitForVK()
	{
		s_BetaSeasonComboPack = 4417;
		s_HalfOffDragonBucks = -1;
	}
}
