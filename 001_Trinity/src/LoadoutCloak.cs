/*
 * A loadout that, when fired, spawns an optional effect and switches its owner's renderer to a
 * cloaked material. It restores the default material when a decloak request arrives. Requests come
 * through the "Decloak" message or through the m_CloakTime timer. OnDecloak filters each request
 * by type against the m_DeCloakOn flags before restoring anything. Both materials are read from
 * the owner's Cloak component in Start, or on first use if they are still null. m_Cloaked guards
 * both directions, so once the owner is uncloaked, later decloak requests do nothing.
 */
using UnityEngine;

public class LoadoutCloak : Loadout
{
    public GameObject m_CloakEffect;
	public bool m_DeCloakOnFire = true;
	public bool m_DeCloakOnHit = true;
	public bool m_DeCloakOnAOE = true;

    public float m_CloakTime;
    public StatusEffect m_UncloakStatusEffect;
    int m_Team;
    int m_PlayersTeam = -1;
	
    Material m_DefaultMaterial;
    GameObject m_Self;
    Material m_CloakMaterial;
    bool m_Cloaked = false;

    /// <summary>
    /// Reasons a decloak can be requested. FIRE, HIT and AOE are gated by their matching flags,
    /// SELF is always ignored, CANCEL skips the uncloak status effect, and CHAIN skips the
    /// "Decloaked" broadcast.
    /// </summary>
    public enum ECloakType
    {
        FIRE,
        HIT,
        AOE,
        TIME,
        CHAIN,
        SELF,
		CANCEL
    }

    /// <summary>
    /// Clears the cached owner, teams and materials and marks the loadout uncloaked, so nothing
    /// from an earlier owner carries over.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        m_Team = -1;
        m_PlayersTeam = -1;
        m_DefaultMaterial = null;
        m_Self = null;
        m_CloakMaterial = null;
        m_Cloaked = false;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<ECloakType>.AddListener(gameObject, "Decloak", OnDecloakMsg);
        Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam); 
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<ECloakType>.RemoveListener(gameObject, "Decloak", OnDecloakMsg);
        Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
        // Disabling ends any active cloak with CANCEL, so the owner gets its default material back
        // without the uncloak status effect being spawned.
        UncloakImmediate();
    }

    public override void Start()
    {
        base.Start();

        // Caches the owner and its team, and asks all listeners for the local player's team. It
        // also reads both materials from the owner's Cloak component; any material still missing
        // is fetched later by Cloak or OnDecloak.
        if (null != m_Owner)
        {
            m_Self = m_Owner;
            Messenger<int>.Broadcast(m_Self, "GetTeam", ref m_Team, true);
            Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_PlayersTeam);
            Cloak cloak = m_Self.GetComponent<Cloak>();
            if (null != cloak)
            {
                m_CloakMaterial = cloak.GetCloakedMaterial();
                m_DefaultMaterial = cloak.GetDefaultMaterial();
            }
        }       
    }

    private void UncloakImmediate()
    {
        if(m_Cloaked)
        {
            // Stops the pending timed uncloak before decloaking, so the timer cannot run after
            // this cancel.
            CancelInvoke("Uncloak");
            if (m_Cloaked)
            {
                OnDecloak(ECloakType.CANCEL);
            }
        }
    }

    public override void DoActualFire()
    {
        if (null != m_CloakEffect)
        {
            Instantiate(m_CloakEffect,transform.position,Quaternion.identity);
        }

        base.DoActualFire();
        Cloak();
    }

    protected void Cloak()
    {
        if(m_Self == null)
        {
            m_Self = m_Owner;
            if(null == m_Self)
            {
                return;
            }
        }

		// A zero or negative m_CloakTime means the cloak lasts until a decloak message ends it.
		// Otherwise, firing again while cloaked restarts the timer: with 5 seconds, a refire at 3
		// seconds moves the uncloak to 8.
		if(m_CloakTime > 0){
	        if(IsInvoking("Uncloak"))
	            CancelInvoke("Uncloak");
	        Invoke("Uncloak", m_CloakTime);
		}

        if(null != m_Self.renderer)
        {
            if (null != m_CloakMaterial)
            {
                m_Self.renderer.material = m_CloakMaterial;
            }
            else
            {
                Cloak cloak = m_Self.GetComponent<Cloak>();
                if (null != cloak)
                {
                    m_CloakMaterial = cloak.GetCloakedMaterial();
                    if (null != m_CloakMaterial)
                    {
                        m_Self.renderer.material = m_CloakMaterial;
                    }
                }
            }
        }

        // Set even when no renderer or material was found, so decloak requests are still honoured
        // afterwards.
        m_Cloaked = true;
        
        Messenger.Broadcast(m_Self, "Cloak");
    }

    void Uncloak()
    {
        if (m_Cloaked)
        {
            OnDecloak(ECloakType.TIME);
        }
    }

    protected void OnDecloakMsg(ref ECloakType type)
    {
        OnDecloak(type);
    }

    protected void OnDecloak(ECloakType type)
    {
        if (!m_Cloaked)
        {
            return;
        }

		// When the flag for a filtered type is off, this returns with m_Cloaked still true, so the
		// cloak keeps running until another type or the timer ends it.
		if (ECloakType.AOE == type && !m_DeCloakOnAOE){
			return;
		}
		if (ECloakType.FIRE == type && !m_DeCloakOnFire){
			return;
		}
		if (ECloakType.HIT == type && !m_DeCloakOnHit){
			return;
		}
		if (ECloakType.SELF == type){
            return;
        }

        if (m_Self == null)
        {
            m_Self = m_Owner;
            if (null == m_Self)
            {
                return;
            }
        }

        // Cleared only after the type filters and the owner lookup have passed, so a request that
        // is rejected leaves the cloak active.
        m_Cloaked = false;

        if (null != m_Self.renderer)
        {
            if (null != m_DefaultMaterial)
            {
                m_Self.renderer.material = m_DefaultMaterial;
            }
            else
            {
                Cloak cloak = m_Self.GetComponent<Cloak>();
                if(null != cloak)
                {
                    m_DefaultMaterial = cloak.GetDefaultMaterial();
                    if (null != m_DefaultMaterial)
                    {
                        m_Self.renderer.material = m_DefaultMaterial;
                    }
                }
            }
        }

        // The status effect is spawned from the pool at this loadout's position and fired at the
        // root object. CANCEL is excluded, so disabling the loadout never applies it.
        if (null != m_UncloakStatusEffect && type != ECloakType.CANCEL)
        {
            GameObject role = transform.root.gameObject;
            GameObject newUncloakStatusEffectGameObject = GameObjectPoolManager.Instantiate(m_UncloakStatusEffect.gameObject, transform.position, transform.rotation);
            StatusEffect newUncloakStatusEffect = newUncloakStatusEffectGameObject.GetComponent<StatusEffect>();
            newUncloakStatusEffect.SetOriginator(m_Owner, m_OwnerPlayerNode, this);
            newUncloakStatusEffect.Fire(role);
        }

        if (type != ECloakType.CHAIN)
        {
            Messenger.Broadcast(m_Self, "Decloaked");
        }
    }

    /// <summary>
    /// Stores the local player's team when it is pushed through "SetLocalTeam", in addition to the
    /// value requested in Start.
    /// </summary>
    protected void OnSetLocalTeam(ref int LocalTeam)
    {
        m_PlayersTeam = LocalTeam;
    }
}
