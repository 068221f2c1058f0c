/*
 * Presses a visible UIButton when its hot key is hit, letting the highest priority win among
 * buttons that share a key. In Update a visible listener broadcasts its key and priority, and
 * listeners for that key keep the largest priority seen. In LateUpdate a listener whose own
 * priority equals that maximum activates, then the maximum resets for the next frame.
 */
using UnityEngine;

public class ButtonHotkeyListener : MonoBehaviour
{
    public KeyCode m_HotKey = KeyCode.Escape;
    public int m_PriorityIndex = 0;
    public string methodToCallOverride = null;
    protected UIButton m_MyButton;
    /// <summary>
    /// -1 means no attempt this frame. Any listener whose priority equals the maximum also
    /// activates.
    /// </summary>
    protected int m_HighestPriority = -1;

#region Event Handlers
    void Awake()
    {
        m_MyButton = GetComponent<UIButton>();
    }

    void OnEnable()
    {
        Messenger<KeyCode, int>.AddListener(gameObject, "HotKeyAttempted", OnHotKeyAttempted);
    }

    void OnDisable()
    {
        Messenger<KeyCode, int>.RemoveListener(gameObject, "HotKeyAttempted", OnHotKeyAttempted);
    }

    void Update()
    {
        CheckForHotkeyAttempt();
    }

    void LateUpdate()
    {
        if (m_HighestPriority == m_PriorityIndex)
        {
            ActivateButton();
        }

        m_HighestPriority = -1;
    }

    void OnHotKeyAttempted(ref KeyCode Key, ref int PriorityIndex)
    {
        if (Key == m_HotKey && PriorityIndex > m_HighestPriority)
        {
            m_HighestPriority = PriorityIndex;
        }
    }
#endregion Event Handlers

    void CheckForHotkeyAttempt()
    {
        if (null != renderer && renderer.isVisible)
        {
            // Skips broadcasting once a higher priority attempt has already arrived this frame.
            // Example: with buttons at priorities 0 and 2 on Escape, only the priority 2 button
            // activates.
            if (Input.GetKeyDown(m_HotKey) && m_HighestPriority < m_PriorityIndex)
            {
                Messenger<KeyCode, int>.BroadcastToAllListeners("HotKeyAttempted", ref m_HotKey, ref m_PriorityIndex);
            }
        }
    }

    void ActivateButton()
    {
        if (null != m_MyButton)
        {
            if (methodToCallOverride != null && methodToCallOverride.Length > 0)
            {
                // With an override, the named method runs at once on the button's target script
                // instead of a simulated tap.
                m_MyButton.scriptWithMethodToInvoke.Invoke(methodToCallOverride, 0);
            }
            else
            {
                POINTER_INFO info = new POINTER_INFO();
                info.Reset(0);
                info.evt = POINTER_INFO.INPUT_EVENT.TAP;
                info.type = POINTER_INFO.POINTER_TYPE.TOUCHPAD;
                info.isTap = true;
                m_MyButton.OnInput(info);
            }
        }
    }
}
