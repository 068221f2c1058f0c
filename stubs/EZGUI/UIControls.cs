// Stand-in for EZ GUI value controls and list entries (UIProgressBar, UISlider, UITextField, UIListButton, UIListItem, UIListItemContainer).
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : AutoSpriteControlBase
{
    protected float m_value;

    public float Value
    {
        get { return m_value; }
        // This stub only keeps the clamped value, unlike EZ GUI, which also resizes the bar's
        // filled part to match.
        set { m_value = Mathf.Clamp01(value); }
    }
}

public class UISlider : AutoSpriteControlBase
{
    public float defaultValue;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    protected float m_value;
    protected bool m_valueSet;

    public override void Start()
    {
        base.Start();
        if (!m_valueSet)
        {
            m_value = Mathf.Clamp01(defaultValue);
            m_valueSet = true;
        }
    }

    public float Value
    {
        get { return m_valueSet ? m_value : defaultValue; }
        set
        {
            float prev = Value;
            m_value = Mathf.Clamp01(value);
            m_valueSet = true;
            if (m_value != prev)
            {
                InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, 0f);
                if (changeDelegate != null)
                    changeDelegate(this);
            }
        }
    }
}

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
    public delegate string ValidationDelegate(UITextField field, string text, ref int insertionPoint);
    public delegate void FocusDelegate(UITextField field);

    public int maxLength;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    protected ValidationDelegate validationDelegate;
    protected EZKeyboardCommitDelegate commitDelegate;
    protected FocusDelegate focusDelegate;

    public string Content
    {
        get { return Text; }
    }

    public void AddValidationDelegate(ValidationDelegate del) { validationDelegate += del; }
    public void SetCommitDelegate(EZKeyboardCommitDelegate del) { commitDelegate = del; }
    public void SetFocusDelegate(FocusDelegate del) { focusDelegate = del; }

    // Typed text arrives here: it is cut to maxLength, validated, kept, and reported to the value-changed delegates.
    public string SetInputText(string inputText, ref int insert)
    {
        inputText = inputText ?? "";
        if (maxLength > 0 && inputText.Length > maxLength)
            inputText = inputText.Substring(0, maxLength);
        insert = Mathf.Clamp(insert, 0, inputText.Length);
        if (validationDelegate != null)
            inputText = validationDelegate(this, inputText, ref insert) ?? "";
        if (inputText != Text)
        {
            Text = inputText;
            if (changeDelegate != null)
                changeDelegate(this);
        }
        return Text;
    }

    public void Commit()
    {
        InvokeMethod(scriptWithMethodToInvoke, methodToInvoke, 0f);
        if (commitDelegate != null)
            commitDelegate(this);
    }

    public void GotFocus()
    {
        if (focusDelegate != null)
            focusDelegate(this);
    }

    public void LostFocus() { }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (!TakesInput(ref ptr))
            return;
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            if (UIManager.Exists())
            {
                if (UIManager.instance.FocusObject != (IUIObject)this)
                    UIManager.instance.FocusObject = this;
            }
            else
                GotFocus();
        }
        base.OnInput(ref ptr);
    }
}

public class UIListButton : UIButton, IUIListObject
{
    protected int index;
    protected UIScrollList list;

    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    public UIScrollList ParentList
    {
        get { return list; }
        set { list = value; }
    }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (!deleted && m_controlIsEnabled && !IsHidden() && list != null && !(container is IUIListObject) && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
            list.DidClick(this);
        base.OnInput(ref ptr);
    }
}

public class UIListItem : UIListButton
{
}

public class UIListItemContainer : ControlBase, IUIListObject, IUIContainer
{
    protected int index;
    protected UIScrollList list;
    protected List<IUIObject> uiObjs = new List<IUIObject>();
    protected Vector2 topLeftEdge;
    protected Vector2 bottomRightEdge;

    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    public UIScrollList ParentList
    {
        get { return list; }
        set { list = value; }
    }

    public UIScrollList GetScrollList()
    {
        return list;
    }

    // The transform holding the row's contents.
    public UIListItemContainer ListPanel
    {
        get { return this; }
    }

    public Vector2 TopLeftEdge
    {
        get { return topLeftEdge; }
    }

    public Vector2 BottomRightEdge
    {
        get { return bottomRightEdge; }
    }

    public override void Start()
    {
        base.Start();
        ScanChildren();
    }

    // Makes this container the container of every control found beneath it.
    public void ScanChildren()
    {
        uiObjs.Clear();
        foreach (Component c in GetComponentsInChildren(typeof(Component), true))
        {
            IUIObject obj = c as IUIObject;
            if (obj == null || obj == (IUIObject)this || !EZContainment.IsNearest(this, obj))
                continue;
            AddUIObject(obj);
        }
        FindOuterEdges();
    }

    void AddUIObject(IUIObject obj)
    {
        if (!uiObjs.Contains(obj))
            uiObjs.Add(obj);
        obj.Container = this;
    }

    public void Initialize(List<IUIListObject> contents)
    {
        foreach (IUIListObject obj in contents)
            if (obj != null)
                AddUIObject(obj);
        ScanChildren();
    }

    public void AddChild(GameObject go)
    {
        foreach (Component c in go.GetComponents(typeof(Component)))
            if (c is IUIObject)
                AddUIObject((IUIObject)c);
    }

    // Edges from the sprites beneath the container, relative to its position.
    public void FindOuterEdges()
    {
        bool any = false;
        Vector3 origin = transform.position;
        foreach (SpriteRoot s in GetComponentsInChildren<SpriteRoot>(true))
        {
            if (s.width <= 0f && s.height <= 0f)
                continue;
            Rect r = s.GetScreenRect();
            float l = r.xMin - origin.x, t = r.yMax - origin.y, rr = r.xMax - origin.x, b = r.yMin - origin.y;
            if (!any)
            {
                topLeftEdge = new Vector2(l, t);
                bottomRightEdge = new Vector2(rr, b);
                any = true;
            }
            else
            {
                topLeftEdge = new Vector2(Mathf.Min(topLeftEdge.x, l), Mathf.Max(topLeftEdge.y, t));
                bottomRightEdge = new Vector2(Mathf.Max(bottomRightEdge.x, rr), Mathf.Min(bottomRightEdge.y, b));
            }
        }
    }

    // Input from a control inside the container: a tap on it is a click on this list entry.
    void IUIContainer.OnInput(POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && list != null)
            list.DidClick(ptr.targetObj != null ? ptr.targetObj : this);
    }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (ptr.targetObj == null)
            ptr.targetObj = this;
        base.OnInput(ref ptr);
        if (!ptr.callerIsControl && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && list != null)
            list.DidClick(this);
    }
}
