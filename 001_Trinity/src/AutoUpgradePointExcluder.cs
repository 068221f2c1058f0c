/*
 * On Start, asks listeners of "IsAutoSpendUpgradePoints" whether upgrade points are auto-spent,
 * then deactivates or destroys this object when that answer equals m_ExcludeIfAutoUpgradeEnabled.
 */
using System;
using UnityEngine;

public class AutoUpgradePointExcluder : MonoBehaviour
{
	public bool m_DisableInsteadofDelete;

	private bool m_AutoUpgradeEnabled;

	public bool m_ExcludeIfAutoUpgradeEnabled = true;

	public AutoUpgradePointExcluder()
	{
	}

	private void Exclude()
	{
		if (m_DisableInsteadofDelete)
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void Start()
	{
		Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref m_AutoUpgradeEnabled);
		// With the default true, the object goes away when auto-spending is on; set false, it goes
		// away only when auto-spending is off.
		if (m_ExcludeIfAutoUpgradeEnabled == m_AutoUpgradeEnabled)
		{
			Exclude();
		}
	}
}
