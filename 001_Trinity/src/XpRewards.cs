using UnityEngine;

public class XpRewards {
	public static int XP_PER_MINUTE = 5;
	public static int MAX_MATCH_LENGTH = 10;
	
	public static int WIN_MATCH = 25;
	/// <summary>
	/// Example: 50 other XP becomes 100 after a win.
	/// </summary>
	public static float WIN_BOOST = 2f;	// winning also doubles other XP earned

	public static int PVP_BONUS = 25;
}
