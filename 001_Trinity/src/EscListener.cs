using UnityEngine;

/// <summary>
/// Escape Key Listener
/// </summary>
public class EscListener : MonoBehaviour
{
    #region Actions Enum
    /// <summary>
    /// Different escape button actions...
    /// </summary>
    public enum Actions
    {
        QUIT,
        LOAD_SCENE,
    }
    #endregion

    /// <summary>
    /// The action this listener should perform
    /// </summary>
    public Actions m_ActionToPerform;

    /// <summary>
    /// The scene to load if its set to 'LOAD_SCENE'
    /// </summary>
    public string m_SceneToLoad = string.Empty;

    #region Monobehaviour
    private void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding Escape acts once.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            PerformAction();
        }
    }
    #endregion

    /// <summary>
    /// Performs the specified action
    /// </summary>
    private void PerformAction()
    {
        // An Actions value with no case does nothing.
        switch(m_ActionToPerform)
        {
            case Actions.QUIT:
                // Application.Quit is ignored in the editor.
                Application.Quit();
                break;

            case Actions.LOAD_SCENE:
                // Only this action reads m_SceneToLoad.
                LoadLevelUtility.LoadLevel(m_SceneToLoad);
                break;
        }
    }
}
