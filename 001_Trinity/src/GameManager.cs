// The team ID of things owned by no team (-1, as in CapturePoint and CollisionFilter).
public static class GameManager
{
	public const int NeutralTeamID = -1;
}
