/*
 * Pulses one main alert effect and any extra effects while one chosen energy pool of the local
 * player is low: above zero but below m_PercentToDisplay. Energy messages for other pool types are
 * ignored. The local player's death turns the alert off, and match-end messages turn it off and
 * set m_MatchOver so later energy changes do nothing. During a tutorial a low reading also
 * broadcasts TutorialManaLow or TutorialHealthLow, depending on the pool type, and EnableAlert
 * applies each on or off decision to every effect.
 */
using UnityEngine;
using System;

public class PanelHealthAlert : MonoBehaviour 
{
	public PulseColor m_PulseEffect;
    public PulseColor[] m_AdditionalPulseEffects;

	/// <summary>
	/// Only energy messages whose type equals this value are handled.
	/// </summary>
	public EnergyPool.Type m_EnergyType;
	/// <summary>
	/// A fraction of the maximum; the default alerts below 30%.
	/// </summary>
	public float m_PercentToDisplay = 0.3f;
	
	protected bool m_MatchOver = false;

	private void Awake()
	{	
		// All effects start inactive and are activated by the first alert.
		if(null != m_PulseEffect)
		{
			m_PulseEffect.gameObject.SetActive(false);
		}

        if(m_AdditionalPulseEffects != null && m_AdditionalPulseEffects.Length > 0)
        {
            foreach (PulseColor pulse in m_AdditionalPulseEffects)
            {
                pulse.gameObject.SetActive(false);
            }
        }
	}

    private void OnEnable()
    {
        Messenger<EnergyPool.Type, float, float>.AddListener(gameObject, "LocalPlayerEnergyAltered", OnPlayerEnergyAltered);
        Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);

        Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);

        Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string, string>.AddListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
    }

    private void OnDisable()
    {
        Messenger<EnergyPool.Type, float, float>.RemoveListener(gameObject, "LocalPlayerEnergyAltered", OnPlayerEnergyAltered);
        Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
        Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);

        Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string, string>.RemoveListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
    }
	
	private void OnPlayerEnergyAltered(ref EnergyPool.Type EnergyType, ref float CurEnergy, ref float MaxEnergy)
	{
        if(null != m_PulseEffect && !m_MatchOver && EnergyType == m_EnergyType)
		{
			// 25 of 100 gives 0.25, below 0.3, so the alert shows; 0 of 100 hides it, so an empty
			// pool never pulses, and a MaxEnergy of 0 gives NaN or Infinity, which never shows it.
			float curPercent 		= CurEnergy/MaxEnergy;
			bool showAlert 			= curPercent > 0.0f && curPercent < m_PercentToDisplay;
            EnableAlert(showAlert);

            // The tutorial message is sent on every low reading, not only the first.
            if (TutorialManager.IsTutorialActive() && showAlert)
            {
                if (m_EnergyType == EnergyPool.Type.MANA)
                {
                    Messenger.BroadcastToAllListeners("TutorialManaLow");
                }
                else if (m_EnergyType == EnergyPool.Type.HEALTH)
                {
                    Messenger.BroadcastToAllListeners("TutorialHealthLow");
                }
            }
         }
	}

    private void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        // The main effect must be assigned for death to stop any effect, extra ones included.
        if(null != m_PulseEffect && DeadPlayerNode != null && DeadPlayerNode.m_IsMe)
        {
            EnableAlert(false);
        }
    }

    private void OnMatchOver()
    {
        if (null != m_PulseEffect)
        {
            EnableAlert(false);
        }

        m_MatchOver = true;
    }

    private void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
    {
        OnMatchOver();
    }

    private void OnDisplayMatchEndScoreboard(ref string PlayerStatsString, ref string Gamedata)
    {
        OnMatchOver();
    }

    private void EnableAlert(bool enable)
    {
        EnableAlertForSpecificEffect(m_PulseEffect, enable);

        // Extra effects follow the same on or off decision as the main one.
        if ( m_AdditionalPulseEffects != null && m_AdditionalPulseEffects.Length > 0 )
        {
            foreach(PulseColor pulse in m_AdditionalPulseEffects)
            {
                EnableAlertForSpecificEffect(pulse, enable);
            }
        }
    }

    private void EnableAlertForSpecificEffect(PulseColor PulseEffect, bool enable)
    {
        if (enable)
        {
            // Activates the object, hidden since Awake, before starting its pulse.
            PulseEffect.gameObject.SetActive(true);
            PulseEffect.StartEffect();
        }
        else
        {
            // Turning off only calls StopEffect; the object is not deactivated here.
            PulseEffect.StopEffect(true);
        }
    }
}
