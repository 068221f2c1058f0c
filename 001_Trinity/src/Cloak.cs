/*
 * Shows this object's cloak state to the local player according to team, on receiving Cloak and
 * Decloaked messages. Teammates see every hardpoint switched to the cloaked material, plus an
 * effect, while other teams see the hardpoints hidden. Decloaking undoes either case and plays an
 * end effect for all. Start reads this object's team, the local player's team and the default
 * material, and a later local team change replays the current state.
 */
using UnityEngine;

public class Cloak: MonoBehaviour 
{
    // Cloaked material to display on object
    public Material m_CloakedMaterial = null;
    // Toggles for client visible material/visual effect
    public BasicEffect m_CloakedEffect = null;
    public BasicEffect m_EndCloakEffect = null;
    private Spawnable m_Spawnable = null;
    private int m_Team;
    /// <summary>
    /// Stays -1 until GetLocalTeam or SetLocalTeam supplies the local player's team.
    /// </summary>
    private int m_PlayersTeam = -1;

    public void OnEnable()
    {
        Messenger.AddListener(this.gameObject, MsgKeys.Cloak, OnCloak);
        Messenger.AddListener(this.gameObject, MsgKeys.Decloaked, OnDecloaked);
        Messenger<int>.AddListener(this.gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(this.gameObject, MsgKeys.Cloak, OnCloak);
        Messenger.RemoveListener(this.gameObject, MsgKeys.Decloaked, OnDecloaked);
        Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
    }

    void OnDecloaked()
    {
        Hardpoints hardpoints = gameObject.GetComponent<Hardpoints>();
        if (null != hardpoints)
        {
            //first clear up all invisible hardpoints
            hardpoints.SendDecloakToAllHardpoints();

            // Teammates get the default material back and lose the cloak effect; others get the
            // hardpoints shown again.
            if (m_Team == m_PlayersTeam)
            {
                if (null != m_DefaultMaterial)
                {
                    hardpoints.SetAllHardpointsMaterial(ref m_DefaultMaterial);
                }

                if (null != m_PlayingEffect)
                {
                    BasicEffect.StopEffect(ref m_PlayingEffect);
                }
            }
            else
            {
                hardpoints.SetAllHardpointsVisible(true);
            }
        }

        // Start fills m_Spawnable, so a message before Start updates the visuals but not the flag.
        if (m_Spawnable)
        {
            m_Spawnable.m_IsCloaked = false;
        }

        if (null != m_EndCloakEffect)
        {
            BasicEffect.PlayEffect(gameObject, m_EndCloakEffect);
        }
    }

    void OnCloak()
    {
        if (m_Spawnable)
        {
            m_Spawnable.m_IsCloaked = true;
        }

        Hardpoints hardpoints = gameObject.GetComponent<Hardpoints>();
        if (null != hardpoints)
        {
            if (m_Team == m_PlayersTeam)
            {
                if (null != m_CloakedMaterial)
                {
                    hardpoints.SetAllHardpointsMaterial(ref m_CloakedMaterial);
                }

                // m_PlayingEffect blocks a second copy when the cloak message repeats or a team
                // change replays it.
                if (null != m_CloakedEffect && null == m_PlayingEffect)
                {
                    m_PlayingEffect = BasicEffect.PlayEffect(gameObject, m_CloakedEffect);
                }
            }
            else
            {
                hardpoints.SetAllHardpointsVisible(false);
            }
        }
    }

    void OnSetLocalTeam(ref int LocalTeam)
    {
        // Only a real change replays the state, so the visuals follow the new team's view.
        if (m_PlayersTeam != LocalTeam)
        {
            m_PlayersTeam = LocalTeam;

            if (m_Spawnable) //things can decloak, then get new setlocal team, though, so must check both conditions
            {
                if (m_Spawnable.m_IsCloaked)
                {
                    OnCloak(); //cloaked before you got the new team
                }
                else
                {
                    OnDecloaked(); //decloaked before you got the new team
                }
            }
        }
    }

    private void Start()
    {
        m_Spawnable = GetComponent<Spawnable>();
        Messenger<int>.Broadcast(gameObject, MsgKeys.GetTeam, ref m_Team, MessengerMode.DONT_REQUIRE_LISTENER); //BasicTurret Responds

        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_PlayersTeam); //GameManager Responds

        if (null != gameObject.renderer)
        {
            // Kept so OnDecloaked can restore the look after the cloaked material was applied.
            m_DefaultMaterial = gameObject.renderer.material;
        }
    }

    public Material GetCloakedMaterial()
    {
        return m_CloakedMaterial;
    }

    public Material GetDefaultMaterial()
    {
        return m_DefaultMaterial;
    }

    /// <summary>
    /// The running cloak effect, set in OnCloak and stopped in OnDecloaked for teammates.
    /// </summary>
    private BasicEffect m_PlayingEffect = null;
    private Material m_DefaultMaterial = null;
}
