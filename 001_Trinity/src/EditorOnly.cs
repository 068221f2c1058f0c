/*
 * Destroys its own game object in Awake, removing it from any scene that loads it.
 */
using UnityEngine;

public class EditorOnly : MonoBehaviour {
  public void Awake() {
    Object.Destroy(gameObject);
  }
}
