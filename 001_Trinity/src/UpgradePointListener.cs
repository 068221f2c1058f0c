/*
 * Shifts this object by m_ActiveOffset while the local player has upgrade points left, and shifts
 * it back at zero points or when disabled.
 */
using UnityEngine;

public class UpgradePointListener : MonoBehaviour
{
	public Vector3 m_ActiveOffset;
	
	protected bool m_UsingOffset;
	
	private void OnEnable()
	{
		Messenger<int>.AddListener(this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
	}
	
	private void OnDisable()
	{
		Messenger<int>.RemoveListener(this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
		ActivateOffset(false);
	}
	
	
	private void OnPlayerUpgradePointsAltered(ref int points)
	{
		ActivateOffset(points > 0);
	}
	
	
	private void ActivateOffset(bool activate)
	{
		// The flag applies the shift once per state change, so repeated positive counts don't keep
		// moving the object.
		if(m_UsingOffset != activate)
		{
			if(activate)
			{
				transform.position += m_ActiveOffset;
			}
			else
			{
				transform.position -= m_ActiveOffset;
			}
			m_UsingOffset = activate;
		}
	}
}
