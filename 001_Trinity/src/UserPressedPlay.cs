/*
 * Forwards a play click to a configured method on another component, and makes Enter or Return act
 * as a tap on this object's UIButton.
 */
using UnityEngine;

public class UserPressedPlay : MonoBehaviour
{
    public Component m_ScriptToCall;
    public string m_MethodToCall = string.Empty;
    public int m_MaxNameLength = 32;

    public UITextField m_HandleText;

    private string m_Name;

    private void ClickedPlay()
    {
        // Nothing is sent unless both a target and a method name are set.
        if (null != m_ScriptToCall && m_MethodToCall.Length > 0)
        {
            m_ScriptToCall.SendMessage(m_MethodToCall);
        }
    }

    void OnGUI()
    {
        // OnGUI runs for many event types, so only key-down events are handled.
        if (Event.current.type == EventType.KeyDown)
        {
            if (Event.current.character == '\n' || Event.current.character == '\r')
            {
                UIButton button = GetComponent<UIButton>();
                if (null != button)
                {
                    POINTER_INFO inputEvent;
                    inputEvent = new POINTER_INFO();
                    inputEvent.evt = POINTER_INFO.INPUT_EVENT.TAP;

                    button.OnInput(inputEvent);
                }
            }
        }
    }
}
