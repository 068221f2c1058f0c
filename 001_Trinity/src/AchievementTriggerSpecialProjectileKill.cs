using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Awards m_AchievementID once this projectile, or by default its root parent, has killed at least
/// one victim of every type in m_RequiredVictimKillTags.
/// </summary>
[RequireComponent(typeof(Projectile))]
public class AchievementTriggerSpecialProjectileKill : AchievementTriggerSpecial {
    public KillTag.KillTagType[] m_RequiredVictimKillTags;

    private Projectile m_Projectile;

    public bool m_TrackUsingParentProjectile = true;

    private List<KillTag.KillTagType> m_VictimKillTags = new List<KillTag.KillTagType>();

	// Use this for initialization
	public override void Awake () {

        base.Awake();

        m_Projectile = gameObject.GetComponent<Projectile>();

        // Essentially, find the top-most projectile source and use that instead, since that is the original projectile that was fired.
        if (null != m_Projectile && m_TrackUsingParentProjectile)
        {
            // Walks to the root so that split or child projectiles are compared against the
            // projectile that was originally fired.
            while (null != m_Projectile.GetParentProjectile())
            {
                m_Projectile = m_Projectile.GetParentProjectile();
            }
        }
	}
	
	public override void Start () {
        base.Start();
	}

    public override void OnEnable()
    {
        base.OnEnable();

        // Listens on this projectile's own object only.
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
    }

    private void OnEnergyPoolDepleted(ref GameObject Victim, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
    {
        if (null == ProjectileGameObject)
        {
            return;
        }

        Projectile
            TargetProjectile = ProjectileGameObject.GetComponent<Projectile>();

        if (null == TargetProjectile)
        {
            return;
        }

        // Must resolve the sender the same way Awake resolved m_Projectile, or kills by child
        // projectiles would never match.
        if (m_TrackUsingParentProjectile)
        {
            while (null != TargetProjectile.GetParentProjectile())
            {
                TargetProjectile = TargetProjectile.GetParentProjectile();
            }
        }

        // Only kills whose projectile resolves to the same root count, and victim, instigator and
        // instigator player must all be present.
        if (!m_IsTriggered
            && null != m_Projectile 
            && uLink.Network.isServerOrCellServer
            && null != Victim
            && null != Instigator
            && null != InstigatorPlayerNode
            && m_Projectile.gameObject.GetInstanceID() == TargetProjectile.gameObject.GetInstanceID()
            )
        {
            KillTag.KillTagType
                KillTagType = KillTag.KillTagType.Unset;

            KillTag.KillTagSubType
                KillTagSubType = KillTag.KillTagSubType.Unset;

            Messenger<KillTag.KillTagType, KillTag.KillTagSubType>.Broadcast(Victim, "GetKillTagType", ref KillTagType, ref KillTagSubType);

            // Victim NID won't trigger this because they do not have a valid victim kill tag type, but they may have a valid sub-type.
            if (KillTag.KillTagType.Unset != KillTagType)
            { // Put information about the kill in.
                // Each tag type counts once, and the requirement check reruns only when a new type
                // is added. With an empty m_RequiredVictimKillTags the first tagged kill fires.
                if (!m_VictimKillTags.Contains(KillTagType))
                {
                    m_VictimKillTags.Add(KillTagType);

                    // Do we have all required kill tags?
                    bool
                        Satisfied = true;

                    foreach (KillTag.KillTagType Tag in m_RequiredVictimKillTags)
                    {
                        if (!m_VictimKillTags.Contains(Tag))
                        { // We don't have all required kill tags, so we've not satisified the requirements yet.
                            Satisfied = false;
                            break;
                        }
                    }

                    if (Satisfied)
                    {
                        // Credits the tracked projectile's originator, not the instigator from the
                        // message.
                        TriggerAchievement(m_Projectile.GetOriginatingGameObject(), m_Projectile.GetOriginatingPlayerNode());
                    }
                }
            }
        }
    }
}
