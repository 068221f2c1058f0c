using UnityEngine;

/// <summary>
/// Creates child objects under this object when it starts; preview copies (PanelPlayerPreview) remove it.
/// </summary>
public class SpawnChildObjects : MonoBehaviour
{
}
