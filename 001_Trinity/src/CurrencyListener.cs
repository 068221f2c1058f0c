/*
 * Keeps a SpriteText showing one user value: the in-game or premium currency balance, an option's
 * owned count, or a countdown to an appointment's finish or to the next daily game. The value is
 * read through broadcast requests when user info loads or refreshes or options update, and the
 * appointment and daily-game kinds also recompute every frame. When the shown number rises after
 * the first update, an optional effect plays, throttled by a timer.
 */
using System;
using UnityEngine;
using QuavaVoAPIModels;

/// <summary>
/// Listens for Info, and then Shows it in Gauge... Knows how to update itself when info changes.
/// Reads and displays the current currency balance.
/// </summary>
public class CurrencyListener : MonoBehaviour
{
    /// <summary>
    /// The chosen kind picks which branch of GetValue fills the text; OPTION and APPOINTMENT also
    /// use m_OptionValue as the option ID.
    /// </summary>
    public enum Type
    {
        IGC,
        IAP,
        OPTION,
        APPOINTMENT,
        DAILY_GAME,
    }
    public Type m_Type;
    public int m_OptionValue;

    /// <summary>
    /// Optional effect to run when the value displayed increases
    /// </summary>
    public BasicEffect m_EffectToPlayOnIncrease = null;

    /// <summary>
    /// The minimum time between effects playing when the value increases
    /// </summary>
    public float m_EffectSpazTimer = .125f;

    /// <summary>
    /// No initial effect
    /// </summary>
    private bool m_Initialized = false;

    /// <summary>
    /// Block effects from playing too close together
    /// </summary>
    private bool m_OKToPlayEffect = true;

    /// <summary>
    /// value from last update so we know if it's increasing
    /// </summary>
    private int m_OldValue = 0;
    private TimeSpan m_AppointmentTimeRemaining = new TimeSpan(0);

    private SpriteText m_Display = null;

    private void Awake()
    {
        m_Display = GetComponent<SpriteText>();
        if(null == m_Display)
        {
            // Without a SpriteText on the same object the component removes itself, since every
            // update writes to m_Display.
            DestroyImmediate( this );
            return;
        }
    }

    // Use this for initialization
    private void Start()
    {
        m_Display.Text = string.Empty;

        //In case we became enabled late
        bool ret = false;
        // Asks whoever answers "EndAPI:IsUserLoaded" to set ret, so user data loaded before this
        // component subscribed is shown now instead of waiting for the next refresh event.
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref ret);
        if(ret)
        {
            OnUserInfoRefreshed();
        }
    }
    private void OnEnable()
    {
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed);
        Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
    }
    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed);
        Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
    }

    // Update is called once per frame
    private void Update()
    {
        if(m_Type == Type.APPOINTMENT)
        {
            OnUserInfoRefreshed();
        }

        // The daily game polls only after the first refresh has run, while the appointment polls
        // from the first frame.
        if (m_Type == Type.DAILY_GAME && m_Initialized)
        {
            OnUserInfoRefreshed();
        }
    }

    private void OnUserInfoRefreshed()
    {
        string newVal;
        int actualValue;
        GetValue(out newVal, out actualValue);

        // Text is compared rather than the number, so unchanged text skips both the write and the
        // effect check.
        if(m_Display.Text != newVal)
        {
            m_Display.Text = newVal;

            // m_OldValue follows every change, so 100, then 80, then 90 plays the effect at 90.
            bool increased = actualValue > m_OldValue;
            m_OldValue = actualValue;
            // m_Initialized is false only on the first call, so the jump from zero to the starting
            // balance never plays the effect.
            if(increased && m_Initialized)
            {
                if (m_OKToPlayEffect && null != m_EffectToPlayOnIncrease)
                {
                    //play it
                    BasicEffect.PlayEffect(gameObject, m_EffectToPlayOnIncrease, null);
                    // Further effects are blocked until Invoke calls OKToPlayEffectAgain after
                    // m_EffectSpazTimer seconds; with the default 0.125, increases inside that
                    // window update the text but play nothing.
                    m_OKToPlayEffect = false;
                    Invoke("OKToPlayEffectAgain", m_EffectSpazTimer);
                }
            }
        }

        m_Initialized = true;
    }
    private void OKToPlayEffectAgain()
    {
        m_OKToPlayEffect = true;
    }

    private void OnOptionUpdate(ref UserOptionUpdateList newOptions)
    {
        OnUserInfoRefreshed();
    }

    private void GetValue(out string strval, out int intval)
    {
        strval = string.Empty;
        intval = 0;

        if(m_Type == Type.IGC || m_Type == Type.IAP || m_Type == Type.DAILY_GAME)
        {
            UserRecord userRecord = null;
            // The broadcast fills userRecord; if nothing answers it stays null, and the outputs
            // remain an empty string and zero.
            Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
            if(null != userRecord)
            {

                if(m_Type == Type.IGC)
                {
                    strval = userRecord.IgcBalance.ToString("N0");
                    intval = (int)userRecord.IgcBalance;
                }//IAP
                else if(m_Type == Type.IAP)
                {
                    strval = userRecord.PcBalance.ToString("N0");
                    intval = (int)userRecord.PcBalance;

                    // Every IAP read broadcasts PCBalanceChanged, including a refresh where the
                    // balance did not change.
                    Messenger.BroadcastToAllListeners("PCBalanceChanged");
                }//Daily Game
                else if(m_Type == Type.DAILY_GAME)
                {
                    TimeSpan timeSpan = TimeSpan.Zero;

                    if(userRecord.LastDailyPlay.HasValue)
                    {
                        if(DateTime.UtcNow > userRecord.LastDailyPlay)
                        {
                            // Subtracts the user's timezone offset in minutes from UTC, so the day
                            // comparison below uses the user's own calendar day.
                            DateTime time = (DateTime.UtcNow).AddMinutes(-userRecord.TimezoneOffset);

                            var now = Utilities.GetTimeSinceCentury(time).Days;
                            var then = Utilities.GetTimeSinceCentury(userRecord.LastDailyPlay.Value.AddMinutes( -userRecord.TimezoneOffset )).Days;

                            // If the last play fell on the same day, the countdown is the time
                            // left until midnight; for example, at 18:30 it shows 5:30:00.
                            // Otherwise the span stays zero.
                            if(now == then)
                            {
                                timeSpan = TimeSpan.FromDays(1) - time.TimeOfDay;
                            }
                        }
                    }
                    strval = Utilities.TimeSpanToHourMinSec (timeSpan);
                    // intval takes only the seconds component, 0 to 59, not the total, so the
                    // increase check compares values within one minute.
                    intval = timeSpan.Seconds;
                }
            }
        }
        if(m_Type == Type.OPTION)
        {
            Option option = null;
            Messenger<int, Option>.BroadcastToAllListeners("EndAPI:GetOption", ref m_OptionValue, ref option);
            if(null != option)
            {
                if(null != option.UserValues)
                {
                    if(option.MaxCount > 0)
                    {
                        // With a positive MaxCount the text reads count/max, so 3 of 10 gives
                        // "3/10"; otherwise only the count is shown. A null UserValues list counts
                        // as zero.
                        strval = option.UserValues.Count.ToString("N0") + "/" + option.MaxCount.ToString("N0");
                        intval = option.UserValues.Count;
                    }
                    else
                    {
                        strval = option.UserValues.Count.ToString("N0");
                        intval = option.UserValues.Count;
                    }
                }
                else
                {
                    if(option.MaxCount > 0)
                    {
                        strval = "0" + "/" + option.MaxCount.ToString("N0");
                        intval = 0;
                    }
                    else
                    {
                        strval = "0";
                        intval = 0;
                    }
                }
            }
        }
        if(m_Type == Type.APPOINTMENT)
        {
            m_AppointmentTimeRemaining = QuavaVoAPIUtilities.GetTimeUntilAppointmentFinish(m_OptionValue);
            strval = Utilities.TimeSpanToHourMinSec(m_AppointmentTimeRemaining);
            // As with the daily game, intval holds only the seconds component of the remaining
            // time.
            intval = m_AppointmentTimeRemaining.Seconds;
        }
    }
}
