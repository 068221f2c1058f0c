/*
 * Scales this object uniformly to the collider bounds of the ship it follows, taken from
 * FollowShip first, else from FollowXY.
 */
using UnityEngine;

public class ScaleToShipSize : MonoBehaviour
{
	protected FollowShip m_FollowShip;

	protected FollowXY m_FollowXY;

	protected GameObject m_ship;

	protected Collider m_Collider;

	public float BoundingBoxScaler = 16.4f;

	private void Awake()
	{
		m_FollowShip = GetComponent<FollowShip>();
		m_FollowXY = GetComponent<FollowXY>();
	}

	public void Update()
	{
		if (!(null == m_FollowShip) || !(null == m_FollowXY))
		{
			m_ship = null;
			if (null != m_FollowShip)
			{
				m_ship = m_FollowShip.m_FollowObject;
				m_Collider = (null != m_ship) ? m_ship.collider : null;
			}
			else if (null != m_FollowXY && null != m_FollowXY.m_FollowTarget)
			{
				m_ship = m_FollowXY.m_FollowTarget.gameObject;
				m_Collider = m_ship.collider;
			}
			if (null != m_ship && null != m_Collider)
			{
				Vector3 scale = m_Collider.bounds.size;
				if (BoundingBoxScaler != 0f)
				{
					scale /= BoundingBoxScaler;
				}
				// The largest axis wins: bounds (32.8, 16.4, 8.2) divided by 16.4 give (2, 1,
				// 0.5), so the scale becomes (2, 2, 2). A scaler of 0 uses the raw bounds.
				scale.x = Mathf.Max(scale.x, scale.y, scale.z);
				scale.y = scale.x;
				scale.z = scale.x;
				base.transform.localScale = scale;
			}
		}
	}
}
