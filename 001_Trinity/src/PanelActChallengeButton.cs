/*
 * Drives one challenge entry in the stage panel. It parses its challenge from the stage option,
 * shows the title and up to two required-item thumbnails, and toggles display groups for the
 * complete, locked and ownership states. SetFromOption must be called first, because it fills the
 * fields that RefreshStatus, LoadStage and BuyNow read. RefreshStatus runs again whenever a user
 * option update changes the unlock state of one of the challenge's prerequisite options. LoadStage
 * writes the selection into GlobalSettings through SetGlobalAdventureSettings and starts a
 * single-player game.
 */
using System;
using UnityEngine;
using QuavaVoAPIModels;

/// <summary>
/// This handles setup/launching of a single Challenge for a Stage
/// </summary>
public class PanelActChallengeButton : MonoBehaviour
{
    public GameObject[] m_ShowComplete;
    public GameObject[] m_ShowIncomplete;
    public GameObject[] m_ShowDontOwn;
    public GameObject[] m_ShowLocked;     // Locked from progression
    public GameObject[] m_ShowUnlocked;   // Unlocked from progression

    public SpriteText m_TitleText;
    public SpriteText m_OwnershipText;

    public PackedSprite m_BgSprite;
    public WebUIImage m_WebImage1;
    public WebUIImage m_WebImage2;
    public Color[] m_DifficultyBgColor;
    public Color[] m_LockedDifficultyBgColor;

    public bool m_UseLockedDifficultyBgColor = true;

    protected int m_ActIndex;
    protected int m_StageIndex;
    protected int m_ChallengeIndex;
    protected int m_Difficulty;

    protected Option m_StageOption;
    protected StageProgress m_StageProgress;
    protected ChallengeBase m_Challenge;
    protected string m_ChallengeData;
    /// <summary>
    /// These are the option IDs of the items the challenge requires. The array is null or empty
    /// when no challenge was parsed or when the challenge needs no items; either case turns off
    /// update handling and thumbnails.
    /// </summary>
    protected int[] m_ChallengeOptionPrereqs;

    protected void OnEnable()
    {
        Messenger<UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
    }

    protected void OnDisable()
    {
        Messenger<UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
    }

    protected void OnUserOptionsUpdated(ref UserOptionUpdateList list)
    {
        // With no prerequisites, no update can change the ownership state, so the message is
        // ignored.
        if (m_ChallengeOptionPrereqs == null || m_ChallengeOptionPrereqs.Length == 0) return;

        bool containsChallengeUpdate = false;

        for (int index = 0; index < list.Updates.Count; index++)
        {
            // Updates that do not change unlock state are skipped, and the scan stops at the first
            // prerequisite match, so RefreshStatus runs at most once per message.
            if (!list.Updates[index].UnlockChanged) continue;

            for (int optionIndex = 0; optionIndex < m_ChallengeOptionPrereqs.Length; optionIndex++)
            {
                if (m_ChallengeOptionPrereqs[optionIndex] == list.Updates[index].UserOption.OptionID)
                {
                    containsChallengeUpdate = true;
                    break;
                }
            }

            if (containsChallengeUpdate)
            {
                break;
            }
        }
        
        if (containsChallengeUpdate)
        {
            RefreshStatus();
        }
    }

    public void SetFromOption( Option option, int actIndex, int stageIndex, int challengeIndex, int difficulty )
    {
        m_StageOption = option;
        m_ActIndex = actIndex;
        m_StageIndex = stageIndex;
        m_ChallengeIndex = challengeIndex;
        m_Difficulty = difficulty;
        // This is cleared first so that, when there is no ChallengeManager instance, the title is
        // empty and no prerequisites are set.
        m_Challenge = null;

        if (null != ChallengeManager.Instance)
        {
            ChallengeManager.Instance.ParseChallenges(option, challengeIndex, difficulty, out m_Challenge, out m_ChallengeData);
        }

        m_ChallengeOptionPrereqs = null != m_Challenge ? m_Challenge.GetOptionPrereqs(m_ChallengeData) : null;
        
        if (null != m_TitleText)
        {
            m_TitleText.Text = null != m_Challenge ? m_Challenge.GetTitle(m_ChallengeData) : String.Empty;
        }

        if (null != m_OwnershipText)
        {
            // The ownership text is fully transparent (alpha 0) when there is no challenge or
            // nothing to own, and fully opaque otherwise.
            Utilities.SetAlphaOnParentAndChildrenText(m_OwnershipText.gameObject, null == m_Challenge || m_ChallengeOptionPrereqs == null || m_ChallengeOptionPrereqs.Length == 0 ? 0.0f : 1.0f);
        }

        // Both thumbnails are hidden by clearing their end colour; SetOptionThumbnail makes one
        // visible only when its option is found.
        if (null != m_WebImage1) m_WebImage1.EndColor = Color.clear;
        if (null != m_WebImage2) m_WebImage2.EndColor = Color.clear;

        if (null != m_ChallengeOptionPrereqs && m_ChallengeOptionPrereqs.Length > 0)
        {
            // Thumbnails are taken from the end of the list; for example, with prerequisites [10,
            // 20, 30], image 1 shows 30 and image 2 shows 20.
            SetOptionThumbnail(m_WebImage1, m_ChallengeOptionPrereqs[m_ChallengeOptionPrereqs.Length - 1]);
            if (m_ChallengeOptionPrereqs.Length > 1)
            {
                SetOptionThumbnail(m_WebImage2, m_ChallengeOptionPrereqs[m_ChallengeOptionPrereqs.Length - 2]);
            }
        }

        RefreshStatus();
    }

    public void UpdateColorFromDifficulty(bool isLocked)
    {
        if (null != m_BgSprite)
        {
            // The locked palette is used only when enabled and long enough for this difficulty;
            // otherwise the normal palette is used. If neither array covers the index, the colour
            // is left unchanged.
            if (isLocked && m_UseLockedDifficultyBgColor && m_Difficulty < m_LockedDifficultyBgColor.Length)
                m_BgSprite.Color = m_LockedDifficultyBgColor[m_Difficulty];
            else if (m_Difficulty < m_DifficultyBgColor.Length)
                m_BgSprite.Color = m_DifficultyBgColor[m_Difficulty];
        }
    }

    public static void SetGlobalAdventureSettings(int act,int stage,int difficulty, int challenge, int[] prereqs)
    {
        // Scene names are built from act and stage; for example, act 2 stage 3 gives the sub map
        // "Act2-3" and the background "Act2-BG".
        GlobalSettings.sSubMapName = "Act" + act + "-" + stage;
        GlobalSettings.sAdventureMapName = "Act" + act + "-BG";

        // On mobile, the "-Mobile" variant, such as "Act2-BG-Mobile", replaces the background name
        // only when a scene bundle or a streamable level with that name exists.
        if (PlatformExtraInfo.IsMobile(true))
        {
            string mobileName = GlobalSettings.sAdventureMapName + "-Mobile";

            // Second part of this check (on Unity scene) is for cases where we use a non-bundled scene (i.e. map files)
            if ((null != SceneBundleManager.Instance && SceneBundleManager.Instance.HasScene(mobileName)) || Application.CanStreamedLevelBeLoaded(mobileName))
            {
                GlobalSettings.sAdventureMapName = mobileName;
            }
        }

        GlobalSettings.sAdventureAct = act;
        GlobalSettings.sAdventureStage = stage;
        GlobalSettings.sAdventureDifficulty = difficulty;
        GlobalSettings.sAdventureChallenge = challenge;
        GlobalSettings.sAdventureRequiredOptions = prereqs;
    }

    public void LoadStage()
    {
        // Nothing is launched without a stage option from SetFromOption.
        if (null == m_StageOption) return;
        SetGlobalAdventureSettings(m_ActIndex, m_StageIndex, m_Difficulty, m_ChallengeIndex, m_ChallengeOptionPrereqs);
        // If no MainMenuManager is found, the adventure settings are still stored but no game is
        // started.
        MainMenuManager mainMenuManager = (MainMenuManager)FindObjectOfType(typeof(MainMenuManager));
        if (null != mainMenuManager)
        {
            mainMenuManager.JoinGameBox_SinglePlayer();
        }
    }

    public void BuyNow()
    {
        // Only the first required item that is found and not yet owned (no tier) is acted on. Ships
        // and weapons open their web details, and anything else opens the purchase dialog with
        // automatic currency.
        if (null != m_ChallengeOptionPrereqs && m_ChallengeOptionPrereqs.Length > 0)
        {
            for (int i = 0; i < m_ChallengeOptionPrereqs.Length; i++)
            {
                Option option;
                if (QuavaVoAPIUtilities.GetOption(m_ChallengeOptionPrereqs[i], out option))
                {
                    if (!QuavaVoAPIUtilities.HasAnyTier(option.UserValues))
                    {
                        if (option.Type == "ship" || option.Type == "weapon")
                        {
                            Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref option.OptionID);
                            break;
                        }
                        else
                        {
                            PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.AUTO;
                            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref option.OptionID, ref currency);
                            break;
                        }
                    }
                }            
            }
        }
    }

    #region private
    /// <summary>
    /// The stage's saved progress is reread on every call, so the star data reflects the latest
    /// user options.
    /// </summary>
    private void RefreshStatus()
    {
        bool isComplete = false;
        bool isOwned = true;
        bool isLocked = true;

        UserOption option = m_StageOption != null ? m_StageOption.GetSiblingValues(m_StageOption.OptionID) : null;
        m_StageProgress = option != null ? option.DeserializeData<StageProgress>() : null;

        if (m_StageProgress != null)
            isComplete = m_StageProgress.Star(m_Difficulty, m_ChallengeIndex);

        // A challenge is unlocked when it is complete, is challenge 0, or challenge 0 of the same
        // difficulty has a star; for example, challenge 3 on difficulty 1 unlocks once Star(1, 0)
        // is true.
        if (isComplete || m_ChallengeIndex == 0 || (m_StageProgress != null && m_StageProgress.Star(m_Difficulty, 0)))
            isLocked = false;

        if ( null != m_ChallengeOptionPrereqs && m_ChallengeOptionPrereqs.Length > 0 )
        {
            for ( int i = 0; i < m_ChallengeOptionPrereqs.Length; i++ )
            {                
                Option requiredItemOption;
                if ( !QuavaVoAPIUtilities.GetOption(m_ChallengeOptionPrereqs[i], out requiredItemOption))
                { 
                    // If any prerequisite option cannot be found, the method returns before any
                    // display group or colour is updated, leaving the previous state on screen.
                    return; 
                }

                bool itemOwned = false;

                // Ships count as owned if they have any user values or a highest tier above 1;
                // weapons need user values; any other type uses its Unlocked flag. An item with no
                // user values stays not owned.
                if (requiredItemOption.Type == "ship"
                    && ((requiredItemOption.UserValues != null && requiredItemOption.UserValues.Count > 0) //Must own
                        || QuavaVoAPIUtilities.GetHighestTier(requiredItemOption.OptionID) > 1)) //or be awarded T1
                {    
                    itemOwned = true;
                }
                else if (requiredItemOption.Type == "weapon" && requiredItemOption.UserValues != null && requiredItemOption.UserValues.Count > 0)
                {
                    //Owned by user
                    itemOwned = true;
                }
                else if (requiredItemOption.UserValues != null)
                {
                    itemOwned = requiredItemOption.UserValues.Unlocked;
                }

                if (!itemOwned)
                {
                    // A single missing item marks the whole challenge as not owned, and the
                    // remaining items are not checked.
                    isOwned = false;
                    break;
                }
            }
        }

        // DontOwn shows only for unlocked challenges that are missing an item, and Unlocked only
        // when the challenge is unlocked and every item is owned. A locked challenge shows Locked
        // whatever its ownership.
        for ( int i = 0; i < m_ShowComplete.Length; i++ )
            m_ShowComplete[i].SetActive(isComplete);
        for ( int i = 0; i < m_ShowIncomplete.Length; i++ )
            m_ShowIncomplete[i].SetActive(!isComplete);
        for ( int i = 0; i < m_ShowDontOwn.Length; i++ )
            m_ShowDontOwn[i].SetActive(!isOwned && !isLocked);
        for ( int i = 0; i < m_ShowLocked.Length; i++ )
            m_ShowLocked[i].SetActive(isLocked);
        for (int i = 0; i < m_ShowUnlocked.Length; i++)
            m_ShowUnlocked[i].SetActive((isOwned && !isLocked));

        UpdateColorFromDifficulty(isLocked);
    }

    /// <summary>
    /// Nothing happens when the image is null or the option is unknown, so the image keeps the
    /// clear colour set in SetFromOption.
    /// </summary>
    private void SetOptionThumbnail(WebUIImage webImage, int optionID)
    {
        Option requiredItemOption;
        if (null != webImage && QuavaVoAPIUtilities.GetOption(optionID, out requiredItemOption))
        {
            webImage.EndColor = Color.white;
            webImage.LoadImage(requiredItemOption.ThumbnailUrl);
        }
    }

    #endregion
}
