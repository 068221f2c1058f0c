// Stand-in for EZ GUI panels (EZTransition, UIPanelBase, UIPanel, UIInteractivePanel, UIPanelManager): BringIn shows the panel and ends its transition the next frame (after the panel's Start), Dismiss hides at once; both run the transition delegates.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AnimParams
{
    public EZAnimation.ANIM_MODE mode;
    public Color color = Color.white;
    public Color color2 = Color.white;
    public Vector3 vec;
    public Vector3 vec2;
}

[System.Serializable]
public class EZTransition
{
    public delegate void OnTransitionEndDelegate(EZTransition transition);
    public delegate void OnTransitionStartDelegate(EZTransition transition);

    public string name;
    public EZAnimation.ANIM_TYPE[] animationTypes = new EZAnimation.ANIM_TYPE[0];
    public AnimParams[] animParams = new AnimParams[0];
    protected OnTransitionStartDelegate onStart;
    protected OnTransitionEndDelegate onEnd;
    protected bool m_running;

    public EZTransition(string n)
    {
        name = n;
    }

    public void AddTransitionStartDelegate(OnTransitionStartDelegate del) { onStart += del; }
    public void AddTransitionEndDelegate(OnTransitionEndDelegate del) { onEnd += del; }

    // Nothing is animated; the panel ends the transition (End).
    public void Start()
    {
        m_running = true;
        if (onStart != null)
            onStart(this);
    }

    public void End()
    {
        if (!m_running)
            return;
        m_running = false;
        if (onEnd != null)
            onEnd(this);
    }
}

public abstract class EZAnimation
{
    public enum ANIM_TYPE { AnimClip, FadeSprite, FadeMaterial, FadeText, Translate, PunchPosition, Crash, SmoothCrash, Shake, Scale, PunchScale, Rotate, PunchRotation, RotateEuler, FadeSpriteAlpha, FadeTextAlpha, ALL_ALPHA, ALL_TEXT_ALPHA, POSITION, LOCAL_SCALE }
    public enum ANIM_MODE { FromTo, To, By, FROM }
    public enum EASING_TYPE { Linear, QuarticIn, QuarticOut, ExponentialOut, Custom_StrongEaseIn }

    public delegate float Interpolator(float time, float start, float delta, float duration);

    public static Interpolator GetInterpolator(EASING_TYPE type)
    {
        switch (type)
        {
            case EASING_TYPE.QuarticIn:
                return (t, b, c, d) => { t /= d; return c * t * t * t * t + b; };
            case EASING_TYPE.QuarticOut:
                return (t, b, c, d) => { t = t / d - 1f; return -c * (t * t * t * t - 1f) + b; };
            case EASING_TYPE.ExponentialOut:
                return (t, b, c, d) => t >= d ? b + c : c * (-Mathf.Pow(2f, -10f * t / d) + 1f) + b;
            case EASING_TYPE.Custom_StrongEaseIn:
                return (t, b, c, d) => { t /= d; return c * t * t * t * t * t + b; };
            default:
                return (t, b, c, d) => c * t / d + b;
        }
    }
}

public abstract class UIPanelBase : MonoBehaviour, IUIContainer, IUIObject
{
    public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

    public int index;
    public bool deactivateAllOnDismiss;
    protected bool m_started;
    protected IUIContainer container;
    protected EZInputDelegate inputDelegate;
    protected TransitionCompleteDelegate tempTransCompleteDel;
    protected List<IUIObject> uiObjs = new List<IUIObject>();
    // BringInForward, BringInBack, DismissForward, DismissBack.
    protected EZTransition[] transitions = { new EZTransition("Bring In Forward"), new EZTransition("Bring In Back"), new EZTransition("Dismiss Forward"), new EZTransition("Dismiss Back") };

    public virtual void Start()
    {
        if (m_started)
            return;
        m_started = true;
        ScanChildren();
    }

    public GameObject DropTarget { get; }

    public void CancelDrag() { }

    public IUIContainer Container
    {
        get { return container; }
        set { container = value; }
    }

    public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
    {
        return GetTransition((int)mode);
    }

    public EZTransition GetTransition(int i)
    {
        return i >= 0 && i < transitions.Length ? transitions[i] : null;
    }

    public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
    {
        tempTransCompleteDel += del;
    }

    // Shows the panel for a bring-in and starts the transition; a bring-in ends a frame later, as the kit's animations
    // end after the panel's Start; a dismissal ends at once and then hides the panel.
    public virtual void StartTransition(UIPanelManager.SHOW_MODE mode)
    {
        bool bringIn = mode == UIPanelManager.SHOW_MODE.BringInForward || mode == UIPanelManager.SHOW_MODE.BringInBack;
        if (bringIn && !gameObject.activeSelf)
            gameObject.SetActive(true);
        EZTransition t = GetTransition(mode);
        t.Start();
        TransitionCompleteDelegate del = tempTransCompleteDel;
        tempTransCompleteDel = null;
        if (bringIn)
        {
            StartCoroutine(EndTransition(t, del));
            return;
        }
        t.End();
        if (deactivateAllOnDismiss)
            gameObject.SetActive(false);
        if (del != null)
            del(this, t);
    }

    IEnumerator EndTransition(EZTransition t, TransitionCompleteDelegate del)
    {
        yield return null;
        t.End();
        if (del != null)
            del(this, t);
    }

    public virtual void BringIn()
    {
        StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
    }

    public virtual void Dismiss()
    {
        StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
    }

    // Makes the panel the container of the controls beneath it (up to the next panel).
    public void ScanChildren()
    {
        uiObjs.Clear();
        foreach (Component c in GetComponentsInChildren(typeof(Component), true))
        {
            IUIObject obj = c as IUIObject;
            if (obj == null || obj == (IUIObject)this)
                continue;
            if (EZContainment.IsNearest(this, obj))
            {
                obj.Container = this;
                uiObjs.Add(obj);
            }
        }
    }

    public virtual void OnInput(POINTER_INFO ptr)
    {
        if (inputDelegate != null)
            inputDelegate(ref ptr);
    }

    public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }
}

public class UIPanel : UIPanelBase
{
}

public class UIInteractivePanel : UIPanelBase
{
}

public class UIPanelManager : MonoBehaviour
{
    public enum SHOW_MODE
    {
        BringInForward, BringInBack, DismissForward, DismissBack,
        PANEL_BRING_IN = BringInForward, PANEL_BRING_IN_OVERRIDE = BringInBack, PANEL_DISMISS = DismissForward, PANEL_DISMISS_OVERRIDE = DismissBack
    }

    public enum MENU_DIRECTION { Forwards, Backwards, Auto, RIGHT = Forwards }

    static UIPanelManager s_instance;

    public UIPanelBase initialPanel;
    public bool deactivateAllButInitialAtStart;
    protected List<UIPanelBase> panels = new List<UIPanelBase>();
    protected Stack<UIPanelBase> breadcrumbs = new Stack<UIPanelBase>();
    protected UIPanelBase curPanel;
    protected bool m_started;

    public static UIPanelManager instance
    {
        get { return s_instance; }
    }

    public UIPanelBase CurrentPanel
    {
        get { return curPanel; }
    }

    protected virtual void Awake()
    {
        if (s_instance == null)
            s_instance = this;
    }

    protected virtual void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    protected virtual void Start()
    {
        if (m_started)
            return;
        m_started = true;
        ScanPanels();
        if (deactivateAllButInitialAtStart)
            foreach (UIPanelBase p in panels)
                if (p != initialPanel)
                    p.gameObject.SetActive(false);
        if (initialPanel != null)
            BringIn(initialPanel, MENU_DIRECTION.Forwards);
    }

    // The panels this manager manages: the UIPanelBase components beneath it.
    void ScanPanels()
    {
        foreach (UIPanelBase p in GetComponentsInChildren<UIPanelBase>(true))
            if (!panels.Contains(p))
                panels.Add(p);
        panels.Sort((a, b) => a.index.CompareTo(b.index));
    }

    UIPanelBase FindPanel(string panelName)
    {
        ScanPanels();
        foreach (UIPanelBase p in panels)
            if (p != null && p.name == panelName)
                return p;
        Debug.LogWarning("UIPanelManager \"" + name + "\": no panel named \"" + panelName + "\".");
        return null;
    }

    public void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
    {
        if (panel == null)
            return;
        if (!panels.Contains(panel))
            panels.Add(panel);
        if (dir == MENU_DIRECTION.Auto)
            dir = curPanel == null || panel.index >= curPanel.index ? MENU_DIRECTION.Forwards : MENU_DIRECTION.Backwards;
        bool forwards = dir == MENU_DIRECTION.Forwards;
        if (curPanel == panel)
        {
            if (!panel.gameObject.activeSelf)
                panel.StartTransition(forwards ? SHOW_MODE.BringInForward : SHOW_MODE.BringInBack);
            return;
        }
        UIPanelBase prev = curPanel;
        curPanel = panel;
        if (prev != null)
        {
            if (forwards)
                breadcrumbs.Push(prev);
            prev.StartTransition(forwards ? SHOW_MODE.DismissForward : SHOW_MODE.DismissBack);
        }
        panel.StartTransition(forwards ? SHOW_MODE.BringInForward : SHOW_MODE.BringInBack);
    }

    public void BringIn(int panelIndex)
    {
        ScanPanels();
        foreach (UIPanelBase p in panels)
            if (p.index == panelIndex)
            {
                BringIn(p, MENU_DIRECTION.Auto);
                return;
            }
    }

    public void BringIn(UIPanelBase panel)
    {
        BringIn(panel, MENU_DIRECTION.Auto);
    }

    public void BringIn(string panelName, MENU_DIRECTION dir)
    {
        BringIn(FindPanel(panelName), dir);
    }

    public void BringIn(string panelName)
    {
        BringIn(FindPanel(panelName), MENU_DIRECTION.Auto);
    }

    /// <summary>
    /// This stub treats this the same as BringIn with Auto, so the bring-in still ends a frame
    /// later; EZ GUI shows the panel at once without its transition.
    /// </summary>
    public void BringInImmediate(UIPanelBase panel)
    {
        BringIn(panel, MENU_DIRECTION.Auto);
    }

    public void BringInImmediate(string panelName)
    {
        BringIn(FindPanel(panelName), MENU_DIRECTION.Auto);
    }

    public void Dismiss(MENU_DIRECTION dir)
    {
        if (curPanel == null)
            return;
        UIPanelBase prev = curPanel;
        curPanel = null;
        breadcrumbs.Clear();
        prev.StartTransition(dir == MENU_DIRECTION.Backwards ? SHOW_MODE.DismissBack : SHOW_MODE.DismissForward);
    }

    public void Dismiss()
    {
        Dismiss(MENU_DIRECTION.Forwards);
    }

    /// <summary>
    /// This stub treats this the same as Dismiss, still running the dismiss delegates; EZ GUI hides
    /// the panel at once without its transition.
    /// </summary>
    public void DismissImmediate()
    {
        Dismiss(MENU_DIRECTION.Forwards);
    }

    // Brings in the panel that follows the current one in index order.
    public bool MoveForward()
    {
        ScanPanels();
        int i = curPanel == null ? -1 : panels.IndexOf(curPanel);
        if (i + 1 >= panels.Count)
            return false;
        BringIn(panels[i + 1], MENU_DIRECTION.Forwards);
        return true;
    }

    // Returns to the panel shown before the current one.
    public bool MoveBack()
    {
        if (breadcrumbs.Count == 0)
            return false;
        UIPanelBase back = breadcrumbs.Pop();
        UIPanelBase prev = curPanel;
        curPanel = back;
        if (prev != null)
            prev.StartTransition(SHOW_MODE.DismissBack);
        back.StartTransition(SHOW_MODE.BringInBack);
        return true;
    }
}
