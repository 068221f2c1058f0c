using UnityEngine;

/// <summary>
/// Loads a scene after a UIButton press, optionally picking the scene that matches
/// the targeted game mode.
/// </summary>
public class UserPressedSceneLoad : MonoBehaviour
{
    public enum Behavior
    {
        SimpleLoadScene = 0,
        SetTargetGameMode,
        ConditionalModeSceneLoad
    }

    public UserPressedSceneLoad.Behavior m_Behavior;

    public float m_Delay = 0.5f;

    /// <summary>
    /// Contains the scene to load and game type information about that scene
    /// </summary>
    [System.Serializable]
    public class SceneLoadEntry
    {
        /// <summary>
        /// Name of scene to load
        /// </summary>
        public string m_SceneToLoad;

        /// <summary>
        /// The type of game being played in that scene
        /// </summary>
        public GameMode.GameModeEnum m_GameType = GameMode.GameModeEnum.Survival;
    }

    public UserPressedSceneLoad.SceneLoadEntry[] m_SceneEntries;

    /// <summary>
    /// Holds which scene should be loaded.  Initialized to scene 0.  If using Conditional scene loads mode then
    /// it will be modified to the correct scene.
    /// </summary>
    protected int m_SceneLoadIndex;


    private void OnPress()
    {
        // An empty entry list logs and returns before the button is disabled, so the button stays
        // usable.
        if (m_SceneEntries.Length <= 0)
        {
            Debug.LogError("Scenes not set!");

            return;
        }

        UIButton button = GetComponent<UIButton>();
        if (null != button)
        {
            // Disabled so repeated presses during m_Delay cannot schedule more loads.
            button.controlIsEnabled = false;
        }

        // Initialize target scene index to zero
        m_SceneLoadIndex = 0;

        if (m_Behavior == UserPressedSceneLoad.Behavior.SetTargetGameMode)
        {
            // This mode always sends the first entry's game type and loads the first entry's
            // scene.
            Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("SetTargetGameMode", ref m_SceneEntries[m_SceneLoadIndex].m_GameType);
        }
        else if (m_Behavior == UserPressedSceneLoad.Behavior.ConditionalModeSceneLoad)
        {
            GameMode.GameModeEnum currentType = GameMode.GameModeEnum.Survival;
            // Survival is used when no listener supplies a mode.
            Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetTargetGameMode", ref currentType);

            // Loop over all the scene entries and find the one that matches the current game mode.
            foreach (SceneLoadEntry entry in m_SceneEntries)
            {
                if (currentType == entry.m_GameType)
                {
                    // We found the right scene, fall out of loop and load it currently selected.
                    break;
                }

                // Counts entries before the match, e.g. a match on the third entry leaves the
                // index at 2.
                ++m_SceneLoadIndex;
            }

            // No entry matches the current game mode; fall back to the first scene.
            if (m_SceneLoadIndex >= m_SceneEntries.Length)
            {
                m_SceneLoadIndex = 0;
            }
        }

        // Notify objects to clean up
        Messenger.BroadcastToAllListeners("NewSceneLoading");

        // Load the scene after a slight delay 
        Invoke("LoadScene", m_Delay);
    }


    /// <summary>
    /// Reads m_SceneLoadIndex as OnPress left it; runs after m_Delay so NewSceneLoading listeners
    /// can clean up first.
    /// </summary>
    private void LoadScene()
    {
        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        
        SceneLoader.GetInstance().LoadScene(m_SceneEntries[m_SceneLoadIndex].m_SceneToLoad, true, false, false, false);
    }
}
