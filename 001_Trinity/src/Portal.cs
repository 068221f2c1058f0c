using UnityEngine;

/// <summary>
/// A gate on a gate projectile; the gate loadouts' tooltips read its recharge time.
/// </summary>
public class Portal : MonoBehaviour
{
	public float m_RechargeDuration = 5.0f;
}
