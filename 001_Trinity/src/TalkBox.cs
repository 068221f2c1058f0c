/*
 * Queues dialog requests, each a portrait and a text, that arrive as DisplayDialog messages, and
 * shows them one at a time in a UI panel. When enabled, it places itself relative to the energy
 * panel or the camera and starts hidden. FixedUpdate opens the next entry whenever the panel is
 * closed. A check run once per second then hides the panel after the display time, which lets the
 * next entry show.
 */
using UnityEngine;
using System.Collections.Generic;


public class TalkBox : MonoBehaviour
{
    float m_StartTime;
    float m_TimeAlive;
    public float m_TalkBoxDisplayTime = 25f;
    public PackedSprite m_TalkingHeadsSprite;
    public SpriteText m_DialogText;
    bool m_Opened = false;
    UIPanel m_MyPanel;

    //queue these up for later display
    [System.Serializable]
    public class TalkEntry
    {
        public string m_PortraitName;
        public string m_DialogText;
    }

    List<TalkEntry> m_QueueContents = new List<TalkEntry>();

    #region Unity extension methods
    void OnEnable()
    {
        // If the camera is not found, screen placement is skipped, but the message listener is
        // still registered below.
        GameObject MainCamera = GameObject.Find("OrthographicCamera");
        if (null != MainCamera)
        {
            Camera cam = MainCamera.gameObject.GetComponent<Camera>();
            if (null != MainCamera)
            {
                EZScreenPlacement screen = this.gameObject.GetComponent<EZScreenPlacement>();
                if (null != screen)
                {
                    screen.renderCamera = cam;

                    GameObject EnergyPanel = GameObject.Find("UI_Panel_Energy");
                    if (EnergyPanel != null)
                    {
                        screen.relativeObject = EnergyPanel.transform;
                        // Parenting to the energy panel makes the box move with it.
                        this.transform.parent = EnergyPanel.transform;
                    }
                    else
                    {
                        screen.relativeObject = cam.transform;
                    }

                    m_MyPanel = this.gameObject.GetComponent<UIPanel>();
                    if (null == m_MyPanel)
                    {
                        Debug.Log("No TalkBox Helper Panel Found!");
                    }
                    else
                    {
                        m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissBack);
                        // The panel starts dismissed, and m_Opened false lets FixedUpdate open it
                        // when an entry arrives.
                        m_Opened = false;
                    }
                }
            }
        }

        Messenger<string, string>.AddListener(this.gameObject, "DisplayDialog", OnDisplayRequest);
    }

    void OnDisable()
    {
        Messenger<string, string>.RemoveListener(this.gameObject, "DisplayDialog", OnDisplayRequest);
    }

    // Use this for initialization
    void Start()
    {

    }

    void FixedUpdate()
    {
        if (false == m_Opened)
        {
            //check the queue for anything we need to display
            if (m_QueueContents.Count > 0)
            {
                DisplayDialog();
            }
        }
    } 
    #endregion

    #region Private Methods
    /// <summary>
    /// This runs through InvokeRepeating and cancels itself once the display time has passed.
    /// </summary>
    void CheckTimer()
    {
        if (true == m_Opened)
        {
            float currentTime = Time.time;
            m_TimeAlive = currentTime - m_StartTime;
            if (m_TimeAlive >= m_TalkBoxDisplayTime)
            {
                CancelInvoke("CheckTimer");
                FinishDialog();
            }
        }
    }

    void FinishDialog()
    {
        m_TimeAlive = 0f;
        m_Opened = false;

        m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissBack);
    }

    void OnDisplayRequest(ref string PortraitName, ref string dialogText)
    {
        TalkEntry newEntry = new TalkEntry();
        newEntry.m_PortraitName = PortraitName;
        newEntry.m_DialogText = dialogText;

        // Entries are appended, so they are shown in the order they arrive.
        m_QueueContents.Add(newEntry);
    }

    void DisplayDialog()
    {
        // With a display time of zero or less nothing opens, so FixedUpdate calls this again each
        // step and the entries stay queued.
        if (m_TalkBoxDisplayTime > 0f)
        {
            m_TimeAlive = 0f;
            m_StartTime = Time.time;
            if (m_QueueContents.Count > 0)
            {
                // The loop takes only the first entry and breaks right after removing it, so
                // enumeration never continues over the changed list.
                foreach (TalkEntry TE in m_QueueContents)
                {
                    m_DialogText.Text = TE.m_DialogText;
                    m_TalkingHeadsSprite.PlayAnim(TE.m_PortraitName);
                    m_QueueContents.Remove(TE);
                    break;
                }
            }

            m_Opened = true;
            m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
            // The first check runs at once. With the default 25 s, the box closes at the first
            // once-per-second check where 25 s have passed.
            InvokeRepeating("CheckTimer", 0f, 1f);
        }
    }
    #endregion
}
