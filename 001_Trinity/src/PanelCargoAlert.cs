/*
 * Pulses an alert while the local player's scrap is at or above m_PercentToDisplay of its maximum.
 * Scrap-change messages start or stop the pulse, and the local player's death stops it. Any of
 * three match-end messages stop it and set m_MatchOver, after which scrap changes are ignored.
 * During a tutorial a full load also broadcasts TutorialGoldFull.
 */
using UnityEngine;

public class PanelCargoAlert : MonoBehaviour 
{
	public PulseColor m_PulseEffect;
	public float m_PercentToDisplay = 1.0f;	

	protected bool m_MatchOver = false;

	private void Awake()
	{	
		if(null != m_PulseEffect)
		{
			// Stays hidden until the first alert activates it.
			m_PulseEffect.gameObject.SetActive(false);
		}
	}

    private void OnEnable()
    {
        Messenger<int, int>.AddListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
        Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);

        Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);

        Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string, string>.AddListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
    }

    private void OnDisable()
    {
        Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
        Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
        Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);

        Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string, string>.RemoveListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
    }

    private void OnPlayerScrapAltered(ref int CurScrap, ref int MaxScrap)
	{
        if(null != m_PulseEffect && !m_MatchOver)
		{
			// 45 of 50 gives 0.9, so with the default threshold of 1.0 the alert starts only when
			// full; a MaxScrap of 0 gives Infinity for positive scrap, which counts as full, and
			// NaN for zero scrap, which does not.
			float curPercent = ((float)CurScrap)/((float)MaxScrap);
			bool startScrapAlert = curPercent >= m_PercentToDisplay;
			if (startScrapAlert)
			{
				m_PulseEffect.gameObject.SetActive(true);
				m_PulseEffect.StartEffect();
			}
			else
			{ 
				m_PulseEffect.StopEffect(true);
			}
 
            if (curPercent >= 1.0f && TutorialManager.IsTutorialActive())
            {
                Messenger.BroadcastToAllListeners("TutorialGoldFull");
            }
        }
	}

    private void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        if(null != m_PulseEffect && DeadPlayerNode != null && DeadPlayerNode.m_IsMe)
        {
            // Only the local player's death stops the pulse.
            m_PulseEffect.StopEffect(true);
        }
    }

    private void OnMatchOver()
    {
        if (null != m_PulseEffect)
        {
            m_PulseEffect.StopEffect(true);
        }

        m_MatchOver = true;
    }

    private void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
    {
        // Victory or defeat and the end scoreboard count as match end as well.
        OnMatchOver();
    }

    private void OnDisplayMatchEndScoreboard(ref string PlayerStatsString, ref string Gamedata)
    {
        OnMatchOver();
    }
}
