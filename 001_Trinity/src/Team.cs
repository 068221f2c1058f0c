// Team values that are not a playing team: no team at all, and neutral (-1).
public enum Team
{
	NONE = -2,
	TEAM_NEUTRAL = -1,
}
