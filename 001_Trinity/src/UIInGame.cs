/*
 * Works out on Awake whether the game is single player or multiplayer and destroys the objects
 * listed for the other mode. It uses the inspector mode when debugMode is set and asks
 * "GetPlayerMode" listeners otherwise. While enabled, it answers "UnloadUIInGame" by destroying
 * its own object, but only when that object carries a Persistent component.
 */
using UnityEngine;

public class UIInGame : MonoBehaviour
{
    public GameObject[] m_SinglePlayerModeOnly = null;
    public GameObject[] m_MultiPlayerModeOnly = null;

    // ----------------------------------
    // DEBUG
    // ----------------------------------
    public bool debugMode = false;
    public Arbiter.PlayerMode debugPlayerMode = Arbiter.PlayerMode.Singleplayer;

    protected bool isPersistent = false;

    // ----------------------------------
    // MonoBehaviour Functions 
    // ----------------------------------

    public void Awake()
    {
        // Checked once in Awake, so a Persistent component added later is not seen by
        // OnUnloadUIInGame.
        isPersistent = (GetComponent<Persistent>() != null);

        // get player mode
        Arbiter.PlayerMode playerMode = debugPlayerMode;

        if (debugMode == false)
        {
            // Passed by ref so a listener can write the mode back; if no listener answers, the
            // inspector default stays.
            Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref playerMode);
        }

        // destroy
        bool isSinglePlayer = (Arbiter.PlayerMode.Singleplayer == playerMode);
        // Any mode other than Singleplayer counts as multiplayer here, so the single-player-only
        // list is destroyed.
        DestroyUnnecessaryObjects(isSinglePlayer);
    }

    public void OnEnable()
    {
        Messenger.AddListener(gameObject, "UnloadUIInGame", OnUnloadUIInGame);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "UnloadUIInGame", OnUnloadUIInGame);
    }

    // ----------------------------------
    // Private functions 
    // ----------------------------------
    private void OnUnloadUIInGame()
    {
        // Only unload if this is a top-level object. Some 
        // UIInGame objects are children of larger objects.
        if (isPersistent)
        {
            // DestroyImmediate removes the object at once rather than at the end of the frame.
            DestroyImmediate(this.gameObject);
        }
    }

    private void DestroyGameObjects(GameObject[] GameObjects)
    {
        foreach (GameObject o in GameObjects)
        {
            if (null != o)
            {
                // Destroy is deferred to the end of the frame, so these objects still exist for
                // the rest of Awake.
                Destroy(o);
            }
        }
    }

    private void DestroyUnnecessaryObjects(bool IsSinglePlayer)
    {
        if (IsSinglePlayer)
        {
            DestroyGameObjects(m_MultiPlayerModeOnly);
        }
        else
        {
            DestroyGameObjects(m_SinglePlayerModeOnly);
        }
    }
}
