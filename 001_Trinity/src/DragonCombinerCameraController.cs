/*
 * Relays the dragon combiner start and end messages to the registered DragonCombinerListener
 * components. On enable it collects the listeners already in the scene and subscribes to the
 * start, end and register messages. Listeners that register later are added unless already
 * present. A start message calls StartDragonCombiner on each live listener, and an end message
 * calls EndDragonCombiner.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragonCombinerCameraController : MonoBehaviour {
  public List<DragonCombinerListener> m_RegisteredCombinerListeners = new List<DragonCombinerListener>();

  public void OnEnable() {
    // FindObjectsOfType returns only active objects, so listeners on inactive objects are added
    // only when they send the register message.
    DragonCombinerListener[] combinerListeners = FindObjectsOfType(typeof(DragonCombinerListener)) as DragonCombinerListener[];
    if(combinerListeners != null) {
      for(int i = 0; i < combinerListeners.Length; i++) {
        m_RegisteredCombinerListeners.Add(combinerListeners[i]);
      }
    }
    Messenger<int, int>.AddListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
    Messenger.AddListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
    Messenger<DragonCombinerListener>.AddListener(gameObject, "RegisterDragonCombinerListener", OnRegisterDragonCombinerListener);
  }

  public void OnDisable() {
    Messenger<int, int>.RemoveListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
    Messenger.RemoveListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
    Messenger<DragonCombinerListener>.RemoveListener(gameObject, "RegisterDragonCombinerListener", OnRegisterDragonCombinerListener);
  }

  private void OnStartDragonCombiner(ref int combinerTier, ref int optionID) {
    for(int i = 0; i < m_RegisteredCombinerListeners.Count; i++) {
      // Listeners destroyed since registering stay in the list, and Unity's equality makes them
      // compare equal to null, so they are skipped here.
      if(m_RegisteredCombinerListeners[i] != null) {
        m_RegisteredCombinerListeners[i].StartDragonCombiner();
      }
    }
  }

  private void OnEndDragonCombiner() {
    for(int i = 0; i < m_RegisteredCombinerListeners.Count; i++) {
      if(m_RegisteredCombinerListeners[i] != null) {
        m_RegisteredCombinerListeners[i].EndDragonCombiner();
      }
    }
  }

  private void OnRegisterDragonCombinerListener(ref DragonCombinerListener listener) {
    if(listener != null && !m_RegisteredCombinerListeners.Contains(listener)) {
      m_RegisteredCombinerListeners.Add(listener);
    }
  }
}
