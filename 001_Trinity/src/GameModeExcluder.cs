/*
 * Destroys its game object depending on the current game mode: by default when the mode is in the
 * list, or with m_InvertExclusion when it is not. The mode is requested by broadcast and retried
 * each frame until a listener answers.
 */
using UnityEngine;

public class GameModeExcluder : MonoBehaviour {
  public GameMode.GameModeEnum[] m_ExcludeFromGameModes;
  public bool m_InvertExclusion = false;
  private GameMode.GameModeEnum m_Current;
  // Use this for initialization
  public void Awake () {
    // A null list skips the check, so the object is kept.
    if(m_ExcludeFromGameModes != null) {
      CheckGameMode();
    }
  }

  private void CheckGameMode() {
    m_Current = GameMode.GameModeEnum.All;
    if(!Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode",ref m_Current)) {
      Invoke("CheckGameMode",0);
      return;
    }
    if (m_InvertExclusion) {
      Include();
    } else {
      Exclude();
    }
  }

  private void Exclude() {
    for(int i = 0; i < m_ExcludeFromGameModes.Length; i++) {
      if(m_ExcludeFromGameModes[i] == m_Current) {
        Object.Destroy(gameObject);
        break;
      }
    }
  }

  private void Include() {
    for(int i = 0; i < m_ExcludeFromGameModes.Length; i++) {
      if(m_ExcludeFromGameModes[i] == m_Current) {
        return;
      }
    }
    Object.Destroy(gameObject);
  }

}
