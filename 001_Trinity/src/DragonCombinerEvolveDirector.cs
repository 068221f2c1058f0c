/*
 * Stages the dragon evolve animation for the combiner. The start message enters the
 * DragonEvolveAnim menu state and looks up the ship for the option ID. It spawns copies of that
 * ship under the two combine anchors and the result anchor at the current tier, then plays the
 * clip. Once the clip passes 65%, Update plays the combine effect, raises the result copy one tier
 * and hides both combine anchors. The end message stops the clip, leaves the menu state and
 * destroys the copies.
 */
using UnityEngine;

public class DragonCombinerEvolveDirector : MonoBehaviour {
  public Transform m_ResultDragon = null;
  public Transform m_CombineDragon1 = null;
  public Transform m_CombineDragon2 = null;
  public BasicEffect m_CombineEffect = null;

  private string m_EvolveAnimation="Combine-FlyIn";
  private bool m_SwappedDragonsForAnimation = false;
  private GameObject m_ResultGameObject = null;
  private int m_OriginalTier = 1;

	// Use this for initialization
	void Start () {}

  public void OnEnable() {
    Messenger<int, int>.AddListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
    Messenger.AddListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
  }

  public void OnDisable() {
    Messenger<int, int>.RemoveListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
    Messenger.RemoveListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
  }

  private void OnStartDragonCombiner(ref int combinerTier, ref int optionID) {
    // Returns before touching menu state when the clip is missing; the end handler makes the same
    // check before ending the state.
    if(null == animation.GetClip(m_EvolveAnimation)) { return; }

    MenuState menuState = MenuState.DragonEvolveAnim;
    Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState",ref menuState);

    Ship userShip = null;
    Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref optionID, ref userShip);

    // Clears copies from an earlier run and resets the swap flag so Update swaps again for this
    // run; the saved tier is later raised to tier+1 on the result copy.
    RemoveAllChildren();
    m_SwappedDragonsForAnimation = false;
    m_OriginalTier = combinerTier;

    if(userShip != null) {
      if(m_CombineDragon1 != null && m_CombineDragon2 != null) {
        GameObject shipInstance1 = Instantiate(userShip.gameObject, m_CombineDragon1.position, m_CombineDragon1.rotation) as GameObject;
        PrefabPointer.SetPrefab(shipInstance1, userShip.gameObject);
        PanelPlayerPreview.DestroyShipGameplayComponents(shipInstance1);
        shipInstance1.BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
        shipInstance1.BroadcastMessage("SetUserShipTier", m_OriginalTier, SendMessageOptions.DontRequireReceiver);

        // Parenting each copy under its anchor is what lets RemoveAllChildren find and destroy it
        // later.
        shipInstance1.transform.parent = m_CombineDragon1;
        m_CombineDragon1.gameObject.SetActive(true);

        GameObject shipInstance2 = Instantiate(userShip.gameObject, m_CombineDragon2.position, m_CombineDragon2.rotation) as GameObject;
        PrefabPointer.SetPrefab(shipInstance2, userShip.gameObject);
        PanelPlayerPreview.DestroyShipGameplayComponents(shipInstance2);
        shipInstance2.BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
        shipInstance2.BroadcastMessage("SetUserShipTier", m_OriginalTier, SendMessageOptions.DontRequireReceiver);

        shipInstance2.transform.parent = m_CombineDragon2;
        m_CombineDragon2.gameObject.SetActive(true);
      }
      if(m_ResultDragon != null) {
        GameObject shipInstanceR = Instantiate(userShip.gameObject, m_ResultDragon.position, m_ResultDragon.rotation) as GameObject;
        PrefabPointer.SetPrefab(shipInstanceR, userShip.gameObject);
        PanelPlayerPreview.DestroyShipGameplayComponents(shipInstanceR);
        // The result copy gets the idle movement message, while the two combine copies get the
        // normal one.
        shipInstanceR.BroadcastMessage("OnMovementSpeedIdle", SendMessageOptions.DontRequireReceiver);
        shipInstanceR.BroadcastMessage("SetUserShipTier", m_OriginalTier, SendMessageOptions.DontRequireReceiver);

        shipInstanceR.transform.parent = m_ResultDragon;

        m_ResultGameObject = shipInstanceR;
      }
    }

    // The clip plays even when no ship was found, with empty anchors.
    animation.Play(m_EvolveAnimation);
  }

  private void OnEndDragonCombiner() {
    if(null == animation.GetClip(m_EvolveAnimation)) { return; }
    animation.Stop(m_EvolveAnimation);

    MenuState menuState = MenuState.DragonEvolveAnim;
    Messenger<MenuState>.BroadcastToAllListeners("EndMenuState",ref menuState);

    RemoveAllChildren();
  }

  private void RemoveAllChildren() {
    while(m_CombineDragon1 != null && m_CombineDragon1.childCount > 0) {
      Transform child = m_CombineDragon1.GetChild(0);
      // Unparenting comes first because Destroy is deferred to the end of the frame; without it
      // childCount would not drop and this loop would never end.
      child.parent = null;
      Destroy(child.gameObject);
    }
    while(m_CombineDragon2 != null && m_CombineDragon2.childCount > 0) {
      Transform child = m_CombineDragon2.GetChild(0);
      child.parent = null;
      Destroy(child.gameObject);
    }
    while(m_ResultDragon != null && m_ResultDragon.childCount > 0) {
      Transform child = m_ResultDragon.GetChild(0);
      child.parent = null;
      Destroy(child.gameObject);
    }
  }

	// Update is called once per frame
  void Update () {
    // normalizedTime above .65 means 65% of the clip has played; on a 2-second clip that is after
    // 1.3 seconds. The flag limits the swap to once per run.
    if(animation.IsPlaying(m_EvolveAnimation) && animation[m_EvolveAnimation].normalizedTime > .65f) {
      if(!m_SwappedDragonsForAnimation) {
        if(m_CombineEffect != null) {
          // The effect plays on the result copy when there is one, otherwise on this director's
          // own object.
          BasicEffect.PlayEffect((m_ResultGameObject != null) ? m_ResultGameObject : gameObject, m_CombineEffect, null);
        }
        if(m_ResultGameObject != null) {
          m_ResultGameObject.BroadcastMessage("SetUserShipTier", m_OriginalTier+1, SendMessageOptions.DontRequireReceiver);
        }
        if(m_CombineDragon1 != null) { m_CombineDragon1.gameObject.SetActive(false); }
        if(m_CombineDragon2 != null) { m_CombineDragon2.gameObject.SetActive(false); }
        m_SwappedDragonsForAnimation = true;
      }
    }
  }
}
