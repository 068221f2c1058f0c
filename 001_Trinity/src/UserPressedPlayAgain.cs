/*
 * On click, sends OnToggle to a panel and then calls the configured method on the target
 * component, skipping either one when unset.
 */
using UnityEngine;

public class UserPressedPlayAgain : MonoBehaviour
{
    public Component m_ScriptToCall;
    public string m_MethodToCall = string.Empty;
    
    public UIPanel m_UIPanelToToggle;

    private void ClickedPlay()
    {
        if (null != m_UIPanelToToggle)
        {
            m_UIPanelToToggle.SendMessage("OnToggle");
        }

        if (null != m_ScriptToCall && m_MethodToCall.Length > 0)
        {
            m_ScriptToCall.SendMessage(m_MethodToCall);
        }
    }
}
