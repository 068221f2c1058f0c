using UnityEngine;

/// <summary>
/// Editor-set description of a ship. The bot flags decide which ships bots may pick in normal and
/// tutorial play.
/// </summary>
public class Ship : MonoBehaviour
{	
	public bool botsCanSelect;				// If True, bots can select this ship as one to play.
	public bool botsCanSelect_TutorialAllies;// if true, bots can select this ship while the player is playing in the tutorial mission and is on the team of the bot
	public bool botsCanSelect_TutorialEnemies;// if true, bots can select this ship while the player is playing in the tutorial mission and is on the opposite team of the bot

	public bool canBeVignette = false;		// If True, this ship can be used for vignettes
	public string shipFullName = string.Empty;		// The full name of this ship.
	public string shipShortName = string.Empty;		// The (maybe abbreviated) short name of this ship.
	public string botNamePrefix = string.Empty;		// The string to use for the beginning of any name given to a bot of this ship (probably something like this: Pilot-name)
	public bool AIShouldAimWhileFiring = true;
	public float uiScale = 1.0f;
	public UnityEngine.Vector3 uiOffset = UnityEngine.Vector3.zero;
}
