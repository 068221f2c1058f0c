/*
 * A launcher whose projectiles are debris taken from the owner's debris shield through messages,
 * rather than built fresh. CanFire asks "GetHasDebris", and CreateProjectile asks "RetrieveDebris"
 * and moves the returned object to m_LayerForFiredDebris. On the server or offline, each Update
 * advances a timer. Every m_AutoAccumulateDebrisTime seconds, that timer asks the shield to spawn
 * and collect one piece from m_AutoAccumulateDebrisPrefab.
 */
using UnityEngine;

public class LoadoutDebrisAccelerator : LoadoutLauncher
{
	public string m_LayerForFiredDebris = "Projectiles";
	public Projectile m_AutoAccumulateDebrisPrefab;
	public float m_AutoAccumulateDebrisTime = 1.00f;

	Timer m_AutoAccumulateDebrisTimer;

	public override void Awake()
	{
		// Clamped above zero so the timer always has a positive period.
		m_AutoAccumulateDebrisTime = Mathf.Max(m_AutoAccumulateDebrisTime, 0.0001f);
		m_AutoAccumulateDebrisTimer = new Timer(m_AutoAccumulateDebrisTime, false);

		base.Awake();
	}

	public override void Start()
	{
		base.Start();
	}

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

	public override void Update()
	{
		base.Update();
		
		if(null == m_Owner)
		{
			return;
		}
		
		AutoAccumulateDebris();
	}

	protected override bool CanFire()
	{
		bool hasDebris = false;
		Messenger<bool>.Broadcast(m_Owner, "GetHasDebris", ref hasDebris);
		if(!hasDebris)
		{
			return false;
		}

		return base.CanFire();
	}

	protected override Projectile CreateProjectile()
	{
		Projectile retrievedDebrisProjectile = null;
		Messenger<Projectile>.Broadcast(m_Owner, "RetrieveDebris", ref retrievedDebrisProjectile);

		// The shield returns null when it has nothing to give, and the layer change is then
		// skipped.
		if(null != retrievedDebrisProjectile)
		{
			Utilities.AssignHierarchyLayer(retrievedDebrisProjectile.gameObject, m_LayerForFiredDebris);
		}

		return retrievedDebrisProjectile;
	}

	private void AutoAccumulateDebris()
	{
        // Connected clients skip this, so only the server or an offline game creates auto debris.
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            return;
        }

        // The timer counts only while it has not elapsed and is reset in the frame it elapses.
        // With 1 second it asks once per second, and the shield decides whether capacity allows
        // the spawn.
        if (!m_AutoAccumulateDebrisTimer.GetIsElapsed())
		{
			m_AutoAccumulateDebrisTimer.Update(Time.deltaTime);
			if(m_AutoAccumulateDebrisTimer.GetIsElapsed())
			{
				if(null != m_AutoAccumulateDebrisPrefab)
				{
					GameObject autoAccumulateDebrisPrefab = m_AutoAccumulateDebrisPrefab.gameObject;
					Messenger<GameObject>.Broadcast(m_Owner, "AttemptAutoDebrisShieldCollect", ref autoAccumulateDebrisPrefab);
				}

				m_AutoAccumulateDebrisTimer.Reset();
			}
		}
	}
}
