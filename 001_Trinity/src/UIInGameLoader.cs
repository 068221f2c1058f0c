/*
 * Chooses the mobile or desktop in-game UI scene on Awake. If the name is set, a coroutine polls
 * once per frame until Unity can load that scene, then loads it additively and asynchronously.
 */
using UnityEngine;
using System.Collections;

public class UIInGameLoader : MonoBehaviour
{
    #region Public inspector assigned

    public string m_UIInGameScene;
    public string m_UIInGameMobileScene;

    #endregion

    public void Awake()
    {
        string levelToLoad;
        if (PlatformExtraInfo.IsMobile(true))
        {
            levelToLoad = m_UIInGameMobileScene;
        }
        else
        {
            levelToLoad = m_UIInGameScene;
        }

        if (!string.IsNullOrEmpty(levelToLoad))
        {
            // Started by name, so StopCoroutine with the same string can cancel the wait.
            StartCoroutine("StartTryingToLoad", levelToLoad);
        }
    }

    #region IEnumerators

    IEnumerator StartTryingToLoad(string scene)
    {
        while (Application.CanStreamedLevelBeLoaded(scene) == false)
        {
            yield return null;
        }
        // Additive loading keeps the current scene loaded; the returned async operation is not
        // tracked.
        Application.LoadLevelAdditiveAsync (scene);
    }
    #endregion
}
