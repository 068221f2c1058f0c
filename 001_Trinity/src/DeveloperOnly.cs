/*
 * Shows or removes this object depending on whether the loaded user is a developer. Awake starts
 * polling through Messenger broadcasts until a user is loaded and a user record comes back, hiding
 * the children while it waits.
 */
using UnityEngine;

public class DeveloperOnly : MonoBehaviour {
  public bool m_DisableUntilReady = true;
  public bool m_Invert = false;
  protected bool m_DisabledChildren = false;

  public void Awake() {
    CheckDeveloper();
  }

  private void CheckDeveloper() {
    bool bLoaded = false;
    Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref bLoaded);
    if(!bLoaded) {
      if(m_DisableUntilReady && !m_DisabledChildren) {
        ActivateChildren(false);
        m_DisabledChildren = true;
      }
      // Invoke with zero delay retries on a later frame instead of recursing now;
      // m_DisabledChildren stops the children being switched off again on each retry.
      Invoke("CheckDeveloper",0);
      return;
    }

    QuavaVoAPIModels.UserRecord userRecord = null;
    Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
    if(userRecord == null) {
      Invoke ("CheckDeveloper",0);
      return;
    }

    bool bDeveloper =  userRecord.IsDeveloper;
    // The object is destroyed when the flag and m_Invert disagree: with m_Invert false only
    // developers keep it, with m_Invert true only non-developers do.
    if((!m_Invert && !bDeveloper) || ( m_Invert && bDeveloper)) {
      Object.Destroy(gameObject);
    } else {

      if(m_DisableUntilReady) {
        ActivateChildren(true);
        m_DisabledChildren = false;
      }

    }

  }

  private void ActivateChildren(bool active) {
    for(int i = 0; i < transform.childCount; i++) {
      transform.GetChild(i).gameObject.SetActive(active);
    }
  }
}
