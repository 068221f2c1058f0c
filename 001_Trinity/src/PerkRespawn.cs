/*
 * Offers an instant respawn bought with in-game currency and limited by a cooldown. Start fetches
 * the perk's option through the "EndAPI:GetOptionsByType" message. DoInstantRespawn needs the
 * cooldown elapsed, a known option and enough currency; it then records the purchase, broadcasts
 * the respawn and restarts the cooldown. Update drives the cooldown gauge.
 */
using UnityEngine;


public class PerkRespawn : MonoBehaviour
{
	// CONFIGURABLE
	public int m_PerkOptionID = -1;
	public float m_CooldownTime = 180f; //3minutes
	
	// PRIVATE DATA
	private QuavaVoAPIModels.Option m_PerkOption = null;
	private Timer m_CooldownTimer = null;
	private UIGaugeTime m_GaugeTimer;
	
	void Start()
	{
		m_GaugeTimer = GetComponentInChildren<UIGaugeTime>();
		m_CooldownTimer = new Timer( m_CooldownTime, true );

		string type = "perk";
		System.Collections.Generic.Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<string, System.Collections.Generic.Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref type, ref options);
		if(options != null && (options.Count > 0) && options.ContainsKey(m_PerkOptionID))
		{
			m_PerkOption = options[m_PerkOptionID];
		}
	}
	
	public virtual void Update() 
	{
		UpdateCooldown();
	}
	
	public void DoInstantRespawn() 
	{
		if ( m_CooldownTimer.GetIsElapsed() ) {
			if(m_PerkOption != null
				&& m_PerkOptionID != -1)
			{
				int currentBang = 0;
				Messenger<int>.BroadcastToAllListeners("GetCurrentBang", ref currentBang);
				if(currentBang >= m_PerkOption.IgcCost)
				{
					float FULLY_UNLOCKED = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
					int GAME_UNLOCK = (int)QuavaVoAPIModels.UserOption.EUnlockSource.Game;
					string currencyName = null;
					Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref m_PerkOptionID, ref GAME_UNLOCK, ref FULLY_UNLOCKED, ref currencyName);
					Messenger.BroadcastToAllListeners("DoInstantRespawn");
					m_CooldownTimer.Reset();
				}
			}
		}
	}

	/****** PRIVATE MEMBER FUNCTIONS ******/
	private void UpdateCooldown() 
	{
		m_CooldownTimer.Update( Time.deltaTime );

		if( null != m_GaugeTimer )
		{
            float timeLeft = m_CooldownTimer.GetRemaining();
            float length = m_CooldownTimer.GetLength();

            if (timeLeft > 0f)
            {
                // Pads the shown time by a tenth of the cooldown so the gauge only empties once
                // the cooldown has truly ended: with a 180 s cooldown, 30 s left shows as 48 s,
                // and 170 s left is clamped to 180 s.
                timeLeft += 0.1f * length;
                timeLeft = Mathf.Clamp(timeLeft, 0f, length);
            }

            m_GaugeTimer.SetValue(timeLeft, length);
        }
    }
}
