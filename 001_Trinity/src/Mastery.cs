using UnityEngine;

/// <summary>
/// Base of a ship's mastery components: a prefab holding one is named by HasMastery, which copies its components onto the ship.
/// </summary>
public class Mastery : MonoBehaviour
{
}
