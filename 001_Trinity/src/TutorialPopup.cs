/*
 * A tutorial popup that is one step in a chain of steps. Each popup listens for its own activation
 * and dismiss messages and for "TutorialNextEvent". When it turns on while the tutorial is active,
 * it shows its panel, and SpecialStart applies side effects such as a control lock, a time pause,
 * an AI pause, spawns, a camera animation, audio and player health or level changes. SpecialEnd
 * reverses them on dismissal. Update times the popup in real time and turns it off on timeout, on
 * a deferred dismiss, or when its conditions fail. Turning off broadcasts m_NextSequence, so the
 * popup whose ID matches turns itself on.
 */
using UnityEngine;

public class TutorialPopup : MonoBehaviour
{
	/// <summary>
	/// Compared with each TutorialNextEvent name to turn this popup on. It is also passed to
	/// TutorialManager on activate and deactivate, and sent with every timer broadcast.
	/// </summary>
	public string m_SequenceID = string.Empty;
	/// <summary>
	/// Broadcast as TutorialNextEvent when this popup is dismissed, or when its conditions already
	/// fail at TurnOn. An empty value ends the chain here.
	/// </summary>
	public string m_NextSequence = string.Empty;
	/// <summary>
	/// Start turns a popup on by itself only when this flag is set and the tutorial is active.
	/// </summary>
	public bool m_IsFirstSequence = false;
    /// <summary>
    /// Seconds of real time before a dismiss can take effect; an earlier TurnOff is deferred
    /// instead. Zero or less means there is no minimum.
    /// </summary>
    public float m_MinTimeBeforeDismiss = 5.0f;
    /// <summary>
    /// Seconds of real time after which Update dismisses the popup. Zero or less means no timeout
    /// and no timer broadcasts.
    /// </summary>
    public float m_MaxTimeToDismiss;
	/// <summary>
	/// When set, Start overrides both dismiss times with 0.5 seconds.
	/// </summary>
	public bool m_MobileSkipDelay;
	/// <summary>
	/// Event names are registered only when they are longer than two characters, so empty or very
	/// short names are ignored.
	/// </summary>
	public string m_GenericActivationEvent = string.Empty;
	public string m_GenericDismissEvent = string.Empty;
	public bool m_LockControls;
	public bool m_LockPlayerPosition = false;
	public bool m_PauseGame;
	public bool m_PauseAI;
	public bool m_EnableAISpawns;
	public string m_AISpawnTag = string.Empty;
	public bool m_DestroySpawnedObjects = false;
	public string m_DestroySpawnersWithTag = string.Empty;
    public bool m_ResetCooldowns = false;
	/// <summary>
	/// A value of -1 means no restriction. Any value of 0 or more is broadcast by SpecialStart, and
	/// SpecialEnd replaces it with -1.
	/// </summary>
	public int m_LevelUpgradeRestriction = -1;
	/// <summary>
	/// Checked by SpecialStart only while the player has no upgrade points.
	/// </summary>
	public bool m_RequiresUpgradePoint;
    /// <summary>
    /// SpecialEnd raises the player toward this level, but only when it is above the current level.
    /// </summary>
    public int m_PlayerAutoLevel = 0;
	/// <summary>
	/// While the popup is in effect, a value above 0 is copied into the shared sm_PlayerMaxLevel.
	/// </summary>
	public int m_PlayerMaxLevel = 0;
	/// <summary>
	/// Values below 0.999 lower current health to this fraction of max health at start; health is
	/// never raised. Example: 0.5 with max 200 and current 180 gives a target of 100 and a delta of
	/// -80.
	/// </summary>
	public float m_PlayerHealthMaxPercent = 1.0f;
	public AnimationClip m_CameraAnimation;
	public BasicEffect m_EffectToPlay;
	public AudioSource m_AudioToPlay;
	public AudioEmitter m_AudioEmitterToPlay;
    /// <summary>
    /// Added to health regen at start and subtracted again at end.
    /// </summary>
    public float m_PlayerRegenMod = 0.0f;
	/// <summary>
	/// Logged with the tutorial's achievement as a prefix, and only while the tutorial has not been
	/// completed.
	/// </summary>
	public string m_MetricsHook;
	/// <summary>
	/// Without this flag, TurnOn works only once per popup.
	/// </summary>
	public bool m_CanBeRetriggered;
	/// <summary>
	/// When set, the popup also registers for the stage-complete response and the continue message,
	/// and SpecialStart sends the completion.
	/// </summary>
	public bool m_SendAdventureComplete = false;
	/// <summary>
	/// When set, SpecialStart broadcasts TutorialFailEvent with this popup's dismiss event name and
	/// the two translated texts.
	/// </summary>
	public bool m_AdventureDeath = false;
	public string m_AdventureDeathDefeatText = string.Empty;
	public string m_AdventureDeathReviveText = string.Empty;
	
	/// <summary>
	/// CheckConditions tests these rules at TurnOn and on every frame while the popup is active.
	/// The kill fields are not tested there; the destroy handlers count them instead.
	/// </summary>
	[System.Serializable]
	public class Conditions
	{
		/// <summary>
		/// When true, OnDestroyedEvent counts a destroyed target no matter who destroyed it.
		/// </summary>
		public bool AnythingCanKill = false;
		/// <summary>
		/// An option ID. Zero or less skips the check; this also applies to the next field.
		/// </summary>
		public int PlayerMustHaveThisOption = 0;
		public int PlayerCannotHaveThisOption = 0;
		/// <summary>
		/// Checked only when above 1. The check fails once the player's level reaches this value,
		/// and it passes when no player node is found.
		/// </summary>
		public int PlayerMustBeBelowLevel = -1;
		/// <summary>
		/// Null or inactive entries don't count. An empty array skips the check.
		/// </summary>
		public GameObject[] AnyOfTheseObjectsMustBeAlive = new GameObject[0];
		/// <summary>
		/// Any null or inactive entry fails the check.
		/// </summary>
		public GameObject[] AllOfTheseObjectsMustBeAlive = new GameObject[0];
		/// <summary>
		/// A non-empty array also makes OnEnable register the three destroy listeners.
		/// </summary>
		public PrefabPointer[] PlayerHasToKillOneOfThese = new PrefabPointer[0];
		/// <summary>
		/// Reaching this count calls TurnOff. A value above 0 also enables the "killed/required"
		/// mission text.
		/// </summary>
		public int PlayerHasToKillThisManyOfTheAbove = 1;
	};
	
	public Conditions m_Conditions = new Conditions();
	
	public SpriteText m_MissionText;

    /// <summary>
    /// Set when TurnOff comes before the minimum time. Update then finishes the dismiss once
    /// elapsed time reaches the minimum.
    /// </summary>
    private bool m_DismissPreTriggered = false;

    private bool m_IsActive = false;
	private bool m_SpecialStarted = false;
	/// <summary>
	/// Set at the first activation. It blocks later TurnOn calls unless m_CanBeRetriggered is set.
	/// </summary>
	private bool m_AlreadyDone = false;
	private float m_StartTime;
    private float m_ElapsedTime;
    /// <summary>
    /// Saved by SpecialStart. SpecialEnd and CheckAdventureResults restore it only when it is
    /// positive.
    /// </summary>
    private float m_PreviousTimeScale;
	private TutorialManager m_TutorialManager;
	private UIPanel m_PanelComponent;
	/// <summary>
	/// Stays false when OnEnable destroyed the popup early, so OnDisable then removes nothing.
	/// </summary>
	private bool m_EventsAdded = false;
	private BasicEffect m_EffectInstance;
	/// <summary>
	/// This flag and the next must both be set before CheckAdventureResults acts; the two messages
	/// may arrive in either order.
	/// </summary>
	private bool m_GotStageCompleteResponse = false;
	private bool m_GotAdventureCompleteContinue = false;
	/// <summary>
	/// Shared by both destroy handlers and shown as the numerator of the mission text.
	/// </summary>
	private int m_PlayerHasKilledXOfTargetPrefab = 0;
	
	/// <summary>
	/// Shared by all popups. A popup with m_PlayerMaxLevel above 0 sets it, and that popup's
	/// SpecialEnd resets it to 0.
	/// </summary>
	public static int sm_PlayerMaxLevel = 0;
	
	// Use this for initialization
	void Awake()
	{
		// The panel may be missing; TurnOn and TurnOff check it for null.
		m_PanelComponent = this.gameObject.GetComponent<UIPanel>();
	}

    public float GetElapsedTime()
    {
        return m_ElapsedTime;
    }

    public virtual void OnEnable()
    {
		// Uses the first TutorialManager found. If there is none, the popup destroys itself and
		// registers nothing.
		TutorialManager[] tmArray = FindObjectsOfType(typeof(TutorialManager)) as TutorialManager[];
		if(tmArray.Length > 0)
		{
			m_TutorialManager = tmArray[0];
		}
		else
		{
			Destroy(this.gameObject);
			return;
		}
		// These checks must mirror the ones in OnDisable so that exactly the same listeners are
		// removed.
		if(m_GenericActivationEvent.Length > 2)
		{
			Messenger.AddListener(gameObject, m_GenericActivationEvent, OnActivationEvent);
		}
		if(m_GenericDismissEvent.Length > 2)
		{
			Messenger.AddListener(gameObject, m_GenericDismissEvent, OnDismissEvent);
		}
		if(m_Conditions != null)
		{
			if(m_Conditions.PlayerHasToKillOneOfThese.Length > 0)
			{			
				Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, System.Collections.Generic.List<AggroList.DamagerInfo>>.AddListener(gameObject, 
					"PlayerDestroyedEvent", 
					OnPlayerDestroyedEvent);
				Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject,
					MsgKeys.PreEnergyPoolDepleted,
					OnDestroyedEvent);
				Messenger<GameObject>.AddListener(gameObject,
					MsgKeys.DestroyedMissionObject,
					OnDestroyedEventDirect);
			}
		}
		if(m_SendAdventureComplete)
		{
			Messenger<QuavaVoAPIModels.StageCompleteResponse>.AddListener(gameObject,
				"StageCompleteResponse",
				OnStageCompleteResponse);
			Messenger.AddListener(gameObject, "AdventureCompleteContinue", OnAdventureCompleteContinue);	
		}
		// Every popup hears every TutorialNextEvent; OnTutorialNextEvent filters by sequence ID.
		Messenger<string>.AddListener(gameObject, "TutorialNextEvent", OnTutorialNextEvent);
		m_EventsAdded = true;
    }
	
	public virtual void OnDisable()
	{
		if(m_EventsAdded)
		{
			if(m_GenericActivationEvent.Length > 2)
			{
				Messenger.RemoveListener(gameObject, m_GenericActivationEvent, OnActivationEvent);
			}
			if(m_GenericDismissEvent.Length > 2)
			{
				Messenger.RemoveListener(gameObject, m_GenericDismissEvent, OnDismissEvent);
			}
			if(m_Conditions != null)
			{
				if(m_Conditions.PlayerHasToKillOneOfThese.Length > 0)
				{
					Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, System.Collections.Generic.List<AggroList.DamagerInfo>>.RemoveListener(gameObject, 
						"PlayerDestroyedEvent", 
						OnPlayerDestroyedEvent);
					Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject,
						MsgKeys.PreEnergyPoolDepleted,
						OnDestroyedEvent);
					Messenger<GameObject>.RemoveListener(gameObject,
						MsgKeys.DestroyedMissionObject,
						OnDestroyedEventDirect);
				}
			}
			if(m_SendAdventureComplete)
			{
				Messenger<QuavaVoAPIModels.StageCompleteResponse>.RemoveListener(gameObject,
					"StageCompleteResponse",
					OnStageCompleteResponse);
				Messenger.RemoveListener(gameObject, "AdventureCompleteContinue", OnAdventureCompleteContinue);
			}
			Messenger<string>.RemoveListener(gameObject, "TutorialNextEvent", OnTutorialNextEvent);
		}
	}
	
	// Use this for initialization
	public virtual void Start()
	{
		// Runs before any activation, so the override applies to every later TurnOn.
		if(m_MobileSkipDelay)
		{
			m_MaxTimeToDismiss = 0.5f;
			m_MinTimeBeforeDismiss = 0.5f;
		}

        if (m_IsFirstSequence && TutorialManager.IsTutorialActive())
        {
            // With a zero delay, TurnOn runs through Invoke rather than being called directly from
            // Start.
            Invoke("TurnOn", 0.0f);
        }
	}

    /// <summary>
    /// Elapsed time is measured in real time, so it keeps advancing while m_PauseGame holds
    /// timeScale at 0. Both the timeout and a deferred dismiss advance during that pause.
    /// </summary>
    void Update()
    {
        if (m_IsActive)
        {
            m_ElapsedTime = Time.realtimeSinceStartup - m_StartTime;

            // The order of checks matters: timeout first, then the deferred dismiss, then the
            // conditions. All three go through TurnOff, which may defer again. Example: max 3 and
            // min 5 keep the popup open until 5 seconds.
            if (m_MaxTimeToDismiss > 0.0f && m_ElapsedTime >= m_MaxTimeToDismiss)
            {
                TurnOff();
            }
            else if (m_DismissPreTriggered && m_MinTimeBeforeDismiss > 0 && m_ElapsedTime >= m_MinTimeBeforeDismiss)
            {
                TurnOff();
            }
			else if(CheckConditions() == false)
			{
				TurnOff();
			}
			else if(m_MaxTimeToDismiss > 0.0f)
			{
				float timeLeft = m_MaxTimeToDismiss - m_ElapsedTime;
				// Sends the remaining time every frame, for TutorialTimerUpdate to display.
				Messenger<string, float>.BroadcastToAllListeners(MsgKeys.MissionTimerUpdate, ref m_SequenceID, ref timeLeft );				
			}
        }
	}
	
	public void SpecialStart()
	{
        GameObject shipInstance = null;
        // Retries every 0.01 seconds until a ship exists. m_SpecialStarted stays false meanwhile,
        // and TurnOff cancels the pending retry.
        Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref shipInstance);
        if (null == shipInstance)
        {
            Invoke("SpecialStart", 0.01f);
            return;
        }
        m_SpecialStarted = true;

		if(m_LockControls)
		{
			bool lockControls = true;
			Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref lockControls);
		}
		
		if(m_PauseGame)
		{
			// The time scale is saved even during a level load. SpecialEnd restores it only when
			// it is positive.
			m_PreviousTimeScale = Time.timeScale;
			if(!LoadLevelUtility.isLoadingLevel)
			{
				Time.timeScale = 0.0f;
			}
		}
		
		if(m_PauseAI)
		{
			bool pauseAI = true;
			Messenger<bool>.BroadcastToAllListeners("PauseAI", ref pauseAI);
		}
		
		if(m_EnableAISpawns)
		{
			bool spawningEnabled = true;
			Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref spawningEnabled, ref m_AISpawnTag);
		}
		
		if(null != m_CameraAnimation)
		{
			CameraAnimParams camAnimParams = new CameraAnimParams();
			camAnimParams.animClip = m_CameraAnimation;
			camAnimParams.relative = false;
			camAnimParams.infinite = true;
			camAnimParams.postAnimDampening = 0.0f;
			Messenger<CameraAnimParams>.BroadcastToAllListeners("PlayCameraAnim", ref camAnimParams);
		}
		
		if( null != m_EffectToPlay )
		{
			// The instance is kept so that SpecialEnd can stop it.
			m_EffectInstance = BasicEffect.PlayEffect(this.gameObject, m_EffectToPlay, null, false, -2, false);
		}
		
		if(null != m_AudioToPlay)
		{
			m_AudioToPlay.PlayOneShot(m_AudioToPlay.clip, AudioListener.volume);
		}
		
		if(null != m_AudioEmitterToPlay)
		{
			m_AudioEmitterToPlay.Play();
		}
		
		if(m_ResetCooldowns)
		{
            bool reset = true;
            Messenger<bool>.BroadcastToAllListeners("ResetCooldowns", ref reset);
		}

        if (m_LevelUpgradeRestriction >= 0)
        {
            Messenger<int>.BroadcastToAllListeners("TutorialUpgradeRestriction", ref m_LevelUpgradeRestriction);
        }

        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (null != playerNode)
        {

            // With a spawned ship, health, regen, position and scrap changes go to the ship by
            // message. Without one, only the level gain for an inactive player applies.
            if (null != playerNode.m_SpawnedObject && null != playerNode.m_SpawnedObject.m_ShipInstance)
            {
                GameObject playerInstance = playerNode.m_SpawnedObject.m_ShipInstance.gameObject;

                if (null != playerInstance)
                {

                    if (m_PlayerRegenMod != 0.0f)
                    {
                        EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                        Messenger<EnergyPool.Type, float>.Broadcast(playerInstance, "AddEnergyRegen", ref energyType, ref m_PlayerRegenMod);
                    }

                    if (m_PlayerHealthMaxPercent < 0.999f)
                    {
                        EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                        float currentEnergy = 0;
                        float maxEnergy = 0;
                        Messenger<EnergyPool.Type, float>.Broadcast(playerInstance, "GetCurrentEnergy", ref energyType, ref currentEnergy);
                        Messenger<EnergyPool.Type, float>.Broadcast(playerInstance, "GetMaxEnergy", ref energyType, ref maxEnergy);
                        float targetEnergy = m_PlayerHealthMaxPercent * maxEnergy;
                        if (currentEnergy > targetEnergy)
                        {
                            EnergyPool.AlterEnergyParams aep = new EnergyPool.AlterEnergyParams();
                            aep.EnergyType = energyType;
                            aep.EnergyDelta = targetEnergy - currentEnergy;
                            aep.Instigator = playerInstance;
                            aep.DamageDisplay = "Tutorial";
                            aep.ProjectileRef = null;
                            aep.Team = -1;
                            aep.IsAOE = false;
                            aep.Destroyed = false;
                            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(playerInstance, "AlterEnergy", ref aep, true);
                        }
                    }

                    if (m_LockPlayerPosition)
                    {
                        Rigidbody rb = playerInstance.GetComponent<Rigidbody>();
                        if (null != rb)
                        {
                            // A bitwise OR adds the X and Y position freezes and keeps the other
                            // constraints. SpecialEnd clears only these two bits.
                            rb.constraints = rb.constraints | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY;
                        }
                    }

                    if (m_RequiresUpgradePoint && playerNode.Metrics.UpgradePoints <= 0)
                    {
                        int scrapDeposited = 0;
                        int requiredScrap = 0;
                        Messenger<int, int>.Broadcast(playerInstance, "GetDepositedScrap", ref scrapDeposited, ref requiredScrap, true);
                        // Tops deposited scrap up to the required amount. Example: 30 deposited
                        // and 100 required adds 70.
                        int scrapToAdd = requiredScrap - scrapDeposited;
                        Messenger<int>.Broadcast(playerInstance, MsgKeys.AlterDepositedScrap, ref scrapToAdd, true);
                    }
                }
            }
            else if (m_RequiresUpgradePoint && playerNode.Metrics.UpgradePoints <= 0)
            {
                NetworkObject.GainLevelForInactivePlayer(playerNode);
            }
        }
		
		if(m_SendAdventureComplete)
		{
			SendAdventureComplete();
		}
		if(m_AdventureDeath)
		{
			string defeatText = LocalizationManager.TryTranslate(m_AdventureDeathDefeatText);
			string reviveText = LocalizationManager.TryTranslate(m_AdventureDeathReviveText);
			Messenger<string, string, string>.BroadcastToAllListeners("TutorialFailEvent", ref m_GenericDismissEvent, ref defeatText, ref reviveText);
		}
		
		if(m_PlayerMaxLevel > 0)
		{
			// Set only while the popup is in effect; SpecialEnd clears it.
			sm_PlayerMaxLevel = m_PlayerMaxLevel;
		}
	}
	
	public void SpecialEnd()
	{
		// Returns early when SpecialStart never got past its wait for the ship, because nothing
		// was applied then.
		if(!m_SpecialStarted)
		{
			return;
		}
		if(m_LockControls)
		{
            bool lockControls = false;
            Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref lockControls);
			Messenger.BroadcastToAllListeners("TutorialPlayerControlsEnabled");
		}
		
		if(m_PauseGame)
		{
			// A popup that started while time was already stopped leaves the time scale as it is.
			if(m_PreviousTimeScale > 0.0f)
			{
                Time.timeScale = m_PreviousTimeScale;
			}
		}
		
		if(m_PauseAI)
		{
			bool pauseAI = false;
			Messenger<bool>.BroadcastToAllListeners("PauseAI", ref pauseAI);
		}
		
		if(m_EnableAISpawns)
		{
			// Spawning is disabled again only for a non-empty tag, although SpecialStart enabled
			// it with any tag.
			if(m_AISpawnTag != null && m_AISpawnTag.Length > 0)
			{
				bool spawningEnabled = false;
				Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref spawningEnabled, ref m_AISpawnTag);
			}
		}
		
		if(m_DestroySpawnedObjects)
		{
			if(m_AISpawnTag != null && m_AISpawnTag.Length > 0)
			{
				Messenger<string>.BroadcastToAllListeners("DestroySpawnedObjects", ref m_AISpawnTag);
			}
		}
		
		// This sends the same message as the block above, but it does not depend on
		// m_DestroySpawnedObjects.
		if(m_DestroySpawnersWithTag != null && m_DestroySpawnersWithTag.Length > 0)
		{
			Messenger<string>.BroadcastToAllListeners("DestroySpawnedObjects", ref m_DestroySpawnersWithTag);
		}
		
		if(null != m_CameraAnimation)
		{
			CameraAnimParams camAnimParams = new CameraAnimParams();
			// Sends PlayCameraAnim with no clip in place of the looping clip that SpecialStart
			// sent.
			camAnimParams.animClip = null;
			camAnimParams.relative = false;
			camAnimParams.infinite = true;
			camAnimParams.postAnimDampening = 0.0f;
			Messenger<CameraAnimParams>.BroadcastToAllListeners("PlayCameraAnim", ref camAnimParams);
		}
		
		if(null != m_EffectInstance)
		{
			BasicEffect.StopEffect(ref m_EffectInstance);
		}
		
		if(null != m_AudioToPlay)
		{
			m_AudioToPlay.Stop();
		}
		
		if(null != m_AudioEmitterToPlay)
		{
			m_AudioEmitterToPlay.Stop();
		}
		
		if(m_MaxTimeToDismiss > 0.0f)
		{
			// A time left of zero makes TutorialTimerUpdate show "!".
			float timeLeft = 0.0f;
            Messenger<string, float>.BroadcastToAllListeners(MsgKeys.MissionTimerUpdate, ref m_SequenceID, ref timeLeft );
		}
		
		if(m_PlayerMaxLevel > 0)
		{
			// Resets the shared value to 0 whether or not another popup changed it meanwhile.
			sm_PlayerMaxLevel = 0;
		}

        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (null != playerNode)
        {

            if (null != playerNode.m_SpawnedObject && null != playerNode.m_SpawnedObject.m_ShipInstance)
            {
                GameObject playerInstance = playerNode.m_SpawnedObject.m_ShipInstance.gameObject;

                if (null != playerInstance)
                {
                    if (m_PlayerRegenMod != 0.0f)
                    {
                        EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                        // Reverses the regen that SpecialStart added.
                        float minusRegen = -m_PlayerRegenMod;
                        Messenger<EnergyPool.Type, float>.Broadcast(playerInstance, "AddEnergyRegen", ref energyType, ref minusRegen);
                    }

                    if (m_LockPlayerPosition)
                    {
                        Rigidbody rb = playerInstance.GetComponent<Rigidbody>();
                        if (null != rb)
                        {
                            rb.constraints = rb.constraints & ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY);
                        }
                    }

                    if (m_PlayerAutoLevel > playerNode.Metrics.Level)
                    {
                        // Repeats the scrap top-up once per missing level. Example: level 2 with
                        // m_PlayerAutoLevel 5 runs three rounds.
                        int levelsToAdd = m_PlayerAutoLevel - playerNode.Metrics.Level;
                        for (int i = 0; i < levelsToAdd; ++i)
                        {
                            int scrapDeposited = 0;
                            int requiredScrap = 0;
                            Messenger<int, int>.Broadcast(playerInstance, "GetDepositedScrap", ref scrapDeposited, ref requiredScrap, true);
                            int scrapToAdd = requiredScrap - scrapDeposited;
                            Messenger<int>.Broadcast(playerInstance, MsgKeys.AlterDepositedScrap, ref scrapToAdd, true);
                        }
                    }
                }
            }
            else if (m_PlayerAutoLevel > playerNode.Metrics.Level)
            {
                int levelsToAdd = m_PlayerAutoLevel - playerNode.Metrics.Level;
                for (int i = 0; i < levelsToAdd; ++i)
                {
                    NetworkObject.GainLevelForInactivePlayer(playerNode);
                }
            }
        }

        if (m_LevelUpgradeRestriction >= 0)
        {
            int noRestriction = -1;
            // Sending -1 lifts the upgrade restriction.
            Messenger<int>.BroadcastToAllListeners("TutorialUpgradeRestriction", ref noRestriction);
        }
    }

	public void OnStageCompleteResponse( ref QuavaVoAPIModels.StageCompleteResponse response )
	{
		m_GotStageCompleteResponse = true;
		// Stores the response globally. CheckAdventureResults then acts only if the continue
		// message has already arrived.
		GlobalSettings.sAdventureRecentComplete = response;
		CheckAdventureResults();
		MissionManager.AdventureComplete();
		// Example: act 2 gives "act2", and act 0 uses "prologue".
		string showcase = "act" + GlobalSettings.sAdventureAct.ToString();
		if(GlobalSettings.sAdventureAct == 0)
		{
			showcase = "prologue";
		}
		FanfareManager.SetPendingFanfare(showcase);
	}
	
	public void OnTutorialNextEvent( ref string NextEventName )
	{
		if( NextEventName == m_SequenceID )
		{
			TurnOn();
		}
	}

    // Event Methods //
    public void OnActivationEvent()
    {
        TurnOn();
    }

    public void OnDismissEvent()
    {
        TurnOff();
    }

    public void TurnOn()
    {
        // Turns on only when not already active, when not yet done or retriggerable, and while the
        // tutorial is active.
        if (!m_IsActive)
        {
            if (false == m_AlreadyDone || m_CanBeRetriggered)
            {
                if (TutorialManager.IsTutorialActive())
                {
                    m_StartTime = Time.realtimeSinceStartup;
                    m_IsActive = true;
                    // The popup is marked done before the conditions check, so one skipped for
                    // failing conditions won't run again unless it is retriggerable.
                    m_AlreadyDone = true;

                    if (null != m_MetricsHook && m_MetricsHook.Length > 0)
                    {
                        if(!m_TutorialManager.HasBeenCompleted())
                        {
                            MetricsAPI.LogClientEvent(
                                "Tutorial:" + m_TutorialManager.m_TutorialCompletionAchievement.ToString() + ":" + m_MetricsHook,
                                null,
                                false);
                        }
                    }

                    // Failing conditions skip straight to the next sequence, with no panel, no
                    // side effects and no TutorialPrevPopupDismissed.
                    if (CheckConditions() == false)
                    {
                        m_IsActive = false;
                        if (null != m_NextSequence && m_NextSequence.Length > 0)
                        {
                            Messenger<string>.BroadcastToAllListeners("TutorialNextEvent", ref m_NextSequence);
                        }
                        return;
                    }
                    // The sequence is activated and the panel shown before SpecialStart, which may
                    // defer its side effects until the ship exists.
                    m_TutorialManager.ActivateSequence(m_SequenceID);
                    if (null != m_PanelComponent)
                    {
                        m_PanelComponent.BringIn();
                    }
                    SpecialStart();

                    if (m_MissionText != null && m_Conditions.PlayerHasToKillThisManyOfTheAbove > 0)
                    {
                        // Shows the count so far against the target, for example "0/3".
                        m_MissionText.Text = m_PlayerHasKilledXOfTargetPrefab.ToString() + "/" + m_Conditions.PlayerHasToKillThisManyOfTheAbove.ToString();
                    }
                }
            }
        }
    }

    public void TurnOff()
    {
        if (m_IsActive)
        {
            // Defers the dismiss; Update completes it once the minimum time has passed.
            if (m_MinTimeBeforeDismiss > 0 && m_ElapsedTime < m_MinTimeBeforeDismiss)
            {
                m_DismissPreTriggered = true;
                return;
            }

            m_IsActive = false;
            // Cancels any SpecialStart retry still waiting for the ship.
            CancelInvoke("SpecialStart");

            m_TutorialManager.DeactivateSequence(m_SequenceID);

            if (null != m_PanelComponent)
            {
                m_PanelComponent.Dismiss();
            }
            SpecialEnd();
			// Listeners hear about the dismissal before the next sequence is triggered.
			Messenger.BroadcastToAllListeners("TutorialPrevPopupDismissed");
			
			if(null != m_NextSequence && m_NextSequence.Length > 0)
			{
				Messenger<string>.BroadcastToAllListeners("TutorialNextEvent", ref m_NextSequence);
			}
        }
    }
	
	protected bool CheckConditions()
	{
		// Returns false at the first rule that fails. Null conditions always pass.
		if(m_Conditions == null)
		{
			return true;	
		}
		if(m_Conditions.PlayerMustBeBelowLevel > 1)
		{
			PlayerNode playerNode = null;
        	Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        	if (null != playerNode && playerNode.Metrics.Level >= m_Conditions.PlayerMustBeBelowLevel)
			{
				return false;
			}
		}
		if(m_Conditions.AllOfTheseObjectsMustBeAlive.Length > 0)
		{
			foreach(GameObject check in m_Conditions.AllOfTheseObjectsMustBeAlive)
			{
				if(null == check || false == check.activeInHierarchy)
				{
					return false;
				}
			}
		}
		if(m_Conditions.AnyOfTheseObjectsMustBeAlive.Length > 0)
		{
			bool foundAny = false;
			foreach(GameObject check in m_Conditions.AnyOfTheseObjectsMustBeAlive)
			{
				if(null != check)
				{
					if(true == check.activeInHierarchy)
					{
						foundAny = true;
						break;
					}
				}
			}
			if(false == foundAny)
			{
				return false;
			}
		}
        if (m_Conditions.PlayerMustHaveThisOption > 0 && !QuavaVoAPIUtilities.GetHasOption(m_Conditions.PlayerMustHaveThisOption))
        {
            return false;
        }
        if (m_Conditions.PlayerCannotHaveThisOption > 0 && QuavaVoAPIUtilities.GetHasOption(m_Conditions.PlayerCannotHaveThisOption))
        {
            return false;
        }
		return true;
	}
	
	protected void OnPlayerDestroyedEvent(ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref System.Collections.Generic.List<AggroList.DamagerInfo> assists)
	{
		if(m_IsActive && m_Conditions != null && m_Conditions.PlayerHasToKillOneOfThese.Length > 0)
		{
			bool playerDidIt = false;
			// The kill counts as the player's if the instigator is the local player, or otherwise
			// if any assist came from the local player.
			if(null != InstigatorPlayerNode && InstigatorPlayerNode.m_IsMe)
			{
				playerDidIt = true;
			}
            else if (null != assists)
			{
				foreach(AggroList.DamagerInfo info in assists)
				{
					if(null != info.DamagerPlayer && true == info.DamagerPlayer.m_IsMe)
					{
						playerDidIt = true;
						break;
					}
				}
			}
			if(playerDidIt)
			{
				PrefabPointer prefab = Destroyed.GetComponent<PrefabPointer>();
				if(null != prefab)
				{
					// Only the first matching target entry counts, so each kill adds at most one.
					foreach(PrefabPointer check in m_Conditions.PlayerHasToKillOneOfThese)
					{
						if(null != check && check.Is(prefab))
						{
							m_PlayerHasKilledXOfTargetPrefab++;
							if(m_MissionText != null && m_Conditions.PlayerHasToKillThisManyOfTheAbove > 0)
							{
								m_MissionText.Text = m_PlayerHasKilledXOfTargetPrefab.ToString() + "/" + m_Conditions.PlayerHasToKillThisManyOfTheAbove.ToString();
							}
							if(m_PlayerHasKilledXOfTargetPrefab >= m_Conditions.PlayerHasToKillThisManyOfTheAbove)
							{
								TurnOff();
							}
							break;
						}
					}
				}
			}
		}
	}
	
	protected void OnDestroyedEvent(ref GameObject Destroyed, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile)
	{
		if(m_IsActive && m_Conditions != null)
		{
			// This handler counts kills only when AnythingCanKill is set, and it ignores the
			// instigator.
			if( m_Conditions.AnythingCanKill )
			{
				PrefabPointer prefab = Destroyed.GetComponent<PrefabPointer>();
				if(null != prefab)
				{
					foreach(PrefabPointer check in m_Conditions.PlayerHasToKillOneOfThese)
					{
						if(null != check && check.Is(prefab))
						{
							m_PlayerHasKilledXOfTargetPrefab++;
							if(m_MissionText != null && m_Conditions.PlayerHasToKillThisManyOfTheAbove > 0)
							{
								m_MissionText.Text = m_PlayerHasKilledXOfTargetPrefab.ToString() + "/" + m_Conditions.PlayerHasToKillThisManyOfTheAbove.ToString();
							}
							if(m_PlayerHasKilledXOfTargetPrefab >= m_Conditions.PlayerHasToKillThisManyOfTheAbove)
							{
								TurnOff();
							}
							break;
						}
					}
				}
			}
		}
	}
	
	private void OnDestroyedEventDirect( ref GameObject Destroyed )
	{
		// Fills the arguments that the direct message lacks with null, then reuses
		// OnDestroyedEvent.
		GameObject Instigator = null;
		PlayerNode InstigatorPlayerNode = null;
		GameObject Projectile = null;
		OnDestroyedEvent(ref Destroyed, ref Instigator, ref InstigatorPlayerNode, ref Projectile);
	}
	
	private void OnAdventureCompleteContinue()
	{
		m_GotAdventureCompleteContinue = true;
		CheckAdventureResults();
	}
	
	private void CheckAdventureResults()
	{
		if(m_GotAdventureCompleteContinue && m_GotStageCompleteResponse)
		{
			// Undoes the pause that SpecialStart set, if the game is still stopped.
			if(Time.timeScale <= float.Epsilon)
			{
				if(m_PreviousTimeScale > 0.0f)
				{
                	Time.timeScale = m_PreviousTimeScale;
				}
			}
			if(GlobalSettings.sAdventureRecentComplete != null && GlobalSettings.sAdventureRecentComplete.success == true)
			{
				// A successful stage with any reward shows the scoreboard with multipliers of 1.0.
				// Other results load the main menu.
				if(GlobalSettings.sAdventureRecentComplete.XpReward > 0 || GlobalSettings.sAdventureRecentComplete.IgcReward > 0)
				{
					PanelRewardSelect.RewardMultiplers = new QuavaVoAPIModels.RewardMultipliers();
					PanelRewardSelect.RewardMultiplers.XP = 1.0f;
					PanelRewardSelect.RewardMultiplers.IGC = 1.0f;
					string tempA = string.Empty;
					string tempB = string.Empty;
					Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayMatchEndScoreboard, ref tempA, ref tempB);
				}
				else
				{
					LoadMainMenu();
				}
			}
			else
			{
				LoadMainMenu();
			}
		}
	}
	
	public static void SendAdventureComplete()
	{
		// Declares team 0 as the winner, ends the match, and requests stage completion with the
		// global adventure values. Ship and weapon IDs fall back to 0 without a player node.
		int result = 0;
		Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref result);
		Messenger.BroadcastToAllListeners("RequestEndMatch");
		PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        int shipOptionID = null != playerNode ? playerNode.Metrics.ShipOptionID : 0;
        int weaponOptionID = null != playerNode ? playerNode.Metrics.WeaponOptionID : 0;
		Messenger<int,int,int, int, int, int>.BroadcastToAllListeners("EndAPI:RequestStageComplete", 
                                                                      ref GlobalSettings.sAdventureAct, 
                                                                      ref GlobalSettings.sAdventureStage,
                                                                      ref GlobalSettings.sAdventureDifficulty, 
                                                                      ref GlobalSettings.sAdventureChallenge,
                                                                      ref shipOptionID,
                                                                      ref weaponOptionID);
		PlayerPrefs.SetInt("CheckAdventureRewards", 1);
	}
	
	public static void LoadMainMenu()
	{	
		if(null != MobileSdkManager.Instance)
		{
			// With a MobileSdkManager present, the scene load runs as the interstitial's callback.
			MobileSdkManager.Instance.ShowGameplayInterstitial(LoadMainMenuActual);
		}
		else
		{
			LoadMainMenuActual();
		}
	}
	
	private static void LoadMainMenuActual()
	{
		UserPressedExit.LoadScene("UI - Main Menu");
	}
}
