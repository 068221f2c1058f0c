/*
 * Spawns prefabs picked at random from m_SpawnablePrefabs, keeps the number alive under a cap, and
 * places them inside the spawner's collider bounds. Spawn checks the cap, rolls for a prefab the
 * current player level allows, and instantiates it through uLink on a server or locally otherwise.
 * OnSpawnableSpawned then does the bookkeeping and positioning. Destroy messages lower the alive
 * count only for objects this spawner made. Listeners for destroy, player-count and level-up
 * messages exist only between OnEnable and OnDisable, so a disabled spawner stops tracking.
 */
using UnityEngine;
using System.Collections.Generic;

// A basic spawner script, generally a child and inside a specified area. Spawns a prefab of diff. types
// whenever called.
	
public class Spawner : uLink.MonoBehaviour
{
    // Messenger keys that spawners listen on (sent by TutorialManager, GameMode and the triggers).
    public static string kEnableAISpawningMessage = "SetAISpawningEnabled";
    public static string kSetTutorialModeMessage = "SetTutorialMode";

    //list of prefabs to spawn as the UberObjects.
    public Spawnable[] m_SpawnablePrefabs;

    public LayerMask m_CollisionFilter;  //used when finding positions off the bat, avoid spawning in walls and such

    protected int m_NumSpawnablesSpawned;   //just a good marker for doing subclasses, not implemented in base
    /// <summary>
    /// Raised in OnSpawnableSpawned and lowered by the private OnSpawnableDestroyed when this
    /// spawner is the origin; Spawn compares it with the cap.
    /// </summary>
    protected int m_NumSpawnablesAlive;

    /// <summary>
    /// Spawn adds the player and level scalars to this base and clamps the sum at 0.
    /// </summary>
    public int m_MaxNumberAlive = 0;      //cap on number that can be spawned alive at any time
    /// <summary>
    /// How many prefab rolls Spawn makes looking for one whose m_MinimumLevel the current player
    /// level meets; the position search has its own limit.
    /// </summary>
    public int m_MaxRandomAttempts = 10;
    public bool m_PreRandomPosition;		   //by default (false) object has a chance to get a valid position in its OnSpawned call.

    /// <summary>
    /// Extra cap per connected player, for example 3 players times 2 gives 6 more; only spawners
    /// tagged PlayerSpawner receive player counts.
    /// </summary>
    public int m_NumberPerPlayer = 0;
    /// <summary>
    /// Multiplied by the highest player level seen, for example 2 per level at level 4 gives 8
    /// more.
    /// </summary>
    public int m_NumberPerLevel = 0;
    public bool m_SpawnAtZeroHeight = false;
    /// <summary>
    /// Stamped on each spawned Spawnable and passed along when the object is instantiated.
    /// </summary>
    public int m_Team = -1;
    public string m_SpawnerTag = string.Empty;

    private int m_NumberLevelScalar = 0;
    private int m_PlayerScalar = 0;
    /// <summary>
    /// Starts at 1 and only rises, so the level scalar never shrinks.
    /// </summary>
    private int m_CurrentPlayerLevel = 1;

    /// <summary>
    /// Objects added in OnSpawnableSpawned and removed when a destroy message names this spawner as
    /// origin.
    /// </summary>
    protected HashSet<GameObject> m_SpawnedObjects = new HashSet<GameObject>();

    // Use this for initialization
    public virtual void Awake()
    {
    }

    // Use this for initialization
    public virtual void Start()
    {

    }

    /// <summary>
    /// Hook for subclasses, called after the count and set have been updated.
    /// </summary>
    protected virtual void OnSpawnableDestroyed(ref GameObject Spawnable)
    {
        // Implement in subclasses that need to handle per-spawn/kill events
    }

    protected virtual void OnEnable()
    {
        // This three-argument handler is the private overload below, which filters by origin
        // before calling the hook above.
        Messenger<GameObject, GameObject, int>.AddListener(gameObject, MsgKeys.SpawnableDestroyed, OnSpawnableDestroyed);

        if (gameObject.CompareTag("PlayerSpawner")) {
            Messenger<int>.AddListener(gameObject, MsgKeys.PlayersConnected, OnPlayersConnected);
        }
        
        Messenger<int>.AddListener(gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
    }

    protected virtual void OnDisable()
    {
        Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, MsgKeys.SpawnableDestroyed, OnSpawnableDestroyed);

        if (gameObject.CompareTag("PlayerSpawner")) {
            Messenger<int>.RemoveListener(gameObject, MsgKeys.PlayersConnected, OnPlayersConnected);
        }
        
        Messenger<int>.RemoveListener(gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
    }

    protected virtual void OnPlayersConnected(ref int Players)
    {
        // Replaces rather than adds, for example 4 players times 3 per player sets 12.
        m_PlayerScalar = Players * m_NumberPerPlayer;
    }

    public virtual void OnPlayerLevelUp(ref int Level)
    {
        // Equal or lower levels are ignored.
        if (Level > m_CurrentPlayerLevel) {
            m_CurrentPlayerLevel = Level;
            m_NumberLevelScalar = m_NumberPerLevel * m_CurrentPlayerLevel;
        }
    }

    /// <summary>
    /// Returns whichever element the set enumerates first, or null when the set is empty.
    /// </summary>
    public GameObject GetObjectFromSpawnedObjects()
    {
        foreach (GameObject spawnedObj in m_SpawnedObjects) {
            return spawnedObj;
        }

        return null;
    }

    /// <summary>
    /// Hands out the live set itself, so a caller's changes alter this spawner's tracking.
    /// </summary>
    public HashSet<GameObject> GetSpawnedObjects()
    {
        return m_SpawnedObjects;
    }

    //Methods used to determine locations
    protected virtual Vector3 GetNewObjectPosition(float fRadius)
    {
        // Without a collider both corners stay at zero, so the search is pinned to x = 0, y = 0.
        Vector3 spawnAreaMin = new Vector3();
        Vector3 spawnAreaMax = new Vector3();

        if (null != collider) {
            spawnAreaMin = collider.bounds.min;
            spawnAreaMax = collider.bounds.max;
        }

        return GetSpawnLocationInRange(spawnAreaMin, spawnAreaMax, fRadius);
    }

    /// <summary>
    /// Rolls x and y inside Min..Max and tests a sphere of fRadius there against m_CollisionFilter.
    /// An axis where Max is below Min keeps its previous value, which starts at 0.
    /// </summary>
    protected Vector3 GetSpawnLocationInRange(Vector3 Min, Vector3 Max, float fRadius)
    {
        Vector3 spawnLoc = new Vector3();

        int numTries = 0;
        bool tryAgain = true;

        // The overlap test runs at z = -fRadius, then the returned point has z reset to 0.
        spawnLoc.z = -fRadius; //climb until we find some room

        while (tryAgain) {
            if (Max.x >= Min.x)
                spawnLoc.x = Random.Range(Min.x, Max.x);

            if (Max.y >= Min.y)
                spawnLoc.y = Random.Range(Min.y, Max.y);

            tryAgain = Physics.CheckSphere(spawnLoc, fRadius, m_CollisionFilter);

            // Checked before the increment, so the 34th test ends the loop either way, returning
            // the last roll even if it overlaps.
            if (numTries > 32) {
                Debug.Log("Spawner unable to find a valid position, radius" + fRadius + ", lastpos:" + spawnLoc);
                break;
            }

            ++numTries;
        }

        spawnLoc.z = 0.0f;

        return spawnLoc;
    }

    protected virtual void AssignNewObjectPosition(GameObject NewObject)
    {
        // Radius 10 without a collider; otherwise half the bounds diagonal, for example extents
        // (1, 2, 2) give 3.
        float fRadius = 10.0f;

        if (null != NewObject.collider) {
            fRadius = NewObject.collider.bounds.extents.magnitude;
        }

        Vector3 spawnLoc = GetNewObjectPosition(fRadius);
        // The spawner's own depth replaces the search's z.
        spawnLoc.z = transform.position.z;

        // Moves the physics body as well as the transform.
        if (null != NewObject.rigidbody) {
            NewObject.rigidbody.position = spawnLoc;
        }

        NewObject.transform.position = spawnLoc;
        NewObject.transform.rotation = transform.rotation;
    }

    /// <summary>
    /// Order matters: the object is counted, recorded and told its team and OnSpawned before being
    /// moved, so OnSpawned sees the pre-position location when m_PreRandomPosition is false.
    /// </summary>
    protected virtual void OnSpawnableSpawned(GameObject NewObject)
    {
        ++m_NumSpawnablesSpawned;
        ++m_NumSpawnablesAlive;

        try {
            m_SpawnedObjects.Add(NewObject);
        } catch {
            Debug.LogWarning("Spawner cannot add Spawned Object to list (" + NewObject.name + ") - already in it");
        }

        // The spawned object must carry a Spawnable component.
        Spawnable SpawnComp = NewObject.GetComponent<Spawnable>();

        SpawnComp.m_Team = m_Team;
        SpawnComp.OnSpawned(gameObject);

        if (!m_PreRandomPosition) {
            AssignNewObjectPosition(NewObject);
        }
    }

    public virtual void Spawn()
    {
        // Don't activate _anything_ unless alive limit is under max
        int MaxAlive = Mathf.Max(0, m_MaxNumberAlive + m_PlayerScalar + m_NumberLevelScalar);

        if (m_NumSpawnablesAlive >= MaxAlive) {
            return;
        }

        if (null != m_SpawnablePrefabs) {
            bool KeepTrying = false;
            int RollIndex = 0;

            // KeepTrying turns true once an eligible prefab is rolled, which ends the loop; if
            // none qualifies within m_MaxRandomAttempts rolls nothing spawns.
            for (int Attempts = 0; Attempts < m_MaxRandomAttempts && !KeepTrying; ++Attempts) {
                RollIndex = Random.Range(0, m_SpawnablePrefabs.Length);

                if (m_CurrentPlayerLevel >= m_SpawnablePrefabs[RollIndex].m_MinimumLevel) {
                    KeepTrying = true;
                }
            }

            if (KeepTrying) {
                GameObject NewObject = SpawnPrefab(m_SpawnablePrefabs[RollIndex]);
                OnSpawnableSpawned(NewObject);

                // Runs after OnSpawnableSpawned placed the object, so it overrides the spawner's
                // depth.
                if (m_SpawnAtZeroHeight) {
                    Vector3 SpawnPosition = NewObject.transform.position;
                    SpawnPosition.z = 0.0f;

                    NewObject.transform.position = SpawnPosition;
                }
            }
        }
    }

    //spawns object, put at world position with world ref frame
    protected GameObject SpawnPrefab(Spawnable objectToSpawn)
    {
        // Kept far off screen until AssignNewObjectPosition moves it, unless m_PreRandomPosition
        // positions it now.
        Vector3 SpawnLoc = new Vector3(-99999.0f, -99999.0f, 0.0f);  //off screen by default 

        float fRadius = 10.0f;

        if (null != objectToSpawn.gameObject.collider) {
            fRadius = objectToSpawn.gameObject.collider.bounds.extents.magnitude;
        }

        if (m_PreRandomPosition) {
            SpawnLoc = GetNewObjectPosition(fRadius);
        }

        return SpawnPrefab(objectToSpawn, SpawnLoc);
    }

    //spawns object, put at world position with world ref frame
    protected GameObject SpawnPrefab(Spawnable objectToSpawn, Vector3 spawnLoc)
    {
        // Rotation follows the sign of x: negative x gets identity, otherwise 180 degrees about z.
        // The default off-screen spot (x = -99999) gets identity.
        return SpawnPrefab(objectToSpawn, spawnLoc, spawnLoc.x < 0 ? Quaternion.identity : Quaternion.Euler(0, 0, 180));
    }

    protected GameObject SpawnPrefab(Spawnable objectToSpawn, Vector3 spawnLoc, Quaternion Rotation)
    {
        Vector3 CurrentPosition = spawnLoc;
        GameObject NewObj;

        // Networked instantiation only on a server or cell server and only for prefabs with a
        // NetworkView; otherwise the local copy gets the team by a SetTeam broadcast to itself.
        if (uLink.Network.isServerOrCellServer && objectToSpawn.GetComponent<uLink.NetworkView>()) {
            NewObj = uLink.Network.Instantiate(objectToSpawn.gameObject, CurrentPosition, Rotation, 0, m_Team);
        }
        else {
            NewObj = Instantiate(objectToSpawn.gameObject, CurrentPosition, Rotation) as GameObject;
            Messenger<int>.Broadcast(NewObj, MsgKeys.SetTeam, ref m_Team);
        }

        // Links the instance back to the prefab it came from.
        PrefabPointer.SetPrefab(NewObj, objectToSpawn.gameObject);

        return NewObj;
    }

    private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam)
    {
        // Instance IDs are compared so a spawner only counts its own objects; a null origin is
        // ignored.
        if (null != SpawnerOrigin && gameObject.GetInstanceID() == SpawnerOrigin.GetInstanceID()) {
            --m_NumSpawnablesAlive;
            m_SpawnedObjects.Remove(Spawnable);
            OnSpawnableDestroyed(ref Spawnable);
        }
    }
}
