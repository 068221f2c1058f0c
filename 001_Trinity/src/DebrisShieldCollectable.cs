using UnityEngine;

/// <summary>
/// Only stores the collect message name; a Projectile must sit beside it.
/// </summary>
[RequireComponent(typeof(Projectile))]
public class DebrisShieldCollectable : MonoBehaviour {

	//debris will trigger this function on its target
	public string m_CollectMessage = "DebrisShieldCollect";
}
