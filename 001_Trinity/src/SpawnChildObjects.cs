using UnityEngine;

/// <summary>
/// The type PanelPlayerPreview removes from its preview copies; nothing in the files gives it a body.
/// </summary>
public class SpawnChildObjects : MonoBehaviour
{
}
