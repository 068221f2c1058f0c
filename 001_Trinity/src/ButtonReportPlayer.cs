/*
 * Opens the player report for the account given through SetAccountInfo, sending its name and ID
 * when pressed.
 */
using UnityEngine;
using QuavaVo.Localization;

public class ButtonReportPlayer : MonoBehaviour
{
    /// <summary>
    /// -1 means no account has been set yet; OnPressed does nothing while the ID is negative.
    /// </summary>
    protected long m_AccountID = -1;
    protected string m_AccountName = string.Empty;

#region Event Handlers
    public void SetAccountInfo(long ID, string Name)
    {
        m_AccountID = ID;
        m_AccountName = Name;
    }

    void OnPressed()
    {
        if (m_AccountID < 0)
        {
            return;
        }

        Messenger<string, long>.BroadcastToAllListeners("OpenPlayerReport", ref m_AccountName, ref m_AccountID);
    }
#endregion Event Handlers
}
