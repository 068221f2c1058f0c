// IDs of the two playing teams: light (0) and dark (1).
public static class TeamManager
{
	public const int LightTeamID = 0;
	public const int DarkTeamID = 1;
}
