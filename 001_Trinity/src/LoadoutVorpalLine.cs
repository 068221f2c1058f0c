/*
 * Extends the launcher with a timed run: firing sets m_IsFiring, sends SuperThrust to the owner
 * and restarts m_DurationTimer. Update ticks the timer, and when it elapses CeaseFire clears the
 * flag and sends SuperThrust again. CanFire refuses while a run is active. On the server, kills
 * made by this loadout's projectile type during a run are counted in m_SuccessiveKills and reset
 * at CeaseFire.
 */
using uLink;
using UnityEngine;

public class LoadoutVorpalLine : LoadoutLauncher
{
    public float m_TempAfterburnerThrustMultiplier;
    public float m_TempMaxSpeed;
    public float m_Duration;               
    public int m_LineEmUpAchievementKillCount = 3;

    protected bool m_IsFiring = false;
    protected Timer m_DurationTimer = null;

    private int m_SuccessiveKills = 0;

    protected override void Init()
    {
        m_IsFiring = false;
        // The timer is built from m_Duration at Init; later changes to m_Duration are not picked
        // up until Init runs again.
        m_DurationTimer = new Timer(m_Duration, true);
        m_SuccessiveKills = 0;
        base.Init();
    }

    public override void OnDisable()
    {
        // Ends an active run before disabling, so the owner still gets the closing SuperThrust.
        if (m_IsFiring)
        {
            CeaseFire();
        }
        base.OnDisable();
    }

    public override void Update()
    {
        base.Update();
        if (m_IsFiring)
        {
            m_DurationTimer.Update(Time.deltaTime);

            if (m_DurationTimer.GetIsElapsed())
            {
                CeaseFire();
            }
        }
    }

    public bool GetIsFiring()
    {
        return m_IsFiring;
    }

    protected override bool CanFire()
    {
        if (m_IsFiring)
            return false;
        return base.CanFire();

    }

    public override void DoActualFire()
    {
        // m_IsFiring is set before the message, so a handler that reads GetIsFiring sees true here
        // and false from CeaseFire.
        m_IsFiring = true;
        SendSuperThrustMessage();
        m_DurationTimer.Reset();
        base.DoActualFire();
    }

    protected override void OnEnergyPoolDepleted(ref UnityEngine.GameObject DepletedGameObject, ref UnityEngine.GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref UnityEngine.GameObject Projectile)
    {
        if (uLink.Network.isServerOrCellServer &&
            null != m_ProjectilePrefab &&
            m_LineEmUpAchievementKillCount > 0 &&
            null != DepletedGameObject &&
            DepletedGameObject.GetInstanceID() != gameObject.GetInstanceID() &&
            null != Instigator &&
            null != InstigatorPlayerNode &&
            null != Projectile)
        {
            Projectile depleted = DepletedGameObject.GetComponent<Projectile>();
            if(null == depleted)
            {
                // A kill counts only when the victim is not a projectile, the instigator is this
                // object or the owner's player node, and the killing projectile's prefab is this
                // loadout's m_ProjectilePrefab.
                bool isInstigator = (null != Instigator && Instigator.GetInstanceID() == gameObject.GetInstanceID())
                    || (null != InstigatorPlayerNode && InstigatorPlayerNode == m_OwnerPlayerNode);

                if(isInstigator)
                {
                    // The Projectile parameter is a GameObject, so its Projectile component is
                    // looked up here.
                    Projectile projectilePrefabInstigator = Projectile.GetComponent<Projectile>();
                    if(null != projectilePrefabInstigator && projectilePrefabInstigator.GetMyPrefab().GetInstanceID() == m_ProjectilePrefab.gameObject.GetInstanceID())
                    {
                        m_SuccessiveKills++;
                    }
                }
            }
        }

        base.OnEnergyPoolDepleted(ref DepletedGameObject, ref Instigator, ref InstigatorPlayerNode, ref Projectile);
    }

    protected virtual void CeaseFire()
    {
        m_IsFiring = false;
        m_SuccessiveKills = 0;
        SendSuperThrustMessage();
    }

    private void SendSuperThrustMessage()
    {
        if (null != m_Owner)
        {
            LoadoutVorpalLine loadout = this;
            Messenger<LoadoutVorpalLine>.Broadcast(m_Owner, "SuperThrust", ref loadout, true);
        }
    }
}
