/*
 * Spawns projectiles when fired and keeps the instance IDs of the ones it spawned, so it can
 * count, recall or destroy them later. DoActualFire either builds a projectile through
 * CreateProjectile, or, on a connected client whose prefab only the server creates, just counts
 * the use. IDs join m_ListSpawned through the OnSpawnableCreated message and leave through
 * OnSpawnableDestroyed or debris-shield capture, and each removal lowers m_NumActiveUses. With
 * return-after-hit set, m_HasReturned blocks firing until a ProjectileReturned message arrives. A
 * second fire press either destroys all spawned projectiles or sends the latest one back with
 * altered drag and thrust.
 */
using System.Collections;
using uLink;
using UnityEngine;
using Random = UnityEngine.Random;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;

public class LoadoutLauncher : Loadout
{
    /// <summary>
    /// Chooses the spawn rotation in CreateProjectile; NONE keeps Quaternion.identity.
    /// </summary>
    public enum RotationInheritValue
    {
        NONE,
        FULL,
        ONLY_Z,
        LOCAL,
        RANDOM
    }

    /// <summary>
    /// The latest projectile this loadout created; HandleProjectileDestroyed clears it when its
    /// instance ID is destroyed, and return and gold-pickup logic act on it.
    /// </summary>
    private Projectile m_projectileFired;
    public Projectile m_ProjectilePrefab;
    public bool m_ReturnAfterHit;
    public float m_ReturnDrag;
    public float m_ReturnRotatePowerPercentChange;
    public float m_ReturnThrustPowerPercentChange;
    public bool m_ReturnOnSecondFire;
    public bool m_ReturnOnSecondFireDestroy;
    public bool m_ReturnUsesInstantRotation;
    public float m_ForceReturnAfterTime;
    public RotationInheritValue m_ProjectileRotationInherit = RotationInheritValue.ONLY_Z;
    public bool m_FireOnGoldPickup;
    public float m_GoldPickupModifier = 1f;
    public bool m_IsBuildUp;
    public Projectile[] m_BuildUpProjectilePrefab;
    public bool m_PreloadProjectile = true;
    public bool m_PreloadProjectileSticky = true;

    /// <summary>
    /// Boxed int instance IDs in the order their creation was reported, so index 0 is the oldest,
    /// which use cycling destroys.
    /// </summary>
    protected ArrayList m_ListSpawned = new ArrayList();
    /// <summary>
    /// Set in Start; true when only the server creates this prefab, so connected clients spawn
    /// nothing locally.
    /// </summary>
    protected bool m_OnlyServer;
    /// <summary>
    /// Stops the return modifiers and the destroy broadcast from running more than once per shot;
    /// reset on each fire and on return.
    /// </summary>
    private bool m_ReturnFired;
    /// <summary>
    /// False while a return-after-hit projectile is out; CanFire refuses until OnProjectileReturned
    /// sets it back.
    /// </summary>
    private bool m_HasReturned = true;

    public override void Awake()
    {
        base.Awake();
        // Preloading happens only in offline mode and only outside a scene whose name contains
        // "main menu".
        if (OfflineManager.IsOfflineMode() && !Application.loadedLevelName.ToLower().Contains("main menu"))
        {
            PreloadProjectile(m_ProjectilePrefab);
        }
    }

    public void PreloadProjectile(Projectile prefab)
    {
        if (null == prefab || !m_PreloadProjectile) return;

        // Pool size follows fire rate: a cooldown of 0.25 s gives 4, 0.1 s gives 10 clamped to 5,
        // and 2 s gives 0 clamped to 1.
        int preCacheNum = Mathf.Clamp((int)(1.0f / m_Cooldown), 1, 5);
        BasicEffect.PreCacheBasicEffect(prefab.m_HitEffect, preCacheNum);
        BasicEffect.PreCacheBasicEffect(prefab.m_HitEffectOriginator, preCacheNum);
        BasicEffect.PreCacheBasicEffect(prefab.m_DeathEffect, preCacheNum);

        // Networked prefabs online come from Network.Instantiate rather than the pool, so only the
        // others are preallocated.
        if (null == (prefab.GetComponent<NetworkView>()) || OfflineManager.IsOfflineMode())
        {
            GameObjectPoolManager.Preallocate(prefab.gameObject, preCacheNum, false);
        }
			
        // Also preloads the sticky projectile this prefab spawns; the self-reference check stops a
        // prefab naming itself from recursing forever.
        if (null != prefab.m_SpawnStickyProjectile && prefab.m_SpawnStickyProjectile != prefab && m_PreloadProjectileSticky)
        {
            PreloadProjectile(prefab.m_SpawnStickyProjectile);
        }
    }

    /// <summary>
    /// Resets the per-use state before the base class initialises.
    /// </summary>
    protected override void Init()
    {
        m_OnlyServer = false;
        m_ListSpawned = new ArrayList();
        m_projectileFired = null;
        m_HasReturned = true;
        m_ReturnFired = false;
        base.Init();
    }

    public override void Start()
    {
        if (null != m_ProjectilePrefab)
        {
            m_OnlyServer = NetworkHelpers.IsServerOnlyCreation(m_ProjectilePrefab.gameObject);
        }

        base.Start();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Every listener added here is removed in OnDisable, which also cancels any pending timed
        // ForceReturn.
        Messenger<GameObject, GameObject>.AddListener(gameObject, "OnSpawnableCreated", OnSpawnableCreated);
        Messenger<GameObject, GameObject, int>.AddListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
        Messenger.AddListener(gameObject, "DestroyAutoFire", OnDestroyAutoFire);
        Messenger.AddListener(gameObject, "ProjectileReturned", OnProjectileReturned);
        Messenger<GameObject, GameObject, Loadout>.AddListener(gameObject, "PreAddedToDebrisShield", OnPreAddedToDebrisShield);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Messenger<GameObject, GameObject>.RemoveListener(gameObject, "OnSpawnableCreated", OnSpawnableCreated);
        Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
        Messenger.RemoveListener(gameObject, "DestroyAutoFire", OnDestroyAutoFire);
        Messenger.RemoveListener(gameObject, "ProjectileReturned", OnProjectileReturned);
        Messenger<GameObject, GameObject, Loadout>.RemoveListener(gameObject, "PreAddedToDebrisShield", OnPreAddedToDebrisShield);

        CancelInvoke("ForceReturn");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Broadcasts destruction of every spawned projectile, then forgets their IDs.
        DestroyAllofMyProjectiles();
        m_ListSpawned.Clear();
    }

    protected override void OnPoolDestroy()
    {
        base.OnPoolDestroy();

        DestroyAllofMyProjectiles();
        m_ListSpawned.Clear();
    }

    public override bool HasAnySpecialFireTriggers()
    {
        return base.HasAnySpecialFireTriggers() || m_FireOnGoldPickup;
    }

    /// <summary>
    /// Cloaking recalls or destroys whatever is out, through the same path as a second fire press.
    /// </summary>
    public override void OnCloak()
    {
        ForceReturn();
    }

    /// <summary>
    /// Returns true when a fire press is used up as a recall or destroy instead of a new shot. Only
    /// the first press after a shot applies the changes; later presses still return true while
    /// spawned IDs remain.
    /// </summary>
    protected override bool TestForReturnFire()
    {
        if (m_ReturnOnSecondFire && !m_HasReturned)
        {
            if (m_ReturnOnSecondFireDestroy && m_ListSpawned.Count > 0)
            {
                if (!m_ReturnFired)
                {
                    m_ReturnFired = true;
                    // A connected client of server-only projectiles broadcasts nothing here.
                    if (!m_OnlyServer || !Network.isClient || Network.status != NetworkStatus.Connected)
                    {
                        DestroyAllofMyProjectiles();
                    }
                }
                return true;
            }
            else if (m_projectileFired != null)
            {
                if (!m_ReturnFired)
                {
                    m_ReturnFired = true;

                    //change drag back on return.
                    if (null != m_projectileFired.rigidbody)
                    {
                        // Drag, rotate power and speed are changed only once per shot because
                        // m_ReturnFired is checked first.
                        m_projectileFired.rigidbody.drag = m_ReturnDrag;
                    }

                    Thruster thrustInfo = m_projectileFired.GetComponent<Thruster>();

                    if (thrustInfo != null)
                    {
                        if (m_ReturnRotatePowerPercentChange != 0.0f)
                        {
                            // Percent changes scale the current value: rotate power 200 with +50
                            // becomes 300, and with -25 becomes 150.
                            thrustInfo.m_RotatePower += (thrustInfo.m_RotatePower * (m_ReturnRotatePowerPercentChange / 100.0f));
                        }

                        if (m_ReturnThrustPowerPercentChange != 0.0f)
                        {
                            thrustInfo.m_MaxNormalSpeed += (thrustInfo.m_MaxNormalSpeed * (m_ReturnThrustPowerPercentChange / 100.0f));
                        }

                        if (m_ReturnUsesInstantRotation)
                        {
                            // A zero auto-rotate time together with desired-angle rotation turns
                            // the projectile to face home at once.
                            thrustInfo.m_AutoRotateTime = 0.0f; //instant.
                            m_projectileFired.m_UseDesiredAngleRotation = true;
                        }
                    }
                }

                // Recall is requested only once; if the projectile is already returning, control
                // falls through to the base test.
                if (!m_projectileFired.IsReturningToFirer())
                {
                    m_projectileFired.ReturnToFiringShip();
                    return true;
                }
            }
        }

        return base.TestForReturnFire();
    }

    protected override bool CanFire()
    {
        // Blocks firing while a return-after-hit projectile has not come back.
        if (!m_HasReturned)
        {
            return false;
        }

        return base.CanFire();
    }

    public override void DoActualFire()
    {
        // Server will handle actual creation
        if (m_OnlyServer && Network.isClient && Network.status == NetworkStatus.Connected)
        {
            // No local projectile exists on this path, but the use is still counted so active-use
            // limits match the server.
            m_FireFailureSpazTimer.Reset();
            ++m_NumActiveUses;
        }
        else
        {
            m_projectileFired = CreateProjectile();

            if (null != m_projectileFired)
            {
                // Use cycling: with m_MaxActiveUses 3 and 3 already out, the oldest ID,
                // m_ListSpawned[0], is destroyed before the new shot is counted.
                if (m_CycleUses && m_ListSpawned.Count > 0 && m_NumActiveUses >= m_MaxActiveUses)
                {
                    int destroyThisID = (int)m_ListSpawned[0];
                    Messenger<int, bool>.BroadcastToAllListeners("DestroyProjectile", ref destroyThisID, ref m_CycleUsesSilently);
                }

                // The owner is credited as the firer when set; otherwise this object is.
                m_projectileFired.OnFired(this, null != m_Owner ? m_Owner : gameObject);

                ++m_NumActiveUses;

                if (m_ForceReturnAfterTime > 0.0f)
                {
                    CancelInvoke("ForceReturn");
                    // Restarts the timer, so only the latest shot's force return is pending.
                    Invoke("ForceReturn", m_ForceReturnAfterTime);
                }
            }
        }

        // These flags are set on both paths, including the client path that created nothing.
        if (m_ReturnAfterHit)
        {
            m_HasReturned = false;
        }
        if (m_ReturnOnSecondFire)
        {
            m_ReturnFired = false;
        }

        base.DoActualFire();
    }

    protected override void DecrementChargesOnFire()
    {
        // Build-up firing uses up all charges at once, unless auto-fire-once is on.
        if (m_IsBuildUp)
        {
            if (!m_AutoFireOnce)
            {
                m_NumCharges = 0;
            }
        }
        else
        {
            base.DecrementChargesOnFire();
        }
    }

    protected override void IncrementCharges()
    {
        // Charges are added only below the maximum; in build-up auto-fire mode each new charge
        // fires straight away.
        if (m_NumCharges < m_MaxCharges)
        {
            base.IncrementCharges();

            if (m_IsBuildUp && m_AutoFireOnce)
            {
                Fire();
            }
        }
    }


    public override bool ShouldAIFire(bool targetLocked, float distanceToTarget, float targetDOT)
    {
        return base.ShouldAIFire(targetLocked, distanceToTarget, targetDOT);
    }

    protected virtual Projectile CreateProjectile()
    {
        Projectile projectile = null;

        Projectile prefab = m_ProjectilePrefab;

        // Build-up picks the prefab by charge count minus one: 3 charges use element 2, and an
        // array that is too short falls back to m_ProjectilePrefab.
        if (m_IsBuildUp && m_NumCharges > 0 && m_BuildUpProjectilePrefab.Length > (m_NumCharges - 1))
        {
            prefab = m_BuildUpProjectilePrefab[m_NumCharges - 1];
        }

        if (null != prefab)
        {
            Quaternion rotationChoice = Quaternion.identity;
            if (m_ProjectileRotationInherit == RotationInheritValue.ONLY_Z)
            {
                rotationChoice = Quaternion.Euler(0, 0, transform.eulerAngles.z);
            }
            else if (m_ProjectileRotationInherit == RotationInheritValue.FULL)
            {
                rotationChoice = transform.rotation;
            }
            else if (m_ProjectileRotationInherit == RotationInheritValue.LOCAL)
            {
                rotationChoice = transform.localRotation;
            }
            else if (m_ProjectileRotationInherit == RotationInheritValue.RANDOM)
            {
                // AngleAxis takes degrees, so this gives a tilt between 0.2 and 1.0 degrees about
                // Z.
                float randomAngle = 0.2f + (Random.value * 0.8f);
                rotationChoice = Quaternion.AngleAxis(randomAngle, Vector3.forward);
            }

            Vector3 position = (null != m_FiringPointObject) ? m_FiringPointObject.transform.position : transform.position;
            // The team stays -1 unless an owner answers GetTeam.
            int team = -1;

            if (null != m_Owner)
            {
                Messenger<int>.Broadcast(m_Owner, "GetTeam", ref team, true);
            }

            NetworkView prefabNetworkView = prefab.GetComponent<NetworkView>();

            // If original object is network aware, we are responsible for creating..
            if (prefabNetworkView != null && Network.isServerOrCellServer)
            {
                // The team is passed as the instantiation's initial data; every other case takes
                // an instance from the pool.
                projectile = Network.Instantiate(prefab, position, rotationChoice, default(NetworkGroup), team) as Projectile;
            }
            else
            {
                projectile = GameObjectPoolManager.Instantiate(prefab.gameObject, position, rotationChoice).GetComponent<Projectile>();
            }

            // Links the instance to its prefab; LoadoutVorpalLine compares GetMyPrefab against its
            // prefab to credit kills.
            PrefabPointer.SetPrefab(projectile.gameObject, prefab.gameObject);

            projectile.SetMyPrefab(prefab.gameObject);
            projectile.SetMyPrefabProjectile(prefab);
            projectile.SetParentProjectile(m_OwnerProjectile);

            // Pushes the owner's team, or -1, onto the new projectile.
            Messenger<int>.Broadcast(projectile.gameObject, "SetTeam", ref team);
        }

        return projectile;
    }

    private void OnSpawnableCreated(ref GameObject Spawnable, ref GameObject SpawnerOrigin)
    {
        // Only projectiles whose spawner is this object are recorded, matched by instance ID.
        if (null != SpawnerOrigin && gameObject.GetInstanceID() == SpawnerOrigin.GetInstanceID())
        {
            m_ListSpawned.Add(Spawnable.GetInstanceID());
        }
    }

    private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam)
    {
        if (null != SpawnerOrigin && gameObject.GetInstanceID() == SpawnerOrigin.GetInstanceID())
        {
            HandleProjectileDestroyed(Spawnable.GetInstanceID());
        }
    }

    private void OnDestroyAutoFire()
    {
        if (m_AutoFireOnce)
        {
            // Copies the IDs first, so the loop does not run over m_ListSpawned while destroy
            // handlers may shrink it.
            ArrayList childList = new ArrayList();

            foreach (int childProjID in m_ListSpawned)
            {
                int projID = childProjID;
                childList.Add(projID);
            }

            foreach (int i in childList)
            {
                int destroyThisID = i;
                bool destroySilently = false;
                Messenger<int, bool>.BroadcastToAllListeners("DestroyProjectile", ref destroyThisID, ref destroySilently);
            }
        }
    }

    private void OnProjectileReturned()
    {
        // Clears the return state; an auto-fire-once loadout fires again when nothing it spawned
        // is left.
        m_ReturnFired = false;
        m_HasReturned = true;
        if (m_AutoFireOnce && m_ListSpawned.Count == 0)
        {
            Fire();
        }
    }

    private void OnPreAddedToDebrisShield(ref GameObject GameObjectBeingAdded, ref GameObject DebrisShieldLoadoutOwningGameObject, ref Loadout DebrisShieldLoadout)
    {
        // A projectile pulled into a debris shield counts as destroyed; the break stops the
        // foreach right after Remove changes the list.
        foreach (int childProjID in m_ListSpawned)
        {
            if (GameObjectBeingAdded.GetInstanceID() == childProjID)
            {
                HandleProjectileDestroyed(childProjID);
                break;
            }
        }
    }

    private void DestroyAllofMyProjectiles()
    {
        // Walks backwards, so entries removed during a broadcast do not cause others to be
        // skipped.
        for (int i = m_ListSpawned.Count - 1; i >= 0; --i)
        {
            int destroyThisID = (int)m_ListSpawned[i];
            bool destroySilently = false;
            Messenger<int, bool>.BroadcastToAllListeners("DestroyProjectile", ref destroyThisID, ref destroySilently);
        }
    }

    private void HandleProjectileDestroyed(int ProjectileInstanceID)
    {
        if (null != m_projectileFired && m_projectileFired.gameObject.GetInstanceID() == ProjectileInstanceID)
        {
            m_projectileFired = null;
        }

        // Each call removes the ID and lowers m_NumActiveUses, then tells the UI to refresh
        // charges; a second message is sent only when cooldown starts on projectile death.
        m_ListSpawned.Remove(ProjectileInstanceID);
        --m_NumActiveUses;
        Loadout loadout = this;
        Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref loadout);

        if (m_StartCoolDownOnProjectileDeath)
        {
            Messenger<Loadout>.BroadcastToAllListeners("HandledProjectileDestroyed", ref loadout);
        }
    }

    protected override void OnOwnerAttached()
    {
        base.OnOwnerAttached();
        // The gold-pickup listener follows owner attach and detach, so it is always registered on
        // the current owner.
        if (null != m_Owner && m_FireOnGoldPickup)
        {
            Messenger<int>.AddListener(m_Owner, MsgKeys.AlterATOMs, OnAlterATOMs);
        }
    }

    protected override void OnOwnerDetaching()
    {
        base.OnOwnerDetaching();
        if (null != m_Owner && m_FireOnGoldPickup)
        {
            Messenger<int>.RemoveListener(m_Owner, MsgKeys.AlterATOMs, OnAlterATOMs);
        }
    }

    protected void OnAlterATOMs(ref int atoms)
    {
        // A positive change fires when no projectile is out; otherwise it heals that projectile:
        // 10 atoms with a 1.5 modifier adds 15 health.
        if (atoms > 0)
        {
            if (null == m_projectileFired)
            {
                DoActualFire();
            }
            else
            {
                EnergyPool.Type lifeType = EnergyPool.Type.HEALTH;
                float amount = (float)atoms * m_GoldPickupModifier;

                Messenger<EnergyPool.Type, float>.Broadcast(m_projectileFired.gameObject, "AddEnergy", ref lifeType, ref amount);
            }
        }
    }

    protected override bool CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, string damageDisplayName)
    {
        // Only the direct-killer-with-loadout mode checks the damage name, which must equal the
        // prefab's m_DamageDisplayName; every other mode passes.
        if (OthersDeath.MustBeKiller == FireOnOthersDeathValues.Killer.DIRECT_KILLER_WITH_LOADOUT)
        {
            if (null != m_ProjectilePrefab && null != m_ProjectilePrefab.m_DamageDisplayName && null != damageDisplayName && m_ProjectilePrefab.m_DamageDisplayName.Equals(damageDisplayName))
                return true;
            else
                return false;
        }
        return true;
    }

    protected void ForceReturn()
    {
        // Called by the timer and by OnCloak; it acts only while something is still out.
        if (null != m_projectileFired || m_ListSpawned.Count > 0)
        {
            TestForReturnFire();
        }
    }
}
