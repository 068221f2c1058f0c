/*
 * Registers itself with the combiner relay by broadcast at Start, then shows its object when
 * combining starts and hides it when combining ends, the reverse with InvertListener.
 */
using UnityEngine;

public class DragonCombinerListener : MonoBehaviour {
  public bool InvertListener = false;

  private void Awake() {
  }

  // Use this for initialization
  void Start() {
    DragonCombinerListener listener = this;
    Messenger<DragonCombinerListener>.BroadcastToAllListeners("RegisterDragonCombinerListener", ref listener);
  }

  public void StartDragonCombiner() {
    gameObject.SetActive((InvertListener) ? false : true);
  }
  public void EndDragonCombiner() {
    gameObject.SetActive((InvertListener) ? true : false);
  }
}
