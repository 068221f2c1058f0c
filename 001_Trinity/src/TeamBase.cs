using UnityEngine;

/// <summary>
/// TeamBase is a base class for gameobjects that have defined teams.
/// </summary>
public class TeamBase : MonoBehaviour
{
}
