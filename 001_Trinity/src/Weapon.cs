/*
 * Holds inspector data for one weapon: its loadouts, a name, and settings for bot selection.
 */
using UnityEngine;


public class Weapon : MonoBehaviour
{
    /// <summary>
    /// Two loadout slots by default.
    /// </summary>
    public Loadout[] m_Loadouts = new Loadout[2];
    public string m_WeaponName;
	public bool botsCanSelect;
	public bool botsCanSelect_TutorialAllies;
	public bool botsCanSelect_TutorialEnemies;
	public string botNameSuffix = "";
}
