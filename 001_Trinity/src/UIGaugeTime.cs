using UnityEngine;
using System;

/// <summary>
/// Shows a Timer's remaining time as text and, optionally, as a circular cutoff graphic. It plays
/// effects on whole-second ticks, at callout thresholds and while the timer is not running.
/// </summary>
public class UIGaugeTime : UIGaugeNumber
{
	public bool m_CircularGraphicalTimer = false;
	public bool m_ShowElapsed = false;
	public bool m_CooldownMode = true;
	public bool m_ShowText = true;
	public float m_MinimumTimerToDisplay = 0.4f;
	public float m_CountdownStartsAt = 5.0f;
	public bool m_ShowTimerAsClock = true;
	public bool m_StartTimerOnAwake = true;
	public BasicEffect m_CountdownEffect = null;
	public BasicEffect m_ElapseEffect = null;

    [Serializable]
    public class TimerCallout
    {
        public float m_Time = 0.0f;
        public BasicEffect m_CalloutEffect = null;
    };

    public TimerCallout[] m_TimerCallouts = null;

    public SpriteText m_OptionalSpriteText = null;

    // If a sprite has been attached then we will use it; otherwise we'll use 
    // either the sprite text or the renderer directly.
    SpriteBase m_Sprite = null;

	protected Timer m_Timer = null;
	
    public override void Awake()
    {
        m_Sprite = GetComponent<SpriteBase>();
        // Pads to two digits, so 7 seconds reads ":07" in cooldown mode and 65 seconds reads
        // "01:05" in clock mode.
        m_FormatString = "D2";

        base.Awake();
    }
	
	public override void Start()
	{
		base.Start();
		
		// Is an optional sprite text set?
		if (m_OptionalSpriteText != null)
		{
			// Assigned after base.Start so this choice wins over any value set there.
			m_SpriteText = m_OptionalSpriteText;
		}
	}

	void OnEnable()
	{
		Messenger.AddListener(gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}
	
	public virtual void SetTimer(Timer ValueTimer)
	{
		// Only a new timer is stored, so passing the same timer again does not stop it again.
		if ( m_Timer != ValueTimer )
		{
			m_Timer = ValueTimer;
			
			// if this is an adventure map, then don't pause the timer immediately
			// wait until the welcome panel has been dismissed
			// (this is to accommodate missions 
			//   that do not involve killing all the enemies
			//   but rather stay alive for a certain period of time)
			bool adventureMap = !String.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
			if(!(m_StartTimerOnAwake) && adventureMap)
			{
				m_Timer.Stop();
			}
		}
	}
	
	public virtual void RefreshValueFromTimer()
	{
		if (m_Timer != null && m_Timer.GetIsRunning() == true)
		{
			float OldValue = m_Value;
			
			m_Value = m_Timer.GetRemaining();
			m_MaxValue = m_Timer.GetLength();
			
            if (null != m_Sprite)
            {
                m_Sprite.Hide(false);
            }
            else
            {
                renderer.enabled = true;
            }
			
			// Fires once per whole second crossed inside the countdown window. For example, 4.02
			// falling to 3.98 triggers because 3.98 < floor(4.02) = 4. The max check skips
			// zero-length timers.
			if (m_MaxValue > 0 && m_Value <= m_CountdownStartsAt && m_Value < Mathf.Floor(OldValue))
			{
				BasicEffect.PlayEffect(gameObject, m_CountdownEffect);
			}

			if (m_TimerCallouts != null)
			{
                foreach (TimerCallout callout in m_TimerCallouts)
				{
					// Fires on the refresh where the remaining time drops below m_Time, and only
					// while counting down. A callout at 10 fires when 10.01 falls to 9.99.
					if (m_Value < OldValue && m_Value < callout.m_Time && OldValue >= callout.m_Time)
					{
						BasicEffect.PlayEffect(gameObject, callout.m_CalloutEffect);
					}
				}
			}
		}
		else
		{
			m_Value = 0f;
			m_MaxValue = 0f;

            if (null != m_Sprite)
            {
                m_Sprite.Hide(true);
            }
            else
            {
                renderer.enabled = false;
            }

			// Played on every refresh while the timer is stopped or absent, not only once.
			BasicEffect.PlayEffect(gameObject, m_ElapseEffect);
		}
		
		UpdateDisplay();
	}
	
	protected override void UpdateDisplay()
	{
		UpdateDisplayGraphics();
		UpdateDisplayText();
	}
	
    protected virtual void UpdateDisplayGraphics()
    {
        if (m_CircularGraphicalTimer)
        {
            // if the value is the max value, then we have a full graphic
            // add a little bit to it to avoid the bug where we're full, but not "actually" full
            // we need inverse lerp to give us 0
            if (m_Value == m_MaxValue)
            {
                m_Value *= 0.99f;
            }

            // The cutoff runs from 0 at full time to 1 at zero, so 30 of 60 seconds remaining
            // gives 0.5.
            renderer.material.SetFloat( "_Cutoff", Mathf.InverseLerp( m_MaxValue, 0f, m_Value ) );
            // A timer whose length is below m_MinimumTimerToDisplay never shows the circle.
            bool bShouldHide = (m_Value < 0.1f) || (m_MaxValue < m_MinimumTimerToDisplay);

            if (null != m_Sprite)
            {
                m_Sprite.Hide(bShouldHide);
            }
            else
            {
                renderer.enabled = !bShouldHide;
            }
        }
    }
    
    protected override void UpdateDisplayText()
	{
		if ( m_ShowText && null != m_SpriteText )
		{
			float DisplayValue = m_ShowElapsed ? m_MaxValue - m_Value : m_Value;
			// Whole seconds only; the fraction is dropped.
			TimeSpan TimeSpan = new TimeSpan(0, 0, (int)DisplayValue);
			
			if(DisplayValue >= m_MinimumTimerToDisplay)
			{
				DisplayValue = Mathf.Ceil(DisplayValue);
				
				if(m_ShowTimerAsClock)
				{
					m_SpriteText.Hide(false);
					
					if (m_CooldownMode) 
					{
						// Shows only the largest nonzero unit: 45 s gives ":45", 150 s gives "02m"
						// and 7200 s gives "02h".
						if (TimeSpan.TotalMinutes < 1)
						{
							m_SpriteText.Text = string.Format (":{0:" + m_FormatString + "}", TimeSpan.Seconds);
						} 
						else if (TimeSpan.TotalHours < 1)
						{
							m_SpriteText.Text = string.Format ("{0:" + m_FormatString + "}m", TimeSpan.Minutes);
						}
						else if (TimeSpan.TotalDays < 1)
						{
							m_SpriteText.Text = string.Format ("{0:" + m_FormatString + "}h", TimeSpan.Hours);
						}
						else 
						{
							m_SpriteText.Text = string.Format ("{0}d", TimeSpan.Days);
						}
					} 
					else 
					{
						// Hours are not shown, so 3700 seconds reads "01:40".
						m_SpriteText.Text = string.Format ("{0:" + m_FormatString + "}:{1:" + m_FormatString + "}", TimeSpan.Minutes, TimeSpan.Seconds);
					}
				}
				else
				{
					m_SpriteText.Hide(false);
					m_SpriteText.Text = DisplayValue.ToString();
				}
			}
			else
			{
				m_SpriteText.Hide(true);
			}
		}
	}
	
	void OnWelcomePanelDismissed()
	{
		// if we didn't start already but the timer wasn't running, start it
		if(!m_StartTimerOnAwake
			&& (m_Timer != null && m_Timer.GetIsRunning() == false)
			)
		{
			m_Timer.Start();
		}
	}


}
