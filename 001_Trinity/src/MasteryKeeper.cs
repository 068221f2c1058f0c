using UnityEngine;

/// <summary>
/// Shows a player's ship or weapon mastery level: only the icon whose index is the level stays visible.
/// </summary>
public class MasteryKeeper : MonoBehaviour
{
	public enum MasteryType
	{
		Ship,
		Weapon
	}

	public MasteryType m_MasteryType = MasteryType.Ship;
	public GameObject[] m_LevelIcons;

	protected GameObject m_ObjectToMonitor = null;

	void Start()
	{
		// A monitored object set before Start is read here. Without one, the icons keep their
		// authored state.
		UpdateFromMonitoredObject();
	}

	public void SetObjectToMonitor(GameObject objToMonitor)
	{
		m_ObjectToMonitor = objToMonitor;
		UpdateFromMonitoredObject();
	}

	public void SetFromPlayerNode(PlayerNode node)
	{
		if (null == node || null == node.Metrics)
		{
			return;
		}
		// Only the level for this keeper's MasteryType is read from the node's metrics.
		SetLevel((MasteryType.Weapon == m_MasteryType) ? node.Metrics.WeaponMasteryLevel : node.Metrics.ShipMasteryLevel);
	}

	protected void UpdateFromMonitoredObject()
	{
		if (null != m_ObjectToMonitor)
		{
			PlayerNode node = null;
			// The broadcast does not require a listener. A target that gives no node leaves node
			// null, and the icons stay unchanged.
			Messenger<PlayerNode>.Broadcast(m_ObjectToMonitor, "GetPlayerNode", ref node, true);
			SetFromPlayerNode(node);
		}
	}

	protected void SetLevel(int level)
	{
		if (null == m_LevelIcons)
		{
			return;
		}
		for (int i = 0; i < m_LevelIcons.Length; i++)
		{
			if (null != m_LevelIcons[i])
			{
				// Every icon but the one at index level is hidden. A level outside 0..Length-1
				// hides all of them.
				Utilities.HideParentAndChildrenButtonsSpritesAndText(m_LevelIcons[i], i != level);
			}
		}
	}
}
