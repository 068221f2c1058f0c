using UnityEngine;

/// <summary>
/// Spawns m_BatchSize units plus a level bonus every m_SpawnTimeInterval seconds,
/// m_NumBatchesToSpawn times or forever at -1. Spawning runs only on the server or when not
/// connected as a client.
/// </summary>
public class BatchSpawner : Spawner {

	// The number of batches to spawn. Batch spawner will terminate once this number
	// of batches has spawned. Set to -1 to run indefinitely.
	public int		m_NumBatchesToSpawn = 1;
	// The number of units to spawn in a single batch.
	public int 		m_BatchSize = 1;
	// Additional number of units in batch that is scaled by the level of the host
	public int		m_BatchSizePerLevel;
	// The time between each spawning event.
	public float	m_SpawnTimeInterval;
	// Whether this script is run in the tutorial or not. If so, it will do various things to tweak numbers depending
	// on whether it's the first or second half of the tutorial.
	public bool		m_TutorialMode;
	// If this script is run in the tutorial, this is the level that the tutorial begins on. This is basically to tweak numbers such as spawn counts depending
	// on what part of the tutorial we're in.
	public int		m_TutorialLevelOffset = 4;
	// The time before the first spawning event.
	public float	m_InitialDelay;
	// The time left until the next spawning event.
	public float	m_SpawnTimeRemaining;
	// Scalar representation cached by the batch spawner when requested by events.
	private int		m_BatchLevelScalar;
	// Determines whether or not this spawner is active at the start.
	public bool		m_ActiveAtStart = true;
	// Timer to determine next bast spawning event.
	private Timer	m_SpawnTimer;
	// Paused flag.
	private bool	m_Paused;
	// Which targets to assign the thing we're spawning. It will find the first one that's set to IsTargetEnabled.
	public Transform[]	m_Targets;
	// The 2nd level conditional targets to assign the thing we're spawning.  This one will pick a random destination.
	public Transform[]	m_SecondaryTargets;
	// Which patrol points to assign the thing we're spawning.
	public Transform[]	m_Patrols;
	// How far away to randomly find patrol points.
	public float		m_PatrolDistance;
	// Whether or not we spawn AI (to control enabling of the AI).
	public bool		m_SpawnsAI;
	// The SpriteText object who's text we should update to reflect the number of objects we currently have alive.
	public SpriteText m_SpriteTextStatus;
	public UIProgressBar m_UIProgressBarStatus;
	private int	m_NumberOfSpawnedKilled = 0;
	private int	m_TotalNumberToBeKilled = 0;

	public string m_MessageSentWhenSpawnerEmpty = string.Empty;
	Spawnable m_LastSpawned;
	EnergyPool m_LastSpawnedEnergyPool;
	
	public string TagToSpawnWith = string.Empty;
	
	
	// Whether the spawner is active or not. m_ActiveAtStart sets this as a sensible default.
	private bool m_IsActive = true;
	
	
	/// <summary>
	/// Use this for initialization
	/// </summary>
	public override void Awake () {		
		base.Awake();
		m_IsActive = m_ActiveAtStart;
		if (uLink.Network.isServerOrCellServer) {
			// The server waits for OnPlayersConnected to report at least one player before
			// spawning.
			m_Paused = true;
		}
		
		// Counted once from the base batch size; level bonuses are not included. Example: 3
		// batches of 4 shows "0/12".
		m_TotalNumberToBeKilled = m_NumBatchesToSpawn * m_BatchSize;
		
		if (null != m_SpriteTextStatus)
		{
			m_SpriteTextStatus.Text = m_NumberOfSpawnedKilled + "/" + m_TotalNumberToBeKilled;	
		}
	}
	
	/// <summary>
	/// Sets up the spawn timer.
	/// </summary>
	public override void Start () {		
		base.Start();
		// Update uses the same condition, so the timer exists wherever it is advanced.
		if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected) {
			m_SpawnTimer = new Timer( m_SpawnTimeInterval, false );
			// The first spawn comes after m_InitialDelay, and later ones every
			// m_SpawnTimeInterval.
			m_SpawnTimer.SetRemaining(m_InitialDelay);
		}
	}
	
	// Determine the batch level scaling factor when the game goes throught the bracket system. Additivity for each
	// batch level added is set by designers in "m_BatchSizePerLevel".
	public override void OnPlayerLevelUp(ref int Level)
	{
		base.OnPlayerLevelUp(ref Level);
		if (m_TutorialMode) {
			// Example: with an offset of 4 and 2 per level, level 6 gives 2 * (6 - 4) = 4 extra
			// units. Level 4 or lower gives none.
			if (Level > m_TutorialLevelOffset) {
				m_BatchLevelScalar = m_BatchSizePerLevel*(Level - m_TutorialLevelOffset); 
			} else {
				m_BatchLevelScalar = 0;
			}
		}
		else
			m_BatchLevelScalar = m_BatchSizePerLevel * Level; 
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// Listeners are added only when m_SpawnsAI is true at enable time, and OnDisable removes
		// them under the same test.
		if (m_SpawnsAI) {
			Messenger<bool, string>.AddListener( gameObject, Spawner.kEnableAISpawningMessage, OnSetAISpawningEnabled );
			Messenger<bool>.AddListener( gameObject, Spawner.kSetTutorialModeMessage, OnSetTutorialMode );
			Messenger<GameObject, GameObject>.AddListener( gameObject, "UpdateSpawnerTarget", OnUpdateSpawnerTarget );
		}
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		if (m_SpawnsAI) {
			Messenger<bool, string>.RemoveListener( gameObject, Spawner.kEnableAISpawningMessage, OnSetAISpawningEnabled );
			Messenger<bool>.RemoveListener( gameObject, Spawner.kSetTutorialModeMessage, OnSetTutorialMode );
			Messenger<GameObject, GameObject>.RemoveListener( gameObject, "UpdateSpawnerTarget", OnUpdateSpawnerTarget );
		}
	}
	
	// Determine whether the spawner should spawn. It will not if no players are connected.
	protected override void OnPlayersConnected(ref int Players)
	{
		base.OnPlayersConnected( ref Players );
		// A player count of zero or less pauses spawning.
		m_Paused = Players < 1;
	}
	
	/// <summary>
	/// Update is called once per frame. Will spawn batches at the rate specified. Designers can set how many batches to spawn and
	/// how many units to spawn per batch.
	/// </summary>
	public void Update () {
		// Disable spawning if we're the client. This is a broadcast script. Only the server broadcasts, the clients just listen.
		if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected) {
			// Only update the timer if the spawner is not paused and is also active.
			if (!m_Paused && m_IsActive) {
				// -1 never counts down, and 0 stops spawning.
				if (m_NumBatchesToSpawn == -1 || m_NumBatchesToSpawn > 0) {
					m_SpawnTimer.Update( Time.deltaTime );
					if( m_SpawnTimer.GetIsElapsed() ) {
						// Spawn
						// Spawned units == BatchSize + number of units per level
						 for( int i = 0; i < m_BatchSize+m_BatchLevelScalar; ++i ) {
						 	Spawn();
						 }
						// This guard keeps -1 from being decremented. Example: m_BatchSize 3 with
						// a level bonus of 4 spawned 7 units in this batch.
						if (m_NumBatchesToSpawn > 0) {
							--m_NumBatchesToSpawn;
						}
						// Reset timer to counttdown until next spawn event.
						m_SpawnTimer.Reset();
					}
				}
			}
		}
		// Shows the health fraction of the most recent spawn only. A zero m_Max is skipped to
		// avoid dividing by it.
		if (null != m_UIProgressBarStatus &&
		    null != m_LastSpawned &&
		    null != m_LastSpawnedEnergyPool &&
			0 != m_LastSpawnedEnergyPool.m_Max) {
			m_UIProgressBarStatus.Value = m_LastSpawnedEnergyPool.m_Current / m_LastSpawnedEnergyPool.m_Max;
		}
	}
	
	// Tells the spawner to spawn or not. 
	public void OnSetAISpawningEnabled( ref bool IsEnabled, ref string SpawnerTag ) {
		// An empty tag addresses every spawner; otherwise it must equal m_SpawnerTag.
		if( SpawnerTag != string.Empty && SpawnerTag != m_SpawnerTag )
		{
			return;
		}
		
		m_IsActive = IsEnabled;
	}
	
	// Tells the spawner to spawn differently depending on whether the game is in the first half (NOT tutorialMode) of the tutorial, or the second half (tutorialMode).
	public void OnSetTutorialMode( ref bool IsTutorial ) {
		m_TutorialMode = IsTutorial;
	}

	protected override void OnSpawnableSpawned(GameObject NewObject)
	{
		base.OnSpawnableSpawned( NewObject );
		
		if (TagToSpawnWith != string.Empty)
		{
			NewObject.tag = TagToSpawnWith;
		}
		
		m_LastSpawned = NewObject.GetComponent<Spawnable>();
		if (null != m_LastSpawned) {
			m_LastSpawnedEnergyPool = m_LastSpawned.GetComponent<EnergyPool>();
		}
		
		// Empty arrays send nothing, leaving the spawned object's own targets in place.
		if( m_Targets.Length > 0 )
		{
			Messenger<Transform[]>.Broadcast( NewObject, "SetTargets", ref m_Targets, true );
		}
		
		if( m_SecondaryTargets.Length > 0 )
		{
			Messenger<Transform[]>.Broadcast( NewObject, "SetSecondaryTargets", ref m_SecondaryTargets, true );
		}

		if( m_Patrols.Length > 0 )
		{
			Messenger<Transform[], float>.Broadcast( NewObject, "SetPatrols", ref m_Patrols, ref m_PatrolDistance, true );
		}
	}

	protected void OnUpdateSpawnerTarget(ref GameObject OldObj, ref GameObject NewObj)
	{
		// Every slot that points at OldObj is replaced, so NewObj must not be null when any slot
		// matches.
		for( int index = 0; index < m_Targets.Length; ++index )
		{
			if (null != m_Targets[index] && m_Targets[index].gameObject == OldObj) {
				m_Targets[index] = NewObj.transform;
			}
		}
		
		for( int index = 0; index < m_SecondaryTargets.Length; ++index )
		{
			if (null != m_SecondaryTargets[index] && m_SecondaryTargets[index].gameObject == OldObj) {
				m_SecondaryTargets[index] = NewObj.transform;
			}
		}
		
		
		for ( int index = 0; index < m_Patrols.Length; ++index ) {
			if (null != m_Patrols[index] && m_Patrols[index].gameObject == OldObj) {
				m_Patrols[index] = NewObj.transform;
			}
		}
	}
	
	protected override void OnSpawnableDestroyed(ref GameObject Spawnable)
	{
		++m_NumberOfSpawnedKilled;
		
		if (null != m_SpriteTextStatus)
		{
			m_SpriteTextStatus.Text = m_NumberOfSpawnedKilled + "/" + m_TotalNumberToBeKilled;	
		}
		// With -1 batches the count never reaches 0, so the empty message is never sent.
		if( m_NumSpawnablesAlive <= 0 && m_NumBatchesToSpawn == 0 && null != m_MessageSentWhenSpawnerEmpty && m_MessageSentWhenSpawnerEmpty.Length > 0)
		{
			// Deferred with Invoke rather than sent during the destroy callback.
			Invoke("DelayedSpawnerDestroyMessage", 0.001f);
		}
	}
	
	private void DelayedSpawnerDestroyMessage()
	{
		Messenger.BroadcastToAllListeners(m_MessageSentWhenSpawnerEmpty);
	}
	
	public void TriggerSpawn(bool TriggerStatus)
	{
		// m_SpawnTimer exists only where Start created it, so call this on the server or offline.
		// Setting 0 remaining lets the next unpaused Update spawn at once.
		m_IsActive = TriggerStatus; 
		if (TriggerStatus) {
			// Set the timer to reset on the next update.
			m_SpawnTimer.SetRemaining( 0.0f );
		}
	}
}
