/*
 * Clears every prefab pool and tracked instance when this component awakes.
 */
using UnityEngine;

public class GameObjectPoolManagerComponent : MonoBehaviour
{
	private void Awake()
	{
		GameObjectPoolManager.ClearPools();
    }
}
