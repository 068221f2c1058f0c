using UnityEngine;

/// <summary>
/// A warp loadout; the loadouts' tooltips read how far it jumps (m_DelayOnFire, the base's, delays the jump).
/// </summary>
public class LoadoutWarpDrive : Loadout
{
	public float m_MaxWarpDistance = 50.0f;
}
