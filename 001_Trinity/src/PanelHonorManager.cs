/*
 * Shows one of two honor panels, teammate or opponent, for a chosen account, and sends the chosen
 * honor for that account in the current match. A BringInHonorPanel message stores the account ID,
 * moves this object to the requested height and brings in the matching panel. The Honor methods
 * broadcast the request with MetricsAPI.s_MatchID and then dismiss both panels. Panels go through
 * a UIPanelManager on the same object when one exists; otherwise they are driven directly.
 */
using UnityEngine;

public class PanelHonorManager : MonoBehaviour {
    public UIPanel m_PanelHonorOpponent = null;
    public UIPanel m_PanelHonorTeammate = null;
    protected UIPanelManager m_PanelManager = null;
    /// <summary>
    /// Account to honor; it stays -1 until the first BringInHonorPanel message.
    /// </summary>
    protected long m_EndAccountID = -1;

    void Awake() {
        m_PanelManager = GetComponent<UIPanelManager>();
    }

    void OnEnable() {
        Messenger<long, bool, float>.AddListener(gameObject, MsgKeys.BringInHonorPanel, OnBringInHonorPanel);
        Messenger.AddListener(gameObject, MsgKeys.DismissHonorPanel, OnDismissHonorPanel);
    }

    void OnDisable() {
        Messenger<long, bool, float>.RemoveListener(gameObject, MsgKeys.BringInHonorPanel, OnBringInHonorPanel);
        Messenger.RemoveListener(gameObject, MsgKeys.DismissHonorPanel, OnDismissHonorPanel);
    }

    void OnBringInHonorPanel(ref long EndAccountID, ref bool IsTeammate, ref float PanelHeight) {
        // Only the y coordinate is replaced; x and z are kept.
        Vector3 goodPos = transform.position;
        goodPos.y = PanelHeight;
        transform.position = goodPos;
        m_EndAccountID = EndAccountID;
        // The teammate flag picks which of the two panels comes in; a null panel is skipped.
        BringInPanel(IsTeammate ? m_PanelHonorTeammate : m_PanelHonorOpponent);
    }

    void OnDismissHonorPanel() {
        DismissPanel(m_PanelHonorTeammate);
        DismissPanel(m_PanelHonorOpponent);
    }

    void BringInPanel(UIPanel panel) {
        if(null != panel) {
            if(null != m_PanelManager) {
                m_PanelManager.BringIn(panel, UIPanelManager.MENU_DIRECTION.Auto);
            } else {
                panel.BringIn();
            }
        }
    }

    void DismissPanel(UIPanel panel) {
        if(null != panel) {
            if(null != m_PanelManager) {
                // With a manager, a panel is dismissed only if it is the manager's current panel,
                // matched by name, so dismissing both panels closes at most the one showing.
                if(null != m_PanelManager.CurrentPanel && m_PanelManager.CurrentPanel.name == panel.name) {
                    m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
                }
            } else {
                panel.Dismiss();
            }
        }
    }

    void HonorFriendly() {
        int honor = (int)QuavaVoAPIEnums.Honors.HONOR_FRIENDLY;
        // The account ID, match ID and honor enum value go by ref through the
        // "EndAPI:RequestHonorPlayer" message, and both panels close after the broadcast.
        Messenger<long, long, int>.BroadcastToAllListeners("EndAPI:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honor);
        OnDismissHonorPanel();
    }

    void HonorHelpful() {
        int honor = (int)QuavaVoAPIEnums.Honors.HONOR_HELPFUL;
        Messenger<long, long, int>.BroadcastToAllListeners("EndAPI:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honor);
        OnDismissHonorPanel();
    }

    void HonorOpponent() {
        int honor = (int)QuavaVoAPIEnums.Honors.HONOR_OPPONENT;
        Messenger<long, long, int>.BroadcastToAllListeners("EndAPI:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honor);
        OnDismissHonorPanel();
    }

    void HonorTeamwork() {
        int honor = (int)QuavaVoAPIEnums.Honors.HONOR_TEAMWORK;
        Messenger<long, long, int>.BroadcastToAllListeners("EndAPI:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honor);
        OnDismissHonorPanel();
    }

    void DismissHonor() {
        // Closes both panels without sending any honor.
        OnDismissHonorPanel();
    }
}
