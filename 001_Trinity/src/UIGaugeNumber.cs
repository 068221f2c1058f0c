/*
 * Shows a float value as sprite text, optionally with its maximum, and plays an increase or
 * decrease effect when the value changes. Every SetValue overload goes through Set. Set detects
 * changes and triggers the effect; on any value or maximum change it broadcasts ValueChanged to
 * this object and redraws. A timer advanced in Update throttles the effects, so rapid changes play
 * no new effect until it elapses again.
 */
using UnityEngine;

public class UIGaugeNumber : MonoBehaviour
{
    public string        m_FormatString     = "F1";
    public float         m_Value            = 0.0f;
    public float         m_MaxValue         = 0.0f;
    public bool          m_ShowMaxValue     = false;
    public BasicEffect   m_IncreaseEffect   = null;
    public BasicEffect   m_DecreaseEffect   = null;
    /// <summary>
    /// Minimum time between effects; Awake raises it to at least 0.0001 so the timer has a positive
    /// length.
    /// </summary>
    public float         m_EffectSpazTime   = 0.1f;
    public bool          m_ApplyUpdatesToChildren = true;

    /// <summary>
    /// Null when the object has no SpriteText; display and hide calls then do nothing.
    /// </summary>
    protected SpriteText m_SpriteText       = null;
    private Timer        m_EffectSpazTimer  = null;

    public virtual void Awake()
    {
        m_SpriteText = gameObject.GetComponent<SpriteText>();
        m_EffectSpazTime = Mathf.Max(m_EffectSpazTime, .0001f);
        //the timer is initially considered "elapsed" so that the effect can be played
        //when we first set the value to its initial state of 0.0000/0.0000, etc
        m_EffectSpazTimer = new Timer(m_EffectSpazTime, true);
    }

    public virtual void Start()
    {
        UpdateDisplay();
    }

    public virtual void Update()
    {
        UpdateEffectSpazTimer();
    }


    public virtual void SetValue(float Value, float Total)
    {
        Set(Value, Total);
    }

    /// <summary>
    /// Keeps the current maximum.
    /// </summary>
    public virtual void SetValue(float Value)
    {
        Set(Value, m_MaxValue);
    }

    public virtual void SetValue(int Value)
    {
        Set(Value, m_MaxValue);
    }

    public virtual void Hide(bool Hide)
    {        
        if(null != m_SpriteText)
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_SpriteText.gameObject, Hide);
    }

    public void UpdateGaugeColor(Color gaugeColor)
    {
        if (renderer.material != null)
        {
            renderer.material.SetColor("_Color",    gaugeColor);
            renderer.material.SetColor("_SpecColor",gaugeColor);
            renderer.material.SetColor("_Emission", gaugeColor);
        }
    }

    protected virtual void UpdateDisplay()
    {
        //by default we update the text here.  more derived classes may
        //also update the gauge itself
        UpdateDisplayText();
    }

    protected virtual void UpdateDisplayText()
    {
        if(null != m_SpriteText)
        {
            string displayString = m_Value.ToString(m_FormatString);
            if(m_ShowMaxValue)
            {
                // Example: value 12.5 and maximum 20 with format F1 give "12.5 / 20.0".
                displayString +=  " / " + m_MaxValue.ToString(m_FormatString);
            }

            // Text is rewritten only when it differs, either on this text and its children or on
            // this text alone.
            if(m_SpriteText.Text != displayString)
            {
                if( m_ApplyUpdatesToChildren)
                {
                    Utilities.UpdateTextOnParentAndChildren(m_SpriteText, displayString, false);
                }
                else
                {
                    m_SpriteText.Text = displayString;
                }
            }
        }
    }

    void UpdateEffectSpazTimer()
    {
        if(null != m_EffectSpazTimer)
        {
            m_EffectSpazTimer.Update(Time.deltaTime);
        }
    }

    private void OnChanged()
    {
        Messenger.Broadcast(gameObject, MsgKeys.ValueChanged);
        UpdateDisplay();
    }

    protected void OnValueIncreased()
    {
        // Plays only when the timer has elapsed, then restarts it.
        if(null != m_EffectSpazTimer && m_EffectSpazTimer.GetIsElapsed())
        {
            BasicEffect.PlayEffect(gameObject, m_IncreaseEffect);
            m_EffectSpazTimer.Reset();
        }
    }

    protected void OnValueDecreased()
    {
        if(null != m_EffectSpazTimer && m_EffectSpazTimer.GetIsElapsed())
        {
            BasicEffect.PlayEffect(gameObject, m_DecreaseEffect);
            m_EffectSpazTimer.Reset();
        }
    }

    protected void Set(float NewValue, float NewMaxValue)
    {

            float OldValue = m_Value;
            // Changes are judged with Utilities.AreFloatsEqual; a change of only the maximum
            // redraws but plays no effect.
            bool bValueChanged = !Utilities.AreFloatsEqual(NewValue, m_Value);
            bool bChanged = bValueChanged || !Utilities.AreFloatsEqual(NewMaxValue, m_MaxValue);

            m_Value = NewValue;
            m_MaxValue = NewMaxValue;

            // Any changed value that is not larger counts as a decrease.
            if(bValueChanged)
            {
                if (m_Value > OldValue)
                    OnValueIncreased();
                else
                    OnValueDecreased();
            }

            if(bChanged)
                OnChanged();
    }
}
