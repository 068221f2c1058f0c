// Stand-in for EZ GUI buttons (UIButton, UIBtnChangePanel, UIStateToggleBtn, UIRadioBtn, UIPanelTab): a press is an OnInput call; it runs the input delegate, then the named method.
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
    public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED, HOVER = OVER }

    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
    public float delay;
    public AudioSource soundOnOver;
    public AudioSource soundOnClick;
    public bool repeat;
    protected CONTROL_STATE m_ctrlState = CONTROL_STATE.NORMAL;

    public CONTROL_STATE controlState
    {
        get { return m_ctrlState; }
    }

    public override bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set
        {
            m_controlIsEnabled = value;
            SetControlState(value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED);
        }
    }

    public virtual void SetControlState(CONTROL_STATE s)
    {
        m_ctrlState = s;
        UseStateLabel((int)s);
    }

    public void SetTransitionColor(Color c)
    {
        TransitionColor = c;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (m_ctrlState != CONTROL_STATE.DISABLED && m_controlIsEnabled)
            SetControlState(CONTROL_STATE.NORMAL);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (!TakesInput(ref ptr))
            return;

        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
            case POINTER_INFO.INPUT_EVENT.DRAG:
                SetControlState(CONTROL_STATE.ACTIVE);
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE:
            case POINTER_INFO.INPUT_EVENT.HOVER:
                if (m_ctrlState != CONTROL_STATE.OVER)
                {
                    SetControlState(CONTROL_STATE.OVER);
                    if (soundOnOver != null)
                        soundOnOver.PlayOneShot(soundOnOver.clip);
                }
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                SetControlState(ptr.type == POINTER_INFO.POINTER_TYPE.TOUCHPAD ? CONTROL_STATE.NORMAL : CONTROL_STATE.OVER);
                break;
            default:
                SetControlState(CONTROL_STATE.NORMAL);
                break;
        }

        base.OnInput(ref ptr);

        // With repeat, this stub invokes once per PRESS, unlike EZ GUI, which invokes again each
        // frame while the button is held.
        bool invoke = repeat ? ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS : ptr.evt == whenToInvoke;
        if (invoke)
        {
            if (soundOnClick != null)
                soundOnClick.PlayOneShot(soundOnClick.clip);
            InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, delay);
            if (changeDelegate != null)
                changeDelegate(this);
        }
    }
}

public class UIBtnChangePanel : UIButton
{
    public enum ChangeType { BringIn, BringInImmediate, Dismiss, DismissImmediate, Toggle, Forward, Back, BringInBack, DismissBack }

    public UIPanelManager panelManager;
    public string panel = "";
    public ChangeType changeType = ChangeType.BringIn;

    public override void OnInput(ref POINTER_INFO ptr)
    {
        base.OnInput(ref ptr);
        if (deleted || !m_controlIsEnabled || IsHidden() || ptr.evt != whenToInvoke)
            return;
        UIPanelManager mgr = panelManager != null ? panelManager : UIPanelManager.instance;
        if (mgr == null)
            return;
        switch (changeType)
        {
            case ChangeType.BringIn: mgr.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards); break;
            case ChangeType.BringInBack: mgr.BringIn(panel, UIPanelManager.MENU_DIRECTION.Backwards); break;
            case ChangeType.BringInImmediate: mgr.BringInImmediate(panel); break;
            case ChangeType.Dismiss: mgr.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards); break;
            case ChangeType.DismissBack: mgr.Dismiss(UIPanelManager.MENU_DIRECTION.Backwards); break;
            case ChangeType.DismissImmediate: mgr.DismissImmediate(); break;
            case ChangeType.Toggle:
                if (mgr.CurrentPanel != null && mgr.CurrentPanel.name == panel)
                    mgr.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
                else
                    mgr.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);
                break;
            case ChangeType.Forward: mgr.MoveForward(); break;
            case ChangeType.Back: mgr.MoveBack(); break;
        }
    }
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
    public int defaultState;
    // Toggle states; the last one is the disabled state, as in the kit.
    public TextureAnim[] states = { new TextureAnim("On"), new TextureAnim("Off"), new TextureAnim("Disabled") };
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
    public float delay;
    public AudioSource soundToPlay;
    protected int curStateIndex = -1;
    protected int prevStateIndex;

    int ToggleCount
    {
        get { return Mathf.Max(1, states.Length - 1); }
    }

    public int StateNum
    {
        get { return curStateIndex < 0 ? defaultState : curStateIndex; }
    }

    public override void Start()
    {
        base.Start();
        if (curStateIndex < 0)
            SetToggleState(defaultState, true);
    }

    public override bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set
        {
            if (m_controlIsEnabled == value)
                return;
            m_controlIsEnabled = value;
            if (!value)
            {
                prevStateIndex = StateNum;
                curStateIndex = states.Length - 1;
            }
            else
                SetToggleState(prevStateIndex, true);
        }
    }

    // As in the kit, setting the state only shows it (the bool suppresses the state transition); a press invokes.
    public void SetToggleState(int s, bool suppressTransition)
    {
        curStateIndex = Mathf.Clamp(s, 0, states.Length - 1);
        UseStateLabel(curStateIndex);
    }

    public void SetToggleState(int s)
    {
        SetToggleState(s, false);
    }

    // Shows state s without running the callbacks.
    public void SetState(int s)
    {
        SetToggleState(s, true);
    }

    public int ToggleState()
    {
        SetToggleState((StateNum + 1) % ToggleCount, true);
        return curStateIndex;
    }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (!TakesInput(ref ptr))
            return;
        if (ptr.evt == whenToInvoke)
        {
            ToggleState();
            if (soundToPlay != null)
                soundToPlay.PlayOneShot(soundToPlay.clip);
        }
        base.OnInput(ref ptr);
        if (ptr.evt == whenToInvoke)
        {
            InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, delay);
            if (changeDelegate != null)
                changeDelegate(this);
        }
    }
}

public class UIRadioBtn : AutoSpriteControlBase
{
    public bool defaultValue;
    public int radioGroup;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
    public float delay;
    public AudioSource soundOnClick;
    protected bool btnValue;
    protected bool m_valueSet;

    public override void Start()
    {
        base.Start();
        if (!m_valueSet)
            SetValue(defaultValue, false);
    }

    public virtual bool Value
    {
        get { return m_valueSet ? btnValue : defaultValue; }
        set { SetValue(value, true); }
    }

    protected void SetValue(bool value, bool notify)
    {
        bool prev = Value;
        m_valueSet = true;
        btnValue = value;
        UseStateLabel(value ? 0 : 1);
        if (value)
            PopOtherButtonsInGroup();
        if (notify && prev != value && changeDelegate != null)
            changeDelegate(this);
    }

    // Turns off the other radio buttons of the same group under the same parent.
    protected void PopOtherButtonsInGroup()
    {
        Transform parent = transform.parent;
        if (parent == null)
            return;
        foreach (UIRadioBtn other in parent.GetComponentsInChildren<UIRadioBtn>(true))
            if (other != this && other.radioGroup == radioGroup && other.transform.parent == parent && other.Value)
                other.Value = false;
    }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (!TakesInput(ref ptr))
            return;
        base.OnInput(ref ptr);
        if (ptr.evt == whenToInvoke)
        {
            Value = true;
            if (soundOnClick != null)
                soundOnClick.PlayOneShot(soundOnClick.clip);
            InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, delay);
        }
    }
}

public class UIPanelTab : UIRadioBtn
{
    public UIPanelManager panelManager;
    public UIPanel panel;
    public bool panelShowingAtStart = true;

    public override bool Value
    {
        get { return base.Value; }
        set
        {
            bool prev = base.Value;
            base.Value = value;
            if (prev == value || panel == null)
                return;
            if (value)
            {
                if (panelManager != null)
                    panelManager.BringIn(panel, UIPanelManager.MENU_DIRECTION.Auto);
                else
                    panel.BringIn();
            }
            else if (panelManager == null || panelManager.CurrentPanel == panel)
            {
                if (panelManager != null)
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
                else
                    panel.Dismiss();
            }
        }
    }
}
