using UnityEngine;

/// <summary>
/// Marks a group of static meshes that are drawn as one; only a renderer acts on it, so servers strip it.
/// </summary>
public class MeshCombine : MonoBehaviour
{
}
