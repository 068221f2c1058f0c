// Team colours by team ID: neutral (-1), light (0), dark (1).
public class TeamColor
{
	public enum eType
	{
		Neutral = -1,
		Light = 0,
		Dark = 1,
	}
}
