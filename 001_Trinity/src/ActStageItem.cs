/*
 * One entry in an act's stage list, shown in one of three modes: play, unlock (purchase) or
 * locked. SetFromOption parses the act, stage and prerequisite numbers from option extras, fills
 * the labels and calls RefreshStatus. RefreshStatus is called again when this stage's unlock flag
 * changes or when the prerequisite mission completes. LoadStage either starts a single-player
 * adventure after a short delay (act 0) or asks for the act challenge panel. The static flag keeps
 * two items from starting a single-player join during the same delay.
 */
using UnityEngine;
using System.Collections;

public class ActStageItem : MonoBehaviour
{
    public SpriteText m_StageTitle;
    public SpriteText m_StarProgress;
    public SpriteText m_UnlockPcCost;
    public PackedSprite m_BgSprite;

    public Color m_ColorStarProgressEmpty;
    public Color m_ColorStarProgressActive;
    public Color m_ColorStarProgressComplete;

    public GameObject[] m_PlayMode;
    public GameObject[] m_UnlockMode;
    public GameObject[] m_LockStatus;

    protected QuavaVoAPIModels.Option m_Option;
    protected int m_ActIndex;
    protected int m_StageIndex;
    protected StageProgress m_StageProgress;
    protected int m_OptionPrereq;

    protected bool m_JoiningSinglePlayer;
    /// <summary>
    /// Shared by all items, so only one join can be pending at a time; m_JoiningSinglePlayer marks
    /// the instance that set it.
    /// </summary>
    protected static bool sm_JoiningSinglePlayer = false;

    protected void OnEnable()
    {
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
        Messenger<int>.AddListener(gameObject, MsgKeys.MissionComplete, OnMissionComplete);
    }

    protected void OnDisable()
    {
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionComplete, OnMissionComplete);

        // Only the instance that started the join clears the shared flag when it is disabled, so a
        // disable during the delay does not leave every item blocked.
        if (m_JoiningSinglePlayer)
        {
            m_JoiningSinglePlayer = false;
            sm_JoiningSinglePlayer = false;
        }
    }

    protected void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList list)
    {
        if (m_Option == null)
            return;

        for (int i = 0; i < list.Updates.Count; i++)
        {
            if (list.Updates[i].UnlockChanged && list.Updates[i].UserOption.OptionID == m_Option.OptionID)
            {
                RefreshStatus();
                break;
            }
        }
    }

    protected void OnMissionComplete(ref int optionID)
    {
        // A prerequisite of 0 means none, so mission completions are ignored.
        if (m_Option == null || m_OptionPrereq <= 0)
            return;

        if (optionID == m_OptionPrereq)
        {
            RefreshStatus();
        }
    }

    public void SetFromOption(QuavaVoAPIModels.Option option)
    {
        m_Option = option;
        // The act number comes from the parent's "act" extra; with no parent, m_ActIndex keeps its
        // previous value, which is 0 on a fresh item.
        if (m_Option.Parent != null)
            m_ActIndex = int.Parse(m_Option.Parent.GetExtra("act"));
        m_StageIndex = int.Parse(m_Option.GetExtra("stage"));
        // A stage without a "prereq" extra gets 0, which RefreshStatus treats as always satisfied.
        m_OptionPrereq = m_Option.HasExtra("prereq") ? int.Parse(m_Option.GetExtra("prereq")) : 0;

        if (null != m_StageTitle)
        {
            // Act 2, stage 3 with long name "Outpost" produces "2-3 Outpost".
            m_StageTitle.Text = m_ActIndex.ToString() + "-" + m_StageIndex.ToString() + " " + option.LongName;
        }
        if (null != m_UnlockPcCost)
        {
            // "F0" drops decimals, so a cost of 150.0 shows as "150".
            m_UnlockPcCost.Text = m_Option.PcCost.ToString("F0");
        }

        RefreshStatus();
    }

    private void LoadStage()
    {
        if (m_Option == null)
            return;

        if (m_ActIndex == 0)
        {
            // A join is already pending from some item, so a second press starts nothing.
            if (sm_JoiningSinglePlayer)
                return;

            bool isInLobby = false;
            Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
            if (isInLobby)
                return;

            // Act 0 always starts at difficulty 0 and challenge 0; these values select which
            // challenge settings are parsed.
            int difficulty = 0;
            int challenge = 0;
            ChallengeBase challengeObj = null;
            string challengeExtras = string.Empty; 
            if (null != ChallengeManager.Instance)
            {
                ChallengeManager.Instance.ParseChallenges(m_Option, challenge, difficulty, out challengeObj, out challengeExtras);
            }
            // Prerequisites come only from a parsed challenge object; with no ChallengeManager
            // there are none.
            int[] optionPrereqs = null != challengeObj ? challengeObj.GetOptionPrereqs(challengeExtras) : null;
            PanelActChallengeButton.SetGlobalAdventureSettings(m_ActIndex, m_StageIndex, difficulty, challenge, optionPrereqs);
            MainMenuManager.Menu showMenu = MainMenuManager.Menu.None;
            // Menu.None is broadcast to close the current menu before the join.
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref showMenu);
            // Started by name, and the flags are set on its first step, so the guard is in place
            // before this method returns.
            StartCoroutine("DelayJoinSinglePlayer");
        }
        else
        {
            Messenger<int, int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("BringInActChallengePanel", ref m_ActIndex, ref m_StageIndex, ref m_Option);
        }
    }

    private IEnumerator DelayJoinSinglePlayer()
    {
        m_JoiningSinglePlayer = sm_JoiningSinglePlayer = true;
        // The flags stay set for the whole half-second wait, which blocks other items from
        // joining.
        yield return new WaitForSeconds(0.5F);
        m_JoiningSinglePlayer = sm_JoiningSinglePlayer = false;
        // FindObjectOfType searches the scene at call time, and the join is skipped if no
        // MainMenuManager exists.
        MainMenuManager m_MainMenuManager = (MainMenuManager)FindObjectOfType(typeof(MainMenuManager));
        if (m_MainMenuManager != null)
            m_MainMenuManager.JoinGameBox_SinglePlayer();
    }

    private IEnumerator DelayBeginMatchImmediate()
    {
        // Waits three frames before broadcasting the immediate offline match start.
        yield return null;
        yield return null;
        yield return null;
        Messenger.BroadcastToAllListeners("BeginOfflineMatchImmediate");
    }

    private void UnlockNow()
    {
        if (m_Option != null && m_Option.UserValues != null)
        {
            // An option that is already owned or auto-granted only needs a refresh; otherwise a
            // purchase dialog opens with the AUTO currency choice.
            if (m_Option.AutoSet || m_Option.UserValues.Unlocked)
            {
                RefreshStatus();
            }
            else
            {
                PurchaseDialogListener.Currency purchaseType = PurchaseDialogListener.Currency.AUTO;
                Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_Option.OptionID, ref purchaseType);
            }
        }
    }

    /// <summary>
    /// Enables objects based on current state
    /// - Play = Anyone can play
    /// - Unlock = Player can't play, but they can unlock
    /// - Lock = State disabled
    /// </summary>
    private void RefreshStatus()
    {
        bool showJoinMode = false;
        bool showUnlockMode = false;
        bool showLockMode = false;
        bool prereqSatisfied = true;

        // This stage's user values are read through GetSiblingValues with its own ID, and the
        // stored StageProgress is deserialized from them.
        QuavaVoAPIModels.UserOption tmpUnlockOpt = (m_Option != null ? m_Option.GetSiblingValues(m_Option.OptionID) : null);
        m_StageProgress = (tmpUnlockOpt != null ? tmpUnlockOpt.DeserializeData<StageProgress>() : null);

        if (null != m_StarProgress)
        {
            int progress = m_StageProgress != null ? m_StageProgress.TotalCount() : 0;
            // Total stars = difficulties × challenges. For example, 3 × 4 = 12: 0 uses the empty
            // colour, 12 the complete colour, and 1 to 11 the active colour.
            int totalProgress = QuavaVoAPIUtilities.GetNumDifficulties(m_ActIndex) * QuavaVoAPIUtilities.GetNumChallenges(m_ActIndex);

            m_StarProgress.Text = progress.ToString() + "/" + totalProgress.ToString();
            if (progress == 0)
                m_StarProgress.Color = m_ColorStarProgressEmpty;
            else if (progress == totalProgress)
                m_StarProgress.Color = m_ColorStarProgressComplete;
            else
                m_StarProgress.Color = m_ColorStarProgressActive;
        }

        if (m_OptionPrereq > 0)
        {
            prereqSatisfied = QuavaVoAPIUtilities.GetHasOption(m_OptionPrereq);
        }

        if (prereqSatisfied)
        {
            // Play mode when the stage is auto-granted or the user has unlocked it.
            if (m_Option.AutoSet || (tmpUnlockOpt != null && tmpUnlockOpt.Unlocked))
            {
                showJoinMode = true;
            }
            else if (m_Option.Parent == null || m_Option.Parent.AutoSet || (m_Option.Parent.UserValues != null && m_Option.Parent.UserValues.Unlocked))
            {
                // Check to see if the previous item is unlocked and has progress
                QuavaVoAPIModels.Option tmpPreviousOption = QuavaVoAPIUtilities.GetStageOption(m_ActIndex, m_StageIndex - 1);
                QuavaVoAPIModels.UserOption tmpPreviousUnlockOpt = (tmpPreviousOption != null ? tmpPreviousOption.GetSiblingValues(tmpPreviousOption.OptionID) : null);
                if (tmpPreviousOption != null)
                {
                    if (tmpPreviousOption.AutoSet || (tmpPreviousUnlockOpt != null && tmpPreviousUnlockOpt.Unlocked))
                    {
                        StageProgress prog = tmpPreviousUnlockOpt != null ? tmpPreviousUnlockOpt.DeserializeData<StageProgress>() : null;
                        if (prog != null && prog.TotalCount() > 0)
                            showUnlockMode = true;
                    }
                }
            }
        }

        // Exactly one of the three modes is active after this line.
        showLockMode = (!showUnlockMode && !showJoinMode);

        // These loops do no null checks, so every slot in the three arrays must be assigned.
        for (int i = 0; i < m_PlayMode.Length; i++)
        {
            m_PlayMode[i].SetActive(showJoinMode);
        }
        for (int i = 0; i < m_UnlockMode.Length; i++)
        {
            m_UnlockMode[i].SetActive(showUnlockMode);
        }
        for (int i = 0; i < m_LockStatus.Length; i++)
        {
            m_LockStatus[i].SetActive(showLockMode);
        }
    }
}
