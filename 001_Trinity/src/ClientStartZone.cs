using UnityEngine;

/// <summary>
/// Identify and start the initial ClientStartZone for the game.
/// <remarks>
/// This needs to happen for both Solo and Online game modes.
/// </remarks>
/// </summary>
public class ClientStartZone : MonoBehaviour
{
    /// <summary>
    /// Override for starting zone name.
    /// </summary>
    /// <remarks>
    /// Used by multiple maps, no initial conflicts addressed.
    /// </remarks>
    public bool m_UseZoneOverride = false;

    /// <summary>
    /// The starting zone to trigger when player is authorized.
    /// </summary>
    public string m_StartZoneOverride = string.Empty;

    void Start()
    {
        // The zone name defaults to the loaded scene's name. It is read once, in Start.
        string zoneName = m_UseZoneOverride ? m_StartZoneOverride : Application.loadedLevelName;
        NetworkObject.SetClientStartZone(zoneName);
    }
}
