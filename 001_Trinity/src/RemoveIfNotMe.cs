/*
 * Hides this object's renderer when its parent Loadout belongs to a player node other than the
 * local one.
 */
using UnityEngine;

public class RemoveIfNotMe : MonoBehaviour
{
	private void Start()
	{
		if (null != base.renderer)
		{
			Loadout loadout = Utilities.GetComponentInParents<Loadout>(base.gameObject);
			if (null != loadout && loadout.GetOwnerPlayerNode() != null && !loadout.GetOwnerPlayerNode().m_IsMe)
			{
				base.renderer.enabled = false;
			}
		}
	}
}
