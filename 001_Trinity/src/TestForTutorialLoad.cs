/*
 * When a tutorial level name is set and the tutorial is active, that scene is loaded additively in
 * a coroutine, which logs an error if the load cannot start.
 */
using UnityEngine;
using System.Collections;

public class TestForTutorialLoad : MonoBehaviour {

  public string m_TutorialLevelToLoad;

  void Start () {
    if ( m_TutorialLevelToLoad != null && TutorialManager.IsTutorialActive() ) {
      StartCoroutine(LoadSubScene());
    }
  }

  IEnumerator LoadSubScene () {
    AsyncOperation loadScene = Application.LoadLevelAdditiveAsync(m_TutorialLevelToLoad);
    if (loadScene == null) {
      Debug.LogError("TestForTutorialLoad: Could not load scene: "+m_TutorialLevelToLoad);
      yield break;
    }
    while (!loadScene.isDone) {
      yield return null;
    }
  }
}
