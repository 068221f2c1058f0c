using UnityEngine;

public class PanelMissionObjective : PanelUtility
{
    public SpriteText MissionTextObjectText;                            // Text for the "TEXT" stage object
    public SpriteText MissionTitleObjectText;                           // Text for the "TITLE" stage object
    public SpriteText MissionActNumberText;                             // Text for the "ACTNUMBER" stage object
    public SpriteText MissionStageTitleText;                            // Rev2 name for MissionTitleObjectText Text
    public SpriteText MissionStageLongNameText;                         // Rev2 Missing Text Field
    public UIButton MissionContinueButton;
    public GameObject PlaceholderGiverIcon;                             // Placeholder Giver Icon Replacement
    public GameObject PlaceholderOther01;                               // Placeholder Other Art Area 01
    public GameObject PlaceholderOther02;                               // Placeholder Other Art Area 02
    public GameObject PlaceholderOther03;                               // Placeholder Other Art Area 03
    public GameObject PlaceholderOther04;                               // Placeholder Other Art Area 04
    public GameObject PlaceholderOther05;                               // Placeholder Other Art Area 05


    protected bool m_SkipPause = false;
    protected bool m_Paused = false;

    public bool SkipPause
    {
        get { return m_SkipPause; }
        set { m_SkipPause = value; }
    }

    /// <summary>
    /// Listeners live from Awake to OnDestroy, not OnEnable/OnDisable, so a dismissed panel still
    /// answers ReviewObjectives and DestroyPreviousPanels.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        Messenger.AddListener(gameObject, "DestroyPreviousPanels", OnDestroyPreviousPanels);
        Messenger.AddListener(gameObject, "ReviewObjectives", OnReviewObjectives);
    }

    public void OnDestroy()
	{
        Messenger.RemoveListener(gameObject, "DestroyPreviousPanels", OnDestroyPreviousPanels);
        Messenger.RemoveListener(gameObject, "ReviewObjectives", OnReviewObjectives);
	}

    void OnClose()
    {
        Dismiss();
    }

    void OnDestroyPreviousPanels()
    {
        // Unpause before destroying, because OnDismissEnd will not run for a destroyed panel and
        // the time scale would stay at 0.
        if (m_Paused)
        {
            SetPaused(false);
        }

        Destroy(this.gameObject);
    }

    void OnReviewObjectives()
    {
        BringIn();
    }

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        // Bringing the panel in freezes game time unless SkipPause was set before BringIn.
        if(!m_SkipPause)
        {
            SetPaused(true);
        }
    }

    public override void OnDismissEnd(EZTransition EZTFinished)
    {
        base.OnDismissEnd(EZTFinished);

        if (m_Paused)
        {
            SetPaused(false);
        }
    }

    /// <summary>
    /// Resuming always sets the time scale to 1, not to whatever it was before pausing.
    /// </summary>
    void SetPaused(bool paused)
    {
        m_Paused = paused;
        Time.timeScale = paused ? 0.0F : 1.0F;
    }
}
