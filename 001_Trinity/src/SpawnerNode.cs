using UnityEngine;

// Gameside object that represents a spawner.
public class SpawnerNode
{
	/// <summary>
	/// Plain data pairing a spawner's network view with its spawned instance.
	/// </summary>
	public uLink.NetworkView m_NView;
	public Spawnable m_ShipInstance;
}
