using UnityEngine;

/// <summary>
/// Ambient bolts; the server's memory fix (NetworkObject) destroys these with the other client-only parts.
/// </summary>
public class LightningEmitter : MonoBehaviour
{
}
