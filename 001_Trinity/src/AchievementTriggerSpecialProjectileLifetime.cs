/*
 * Awards the achievement once the projectile carrying this component has lived m_Lifetime seconds.
 * Time is counted only on the server or cell server, and the reward goes to the projectile's
 * originating object and player node.
 */
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class AchievementTriggerSpecialProjectileLifetime : AchievementTriggerSpecial {

    public float m_Lifetime = 1.0f;

    private Projectile m_Projectile;

    private Timer m_LifetimeTimer;

	// Use this for initialization
	public override void Awake () {

        base.Awake();

        m_Projectile = gameObject.GetComponent<Projectile>();

        // Clamps the duration to a small positive minimum, so a zero or negative value still gives
        // a tiny timer: for example, 0 becomes 0.0001 seconds.
        m_Lifetime = Mathf.Max(m_Lifetime, 0.0001f);

        m_LifetimeTimer = new Timer(m_Lifetime, true);
	}
	
	public override void Start () {
        base.Start();

        m_LifetimeTimer.Reset();
	}

    public override void Update()
    {
        base.Update();

        if (!m_IsTriggered
            && null != m_Projectile
            && uLink.Network.isServerOrCellServer
            && m_LifetimeTimer.GetIsRunning()
            )
        {
            m_LifetimeTimer.Update(Time.deltaTime);
            // Once elapsed, TriggerAchievement sets m_IsTriggered, which makes the condition above
            // false on every later frame.
            if (m_LifetimeTimer.GetIsElapsed())
            {
                TriggerAchievement(m_Projectile.GetOriginatingGameObject(), m_Projectile.GetOriginatingPlayerNode());
            }
        }
    }
}
