/*
 * Plain data component holding a perk's icon, option ID and flags.
 */
using UnityEngine;

public class Perk : MonoBehaviour
{
	public GameObject m_IconMicro = null;
	public bool m_ComingSoon = false;
    public int m_OptionID;
    public bool m_IsConsumable = false;
}
