/*
 * Shows client achievement pop-ups one at a time and posts reward notices to chat.
 * "DoClientUIAchievement" resolves an Achievement by list index and passes it to DoAchievement.
 * DoAchievement fetches the backend Option and rebuilds the achievement table. For a repeat it
 * only posts the reward; for a first award it also fills and shows the panel, starts a display
 * timer and sets the Steam achievement on that platform. While a pop-up is showing, further
 * first-time awards wait in m_Backlog. FinishAchievement, reached from the timer in Update or from
 * "CloseAchievement", dismisses the panel and starts the next queued award. The static
 * GetFinalIgcReward overloads scale an option's IgcReward by boost or bonus.
 */
using UnityEngine;
using System.Collections;

using QuavaVoAPIModels;

public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Backlog entry; only first-time awards are ever queued, because repeats return before the
    /// queueing branch.
    /// </summary>
    protected class QueuedAchievement
    {
        public Achievement achievement;
        public bool firstTime;

        public QueuedAchievement( Achievement a, bool ft )
        {
            achievement = a;
            firstTime = ft;
        }
    }

    public UIPanel m_MasterPanel;
    public SpriteText m_TextHeader;
    public SpriteText m_TextBangAmount;
    public GameObject m_BangAwardedIcon;

    AchievementList m_AchievementList;
    Achievement m_Current = null;
    /// <summary>
    /// Null whenever nothing is on screen; Update ticks it only while it is set.
    /// </summary>
    Timer m_DisplayTimer = null;

    /// <summary>
    /// A non-generic Queue, so entries are cast back to QueuedAchievement when dequeued.
    /// </summary>
    Queue m_Backlog = new Queue();

    void Start()
    {
        // Fetched once at Start; OnDoClientUIAchievement depends on it being found.
        Messenger<AchievementList>.BroadcastToAllListeners( "GetAchievementList", ref m_AchievementList );
    }

    void OnEnable()
    {
        Messenger<int, bool>.AddListener( gameObject, "DoClientUIAchievement", OnDoClientUIAchievement );
        Messenger.AddListener( gameObject, "CloseAchievement", OnCloseAchievement );
    }

    void OnDisable()
    {
        Messenger<int, bool>.RemoveListener( gameObject, "DoClientUIAchievement", OnDoClientUIAchievement );
        Messenger.RemoveListener( gameObject, "CloseAchievement", OnCloseAchievement );
    }

    void Update()
    {
        if( null != m_DisplayTimer )
        {
            m_DisplayTimer.Update( Time.deltaTime );
            if( m_DisplayTimer.GetIsElapsed() )
            {
                FinishAchievement();
            }
        }
    }

    void OnDoClientUIAchievement( ref int ListIndex, ref bool FirstTime )
    {
        // The index is a position in m_AchievementList, the value the server sends; an
        // out-of-range index gives null and is ignored.
        Achievement NewAchievement = m_AchievementList.GetAchievementFromIndex( ListIndex );
        if( null != NewAchievement )
        {
            DoAchievement( NewAchievement, FirstTime );
        }
    }

    void DoAchievement(Achievement NewAchievement, bool FirstTime)
    {

        int OptionID = (int)NewAchievement.m_OptionIndex;
        Option option = null;
        Messenger<int, Option>.BroadcastToAllListeners("EndAPI:GetOption", ref OptionID, ref option);

        // Don't do the achievement if we don't get valid option
        if (null == option)
        {
            return;
        }

        // The table is rebuilt for repeats as well, before the first-time check.
        Messenger.BroadcastToAllListeners("RebuildAchievementTable");

        if (!FirstTime)
        {
            ProcessReward(NewAchievement);
            //If the rewards were given due to a repeat, no UI is necessary
            return;
        }

        // m_Current is set only when m_MasterPanel exists, so without a panel nothing is queued
        // and each award is processed at once.
        if (null == m_Current)
        {
            if (null != m_MasterPanel)
            {
                if ( null != m_TextHeader)
                {
                    m_TextHeader.Text = option.Name;
                }

                int BangReward = GetFinalIgcReward(option, false);
                if (null != m_TextBangAmount)
                {
                    m_TextBangAmount.Text = BangReward.ToString();
                    // Hides the amount when the reward is zero or less.
                    m_TextBangAmount.Hide( BangReward <= 0 );
                }
                if (null != m_BangAwardedIcon)
                {
                    m_BangAwardedIcon.SetActive(BangReward > 0);
                }

                WebUIImage MasterWebImage = m_MasterPanel.GetComponentInChildren<WebUIImage>();

                if (null != MasterWebImage)
                {
                    MasterWebImage.LoadImage(option.ImageUrl);
                }

                m_MasterPanel.BringIn();

                BasicEffect.PlayEffect(m_MasterPanel.gameObject, NewAchievement.m_DisplayEffect);

                m_Current = NewAchievement;

                // The pop-up stays up for the achievement's m_DisplayTime seconds unless
                // "CloseAchievement" ends it sooner.
                m_DisplayTimer = new Timer(NewAchievement.m_DisplayTime, false);
            }
            ProcessReward(NewAchievement);

            // We issue SetAchievement in Client to push it to Steam.

            if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM)
            {
                // The Steam achievement name is the option ID as a string.
                Steamworks.Stats.SetAchievement( OptionID.ToString() );
            }
        }
        else
        {
            m_Backlog.Enqueue( new QueuedAchievement( NewAchievement, FirstTime ) );
        }
    }

    /// <summary>
    /// Looks up another account's record; without that record it returns the unscaled reward,
    /// rounded.
    /// </summary>
    public static int GetFinalIgcReward(int OptionID, long EndAccountID, bool IncludeBoost)
    {
        QuavaVoAPIModels.Option option = null;
        Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref OptionID, ref option);

        if (option == null)
            return 0;

        QuavaVoAPIModels.UserRecord UserInfo = null;
        Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref EndAccountID, ref UserInfo);

        if (UserInfo == null)
            return Mathf.RoundToInt(((float)option.IgcReward));

        return GetFinalIgcReward(option, UserInfo, IncludeBoost);
    }

    public static int GetFinalIgcReward(QuavaVoAPIModels.Option option, bool IncludeBoost)
    {
        QuavaVoAPIModels.UserRecord UserInfo = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo" , ref UserInfo);

        if (UserInfo == null)
            return Mathf.RoundToInt(((float)option.IgcReward));

        return GetFinalIgcReward(option, UserInfo, IncludeBoost);
    }


    public static int GetFinalIgcReward(QuavaVoAPIModels.Option option, QuavaVoAPIModels.UserRecord userInfo, bool IncludeBoost)
    {
        // The boost multiplier applies only when requested and the boost system is on; otherwise
        // it is 1.
        float BoostRate = (IncludeBoost && MetricsManager.BoostSystemEnabled) ? XpRewards.WIN_BOOST : 1.0f;
        float IgcPercent = 1.0f;
        // Only repeatable options are scaled; any other option pays its IgcReward unchanged.
        if (option.IsRepeatable)
        {
            // A boost counts as active when its expiry lies in the future in UTC, or when the
            // count is positive.
            if (MetricsManager.BoostSystemEnabled && ((userInfo.IgcExpire != null && userInfo.IgcExpire.Value > System.DateTime.UtcNow) || userInfo.IgcCount > 0))
            {
                IgcPercent = BoostRate;
            }
            else if (MetricsManager.BonusSystemEnabled)
            {
                // Bonus times 0.001 is capped at 0.25 and then divided by 0.25, giving a 0–1
                // fraction. A Bonus of 100 gives 0.1 / 0.25 = 0.4; a Bonus of 250 or more gives 1.
                IgcPercent = Mathf.Min((userInfo.Bonus * .001f), 0.25f) / 0.25f;
            }
        }

        // The 0.001 offset before the ceiling makes products within 0.001 above a whole number
        // land on it. For a reward of 50 at 0.4 the product is 20, so ceil(19.999) = 20; a product
        // of 20.4 gives 21.
        return Mathf.CeilToInt((IgcPercent * (float)(option.IgcReward) - .001f));
    }

    void OnCloseAchievement()
    {
        FinishAchievement();
    }
    
    void ProcessReward(Achievement ach)
    {
        int OptionID = (int)ach.m_OptionIndex;
        Option option = null;
        Messenger<int, Option>.BroadcastToAllListeners("EndAPI:GetOption", ref OptionID, ref option);

        if (option != null)
        {
            int Reward = GetFinalIgcReward(option, false);
            // A chat line is posted only for a positive reward.
            if (Reward > 0)
            {
                ChatEntry Entry = new ChatEntry();
                Entry.Type = ChatManager.MessageType.NOTIFICATION_REWARD;
                Entry.Text = LocalizationManager.Translate("Misc_RewardUnlocked", null, option.Name, Reward);
                Messenger<ChatEntry>.BroadcastToAllListeners(MsgKeys.LogChatEntryLine, ref Entry);
            }
        }
        
    }

    public void FinishAchievement()
    {
        if (null != m_Current)
        {
            if (null != m_MasterPanel)
            {
                m_MasterPanel.Dismiss();
            }
            m_Current = null;
        }

        // Cleared even when nothing was showing, so Update stops ticking.
        m_DisplayTimer = null;

        if (m_Backlog.Count > 0)
        {
            // m_Current is null by now, so DoAchievement shows the dequeued award immediately
            // instead of queueing it again.
            QueuedAchievement NextPending = m_Backlog.Dequeue() as QueuedAchievement;

            DoAchievement(NextPending.achievement, NextPending.firstTime);
        }
    }
}
