/*
 * Sets up the panel for one stage's challenges and its difficulty choice. A
 * BringInActChallengePanel message stores the act, stage and stage option. It then reads the
 * user's saved StageProgress to fill the per-difficulty completion counts and brings the panel in.
 * As the panel comes in, the default difficulty button is selected again. That fires
 * OnDifficultyChanged, which rebuilds the list of five challenge buttons for that difficulty.
 * Joining a lobby room dismisses the panel.
 */
using System;
using UnityEngine;
using QuavaVoAPIModels;
using QuavaVo.Localization;

/// <summary>
/// This panel deals with setting up and launching a Stage, including the Difficulty mode selection
/// </summary>
public class PanelActChallenge : PanelUtility
{
    public UIPanelManager m_PanelManager;

    public PanelActChallengeButton m_ChallengeButtonPrefab;
    public UIScrollList m_ChallengeList;
    public SpriteText[] m_CompletionProgress;
    public UIRadioBtn[] m_DifficultyBtns;
    public int m_DefaultDifficulty;

    public SpriteText m_TitleText;

    protected int                   m_ActIndex;
    protected int                   m_StageIndex;
    protected StageProgress         m_StageProgress;
    protected Option                m_StageOption;
    /// <summary>
    /// -1 means no difficulty has been chosen yet; PopulateChallengeList does nothing until a
    /// difficulty button sets this.
    /// </summary>
    protected int                   m_CurrentDifficulty = -1;

    public override void Awake()
    {
        base.Awake();

        // The same handler is registered on every non-null difficulty button; the handler finds
        // which button fired by its index in the array.
        for (int i = 0; i < m_DifficultyBtns.Length; i++)
            if ( null != m_DifficultyBtns[i] )
                m_DifficultyBtns[i].AddValueChangedDelegate(OnDifficultyChanged);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<int, int, Option>.AddListener(gameObject, "BringInActChallengePanel", OnBringInActChallengePanel);
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<int, int, Option>.RemoveListener(gameObject, "BringInActChallengePanel", OnBringInActChallengePanel);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }
    
    public override void OnBringInStart( EZTransition EZTFinished )
    {
        base.OnBringInStart(EZTFinished);

        // select the default difficulty mode
        if (m_DifficultyBtns.Length > m_DefaultDifficulty && null != m_DifficultyBtns[m_DefaultDifficulty])
        {
            // Setting the value to false first means that setting it to true is always a change,
            // even when the button was already selected, so the list is rebuilt for the newly
            // loaded stage.
            if (m_DifficultyBtns[m_DefaultDifficulty].Value)
                m_DifficultyBtns[m_DefaultDifficulty].Value = false;
            m_DifficultyBtns[m_DefaultDifficulty].Value = true;
        }
    }

    void OnBringInActChallengePanel(ref int actIndex, ref int stageIndex, ref Option stageOption)
    {
        m_ActIndex = actIndex;
        m_StageIndex = stageIndex;
        m_StageOption = stageOption;
        UserOption option = m_StageOption != null ? m_StageOption.GetSiblingValues(m_StageOption.OptionID) : null;
        m_StageProgress = option != null ? option.DeserializeData<StageProgress>() : null;

        if (null != m_TitleText && null != m_StageOption)
        {
            m_TitleText.Text = m_ActIndex.ToString() + "-" + m_StageIndex.ToString() + " " + m_StageOption.LongName;
        }

        for (int i = 0; i < m_CompletionProgress.Length; i++)
        {
            if (null != m_CompletionProgress[i])
                m_CompletionProgress[i].Text = (m_StageProgress != null ? m_StageProgress.Count(i).ToString() : 0.ToString()) + "/" + 5.ToString();
        }
        BringInActChallengePanel();
    }

    void OnJoinedLobbyRoom(ref bool joined)
    {
        if (joined)
        {
            DismissActChallengePanel();
        }
    }

    void BringInActChallengePanel()
    {
        if (null != m_MyUIPanel)
        {
            m_MyUIPanel.BringIn();
        }
    }

    void DismissActChallengePanel()
    {
        if (null != m_MyUIPanel)
        {
            m_MyUIPanel.Dismiss();
        }
    }

    void OnDifficultyChanged(IUIObject obj)
    {
        UIRadioBtn button = (UIRadioBtn)obj;
        // A change can also be a button being switched off; only the button that became selected
        // goes on to set the difficulty.
        if (!button.Value) return;
        for (int i = 0; i < m_DifficultyBtns.Length; i++)
        {
            if (button == m_DifficultyBtns[i])
            {
                m_CurrentDifficulty = i;
                PopulateChallengeList();
            }
        }
    }
    void PopulateChallengeList()
    {
        if (null == m_ChallengeButtonPrefab || null == m_ChallengeList || m_CurrentDifficulty < 0)
            return;

        // The previous difficulty's buttons are cleared before the new ones are added.
        m_ChallengeList.ClearList(true);
        // There are always five challenges per stage and difficulty, indexed 0 to 4, and each
        // button parses its own challenge from the stage option.
        for ( int i = 0; i < 5; i++ )
        {
            PanelActChallengeButton button = UnityEngine.Object.Instantiate(m_ChallengeButtonPrefab) as PanelActChallengeButton;
            button.SetFromOption(m_StageOption, m_ActIndex, m_StageIndex, i, m_CurrentDifficulty);
            m_ChallengeList.AddItem(button.gameObject);
        }
    }

}
