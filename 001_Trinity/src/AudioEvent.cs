using UnityEngine;

/// <summary>
/// A sound tied to an object appearing; the server's memory fix (NetworkObject) destroys these with the other client-only parts.
/// </summary>
public class AudioEvent : MonoBehaviour
{
}
