/*
 * Begins a combine by broadcasting the start message with the tier and option ID, then broadcasts
 * the end message CombineTime seconds later.
 */
using UnityEngine;

public class DragonCombinerTimer : MonoBehaviour {
  public float CombineTime = 5.0f;

  public void StartTimer(int combinerTier, int optionID) {
    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.StartDragonCombiner, ref combinerTier, ref optionID);
    Invoke("StopTimer", CombineTime);
  }

  private void StopTimer() {
    Messenger.BroadcastToAllListeners(MsgKeys.EndDragonCombiner);
  }
}
