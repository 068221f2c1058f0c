/*
 * Runs tutorial mode for a scene, using static flags that any code can query through
 * IsTutorialActive and TutorialType. When tutorial mode is active at enable and start, it
 * registers message handlers, lowers the volume of basic effects, turns off AI spawning and
 * alerts, places the camera, and starts adventure challenges. It keeps a set of active sequence
 * ids that other objects can query. At match end it awards the completion achievement, queues a
 * fanfare and marks the tutorial option complete. If the account is not loaded yet, it waits for
 * user info and then repeats those steps.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour
{
    public enum Type
    {
        NOT_SET,
        BASIC,
        ADVANCED,
        ADVENTURE,
    }

    // Used to store a list of tutorial managers that can be queried ahead of
    // time to avoid having to send and recieve broadcast messages for certain
    // operations
    public static List<TutorialManager> sm_TutorialManagers = new List<TutorialManager>();

    private static bool m_TutorialActive = false;
    private static Type m_TutorialType = Type.NOT_SET;

    public bool m_DEBUGAlwaysLoadTutorial = false;
    public bool m_DEBUGNeverLoadTutorial = false;

    public Constants.Achievements m_TutorialCompletionAchievement;
    private GameObject m_AchievementListener;

    public float m_BasicEffectVolumeScalar = 0.25f;
    public bool m_DisableAISpawning = true;
    public bool m_DisableAlerts = true;

    public bool m_MarkBasicTutorialComplete = true;
    
    private HashSet<string> m_ActiveSequences = new HashSet<string>();
    private string[] m_DebugActiveSequences = new string[0]; // for debug purposes, to see in the inspector which sequences are currently running

    private float m_PreviousBasicEffectVolumeScalar = 1.0f;

    public static bool IsTutorialActive()
    {
        // Static, so the value outlives any single manager until SetTutorialActive or a manager's
        // Awake changes it.
        return m_TutorialActive;
    }

    public static Type TutorialType()
    {
        return m_TutorialType;
    }

    public static void SetTutorialActive(bool active, Type type = Type.NOT_SET)
    {
        // Only logs warnings. The flag and type are stored whatever the arguments are.
        if (active && type == Type.NOT_SET)
        {
            Debug.LogWarning("Setting Tutorial Active Without Specifying A Type");
        }
        else if (!active && type != Type.NOT_SET)
        {
            Debug.LogWarning("Setting Tutorial Inactive But Specifying A Type! (" + type + ")");
        }

        m_TutorialActive = active;
        m_TutorialType = type;

        // Clear out the player max known level only when setting tutorial mode.
        TutorialPopup.sm_PlayerMaxLevel = 0;
    }

    public bool HasBeenCompleted()
    {
        // Completion is read as a stored user option keyed by the achievement's integer value.
        return QuavaVoAPIUtilities.GetHasOption((int)m_TutorialCompletionAchievement);
    }

    private void Awake()
    {
        sm_TutorialManagers.Add(this);

        // Debug flags override whatever SetTutorialActive stored before this manager woke.
        // AlwaysLoad wins if both are set.
        if (m_DEBUGAlwaysLoadTutorial)
        {
            m_TutorialActive = true;
        }
        else if (m_DEBUGNeverLoadTutorial)
        {
            m_TutorialActive = false;
        }
    }

    private void OnEnable()
    {
        // Registration depends on the flag at enable time. OnDisable checks it again, so changing
        // the flag while enabled decides whether removal and the volume restore happen.
        if (IsTutorialActive())
        {
            Messenger<HashSet<string>>.AddListener(gameObject, "GetActiveTutorialSequences", OnGetActiveTutorialSequences);
            Messenger<GameObject, long>.AddListener(gameObject, "TutorialMatchEndAchievements", OnTutorialMatchEndAchievements);
            Messenger.AddListener(gameObject, "MarkTutorialComplete", OnMarkTutorialComplete);
            
			// Reduce the volume of the basic effects to mute some sounds
            m_PreviousBasicEffectVolumeScalar = BasicEffect.m_BasicEffectVolumeScalar;
			BasicEffect.m_BasicEffectVolumeScalar = m_BasicEffectVolumeScalar;
        }
    }

    private void OnDisable()
    {
        if (IsTutorialActive())
        {
            Messenger<HashSet<string>>.RemoveListener(gameObject, "GetActiveTutorialSequences", OnGetActiveTutorialSequences);
            Messenger<GameObject, long>.RemoveListener(gameObject, "TutorialMatchEndAchievements", OnTutorialMatchEndAchievements);
            Messenger.RemoveListener(gameObject, "MarkTutorialComplete", OnMarkTutorialComplete);
            BasicEffect.m_BasicEffectVolumeScalar = m_PreviousBasicEffectVolumeScalar;
        }
    }

    private void OnDestroy()
    {
        SetTutorialActive(false);

        sm_TutorialManagers.Remove(this);
    }

    private void Start()
    {
        if (IsTutorialActive())
        {
            if (m_DisableAISpawning)
            {
                // An empty requestor is sent here. AITriggerSpawnByTag later re-enables spawning
                // with its own tag.
                bool enabled = false;
                string requestor = string.Empty;
                Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref enabled, ref requestor);
            }

            if (m_DisableAlerts)
            {
                StartCoroutine(DisableAlerts());
            }

            bool tutorialMode = true;
            Messenger<bool>.BroadcastToAllListeners("SetTutorialMode", ref tutorialMode);

            // The coroutine waits until Camera.main exists.
            StartCoroutine(SetInitialCameraPosition() );

            // Challenges start only for an adventure map and when a ChallengeManager instance
            // exists.
            if (!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName)
                && null != ChallengeManager.Instance)
            {
                ChallengeManager.Instance.ActivateChallenges(GlobalSettings.sAdventureAct, GlobalSettings.sAdventureStage, GlobalSettings.sAdventureChallenge, GlobalSettings.sAdventureDifficulty);
            }
        }
    }

    private IEnumerator SetInitialCameraPosition()
    {
        while (Camera.main == null) yield return null;
        Vector3 location = Vector3.zero;
        int team = 0;
        // Asks for a spawn position for team 0. ZoneGrid answers when its team is 0 or when team 0
        // is sent as its no-team value.
        Messenger<Vector3, int>.BroadcastToAllListeners("GetValidSpawnPosition", ref location, ref team);
        // Offsets the camera by the spawn position rather than moving it to that position.
        Camera.main.transform.position += location;
    }

    private IEnumerator DisableAlerts()
    {
        bool alertsEnabled = false;
        // Retries every frame until the broadcast returns true, so a listener that registers later
        // still gets the request.
        while (!Messenger<bool>.BroadcastToAllListeners("EnableAlerts", ref alertsEnabled))
        {
            yield return null;
        }
    }

    public void ActivateSequence(string sequenceID)
    {
        // The set ignores duplicates, but the activation message is still broadcast every time.
        m_ActiveSequences.Add(sequenceID);
        UpdateDebugActiveSequences();
        Messenger<string>.BroadcastToAllListeners("TutorialSequenceActivated", ref sequenceID);
    }

    public void DeactivateSequence(string sequenceID)
    {
        if (m_ActiveSequences.Remove(sequenceID))
        {
            UpdateDebugActiveSequences();
        }
        // Broadcast even when the id was not active.
        Messenger<string>.BroadcastToAllListeners("TutorialSequenceDeactivated", ref sequenceID);
    }

    private void UpdateDebugActiveSequences()
    {
        int index = 0;
        // Rebuilt as a new array so the inspector shows the set's current contents.
        m_DebugActiveSequences = new string[m_ActiveSequences.Count];
        foreach (var seq in m_ActiveSequences)
        {
            m_DebugActiveSequences[index++] = seq;
        }
    }

    private void OnGetActiveTutorialSequences(ref HashSet<string> sequences)
    {
        // Hands out the live set, not a copy, so callers see later changes and can change it.
        sequences = m_ActiveSequences;
    }

    // Achievements awarded at the end of a tutorial match
    private void OnTutorialMatchEndAchievements(ref GameObject listener, ref long endAccountID)
    {
        // This sentinel account id defers everything until user info has loaded. OnUserLoggedIn
        // then calls back here with the real id.
        if (endAccountID == -999)
        {
            m_AchievementListener = listener;
            Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserLoggedIn);
            return;
        }

        // Award the completion achievement if one is set
        if (m_TutorialCompletionAchievement != Constants.Achievements.INVALID)
        {
            Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref m_TutorialCompletionAchievement);
        }
        
        // Check if this is the basic tut or the advanced tut
        if (m_TutorialType == Type.BASIC)
        {
            FanfareManager.SetPendingFanfare("grounds");
        }else if(m_TutorialType == Type.ADVANCED)
        {
            FanfareManager.SetPendingFanfare("battle");
        }


        // The tutorial is marked complete whether or not an achievement or fanfare applied.
        OnMarkTutorialComplete();
    }

    private void OnUserLoggedIn()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserLoggedIn);

        QuavaVoAPIModels.UserRecord userRecord = null;
        // Reads the loaded user record. Its EndAccountID replaces the sentinel when this method is
        // re-entered.
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);

        OnTutorialMatchEndAchievements(ref m_AchievementListener, ref userRecord.EndAccountID);

        // Loads a scene once the deferred awards are done.
        UserPressedExit.LoadScene(string.Empty);
    }

    private void OnMarkTutorialComplete()
    {
        int opID = 172;
        // Writes the option only once. If it already exists, no set or save is broadcast.
        if (m_MarkBasicTutorialComplete && !QuavaVoAPIUtilities.GetHasOption(opID))
        {
            int extra1 = 0;
            float extra2 = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
            string extra3 = null;
            Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref opID, ref extra1, ref extra2, ref extra3);
            Messenger.BroadcastToAllListeners("EndAPI:SaveUserOptions");
        }
    }
}
