/*
 * Destroys its game object at Start unless GlobalSettings.sAdventureDifficulty equals one of the
 * m_RequiredDifficulty values; an empty list always destroys it.
 */
using UnityEngine;

public class DifficultyExcluder : MonoBehaviour {
  public int[] m_RequiredDifficulty;

  // Use this for initialization
  void Start () {
    bool bExclude = true;
    for(int i = 0; i < m_RequiredDifficulty.Length; i++) {
      if(GlobalSettings.sAdventureDifficulty == m_RequiredDifficulty[i]) {
        bExclude = false;
      }
    }
    if(bExclude) {
      Destroy(gameObject);
    }
  }
}
