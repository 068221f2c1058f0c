/*
 * Help panel that shows the average network ping and frame rate. A "ToggleHUDHelp" message brings
 * the panel in and refreshes both labels at once. A repeating timer advanced in FixedUpdate
 * refreshes them again every m_SecondsToRefreshDisplays seconds, and hidden labels are skipped.
 */
using UnityEngine;

public class HUDHelp : MonoBehaviour
{
    public SpriteText m_NetworkPingDisplay;
    public SpriteText m_FPSDisplay;

    public float m_SecondsToRefreshDisplays = 1.0f;

    private UIPanel m_MyPanel;

    protected Timer m_RefreshDisplaysTimer;

    public virtual void OnEnable()
    {
        Messenger.AddListener(gameObject, "ToggleHUDHelp", OnTAP);
    }

    public virtual void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "ToggleHUDHelp", OnTAP);
    }

    public void Start()
    {
        m_MyPanel = GetComponent<UIPanel>();
        // Start runs before the first FixedUpdate, so the timer exists by the time it is advanced.
        m_RefreshDisplaysTimer = new Timer(m_SecondsToRefreshDisplays, true);
    }

    public void FixedUpdate()
    {
        m_RefreshDisplaysTimer.Update(Time.deltaTime);
        if (m_RefreshDisplaysTimer.GetIsElapsed())
        {
            UpdateNetworkPingDisplay();
            UpdateFPSDisplay();

            // Resetting after each refresh starts the next interval.
            m_RefreshDisplaysTimer.Reset();
        }
    }

    public void OnTAP()
    {
        if (null != m_MyPanel)
        {
            m_MyPanel.BringIn();
        }

        if (null != m_NetworkPingDisplay)
        {
            UpdateNetworkPingDisplay();
        }

        if (null != m_FPSDisplay)
        {
            UpdateFPSDisplay();
        }
    }

    private void UpdateNetworkPingDisplay()
    {
        if (null != m_NetworkPingDisplay && !m_NetworkPingDisplay.IsHidden())
        {
            string avgPingString = null;
            Messenger<string>.BroadcastToAllListeners("GetAveragePingString", ref avgPingString);
            // The text is whatever a listener supplied, or null if none answered.
            m_NetworkPingDisplay.Text = avgPingString;
        }
    }

    private void UpdateFPSDisplay()
    {
        // don't bother updating is item is hidden
        if (null != m_FPSDisplay && !m_FPSDisplay.IsHidden())
        {
            string avgFPSString = string.Empty;
            Messenger<string>.BroadcastToAllListeners("GetAverageFPSString", ref avgFPSString);
            // Falls back to the instantaneous rate only when no listener filled the string. For a
            // step of 0.02 seconds the label shows 50, and a zero step is skipped to avoid
            // dividing by zero.
            if (string.Empty == avgFPSString && 0.0f != Time.deltaTime)
            {
                avgFPSString = (1.0f / Time.deltaTime).ToString();
            }

            m_FPSDisplay.Text = avgFPSString;
        }
    }
}
