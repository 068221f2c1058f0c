/*
 * On press, loads one thing and then brings in the store panel. It loads a scene if m_SceneToLoad
 * is set, otherwise m_PrefabToLoad, otherwise a prefab from Resources by its path. Only the first
 * source that is set is used, and with none set it logs a warning. Each path waits one frame
 * before looking for the PanelStore.
 */
using UnityEngine;
using System.Collections;

public class SceneLoaderButtonTest : MonoBehaviour
{
    public string m_SceneToLoad;
    public GameObject m_PrefabToLoad;
    public string m_PrefabReferenceToLoad;
    public bool m_DoAdditive = true;
    public bool m_DoAsync = true;

    private void OnPress()
    {
        if (!string.IsNullOrEmpty(m_SceneToLoad))
        {
            StartCoroutine(LoadScene(m_SceneToLoad));
        }
        else if (null != m_PrefabToLoad)
        {
            StartCoroutine(LoadPrefab(m_PrefabToLoad));
        }
        else if (!string.IsNullOrEmpty(m_PrefabReferenceToLoad))
        {
            StartCoroutine(LoadPrefabReference(m_PrefabReferenceToLoad));
        }
        else
        {
            Debug.LogWarning( "Nothing to load!" );
        }
    }

    private IEnumerator LoadScene(string sceneName)
    {
        // The two flags choose between additive and replacing loads and between async and
        // immediate loads. The async forms are yielded, so the coroutine resumes only when the
        // load completes.
        if (m_DoAdditive)
        {
            if (m_DoAsync)
            {
                yield return Application.LoadLevelAdditiveAsync(sceneName);
            }
            else
            {
                Application.LoadLevelAdditive(sceneName);
            }
        }
        else
        {
            if (m_DoAsync)
            {
                yield return Application.LoadLevelAsync(sceneName);
            }
            else
            {
                LoadLevelUtility.LoadLevel(sceneName);
            }
        }

        yield return null;

        LoadShopPanel();
    }


    private IEnumerator LoadPrefab(GameObject prefab)
    {
        Instantiate(prefab);
        yield return null;

        LoadShopPanel();
    }


    private IEnumerator LoadPrefabReference(string prefabReference)
    {
        Object o = Resources.Load(prefabReference);
        // A path that loads nothing, or loads something other than a GameObject, ends here, so the
        // store panel is not brought in.
        if (o is GameObject)
        {
            yield return StartCoroutine(LoadPrefab(o as GameObject));
        }
    }

    private void LoadShopPanel()
    {
        // FindObjectOfType returns one active PanelStore or null, and in the null case nothing
        // happens.
        PanelStore panelStore = FindObjectOfType(typeof(PanelStore)) as PanelStore;
        if (null != panelStore)
        {
            PanelUtility panelUtility = panelStore.GetComponent< PanelUtility >();
            if (null != panelUtility)
            {
                panelUtility.BringIn();
            }
        }
    }
}
