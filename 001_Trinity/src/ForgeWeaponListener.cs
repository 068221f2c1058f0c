/*
 * Waits a frame, asks for the index of ForgeManager.ActiveWeaponID, then activates only that entry
 * of m_ForgeWeapons; an unanswered index of -1 deactivates them all.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ForgeWeaponListener : MonoBehaviour
{
	public GameObject[] m_ForgeWeapons;

	private IEnumerator Start()
	{
		yield return null; // wait a frame for messages to have processed
		int weaponIndex = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref ForgeManager.ActiveWeaponID, ref weaponIndex);
		for (int iWeap = 0; iWeap < m_ForgeWeapons.Length; iWeap++)
		{
			if (null == m_ForgeWeapons[iWeap]) { continue; }
			m_ForgeWeapons[iWeap].SetActive(iWeap == weaponIndex);
		}
	}
}
