// Stand-in for EZ GUI control bases (ControlBase, AutoSpriteControlBase): text, enabled state, container and input/value/drag delegates.
using UnityEngine;

public abstract class ControlBase : MonoBehaviour, IUIObject
{
    public string text = "";
    public SpriteText spriteText;
    protected IUIContainer container;
    // Background sprite of the control (the sprite on the same object), used for its screen area.
    protected SpriteRoot mySprite;

    protected virtual void Awake()
    {
        mySprite = GetComponent<SpriteRoot>();
        if (mySprite == null)
            mySprite = gameObject.AddComponent<SimpleSprite>();
    }

    public virtual void Start()
    {
        if (spriteText != null && !string.IsNullOrEmpty(text))
            spriteText.Text = text;
    }

    public virtual void OnEnable() { }

    public virtual void OnDisable()
    {
        if (UIManager.Exists() && UIManager.instance.FocusObject == (IUIObject)this)
            UIManager.instance.FocusObject = null;
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public GameObject DropTarget { get; }

    public void CancelDrag() { }

    public virtual string Text
    {
        get { return spriteText != null ? spriteText.Text : text; }
        set
        {
            text = value;
            if (spriteText != null)
                spriteText.Text = value;
        }
    }

    public virtual IUIContainer Container
    {
        get { return container; }
        set { container = value; }
    }

    // Hit areas are the colliders the UI camera's rays hit.
    protected void AddHitboxesForScreenRect(Rect screenRect, float depth)
    {
    }

    public virtual void OnInput(ref POINTER_INFO ptr)
    {
        if (container != null && !ptr.callerIsControl)
        {
            if (ptr.targetObj == null)
                ptr.targetObj = this;
            ptr.callerIsControl = true;
            container.OnInput(ptr);
        }
    }

    public void OnInput(POINTER_INFO ptr)
    {
        OnInput(ref ptr);
    }
}

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
    public string text = "";
    public SpriteText spriteText;
    public string[] stateLabels = new string[0];
    public float dragOffset;
    public bool isDraggable;
    protected bool m_controlIsEnabled = true;
    protected bool deleted;
    protected bool m_started;
    protected IUIContainer container;
    protected EZInputDelegate inputDelegate;
    protected EZValueChangedDelegate changeDelegate;
    protected EZDragDropDelegate dragDropDelegate;
    protected bool m_dragging;

    // The object the control is over while dragged (set by whoever moves the pointer); a drop goes there.
    public GameObject DropTarget { get; set; }

    // Ends a drag: the control goes back to where the drag started.
    public void CancelDrag()
    {
        if (!m_dragging)
            return;
        m_dragging = false;
        POINTER_INFO ptr = new POINTER_INFO();
        OnEZDragDrop(new EZDragDropParams(EZDragDropEvent.Cancelled, this, ptr));
        OnEZDragDrop(new EZDragDropParams(EZDragDropEvent.CancelDone, this, ptr));
        DropTarget = null;
    }

    public override void Start()
    {
        base.Start();
        m_started = true;
        if (spriteText != null && !string.IsNullOrEmpty(text))
            spriteText.Text = text;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (UIManager.Exists() && UIManager.instance.FocusObject == (IUIObject)this)
            UIManager.instance.FocusObject = null;
    }

    // Marks the control as removed (a list deleting its item); it then ignores input.
    public virtual void Delete()
    {
        deleted = true;
    }

    public bool Started
    {
        get { return m_started; }
    }

    public virtual string Text
    {
        get { return spriteText != null ? spriteText.Text : text; }
        set
        {
            text = value;
            if (spriteText != null)
                spriteText.Text = value;
        }
    }

    public virtual bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set { m_controlIsEnabled = value; }
    }

    public virtual IUIContainer Container
    {
        get { return container; }
        set { container = value; }
    }

    public override void Hide(bool tf)
    {
        base.Hide(tf);
        if (spriteText != null)
            spriteText.Hide(tf);
    }

    // Shows the label of state index i when the control has one.
    protected void UseStateLabel(int i)
    {
        if (stateLabels != null && i >= 0 && i < stateLabels.Length && !string.IsNullOrEmpty(stateLabels[i]))
            Text = stateLabels[i];
    }

    // The start of every control's own input handling: nothing once deleted; a disabled or hidden control only gets
    // the base handling; else the input delegate runs first. True when the control goes on to handle the event.
    protected bool TakesInput(ref POINTER_INFO ptr)
    {
        if (deleted)
            return false;
        if (!m_controlIsEnabled || IsHidden())
        {
            BaseInput(ref ptr);
            return false;
        }
        if (inputDelegate != null)
            inputDelegate(ref ptr);
        return true;
    }

    public virtual void OnInput(ref POINTER_INFO ptr)
    {
        BaseInput(ref ptr);
    }

    // Base handling: passes the event up to the container holding the control (a list item, a panel).
    void BaseInput(ref POINTER_INFO ptr)
    {
        if (container != null && !ptr.callerIsControl)
        {
            if (ptr.targetObj == null)
                ptr.targetObj = this;
            ptr.callerIsControl = true;
            container.OnInput(ptr);
        }
        if (!isDraggable)
            return;
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG && !m_dragging)
        {
            m_dragging = true;
            OnEZDragDrop(new EZDragDropParams(EZDragDropEvent.Begin, this, ptr));
        }
        else if (m_dragging && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP))
        {
            // Dropped on the target (if any); the control then returns to where it started.
            m_dragging = false;
            if (DropTarget != null)
                OnEZDragDrop(new EZDragDropParams(EZDragDropEvent.Dropped, this, ptr));
            OnEZDragDrop(new EZDragDropParams(EZDragDropEvent.Cancelled, this, ptr));
            OnEZDragDrop(new EZDragDropParams(EZDragDropEvent.CancelDone, this, ptr));
            DropTarget = null;
        }
    }

    public void OnInput(POINTER_INFO ptr)
    {
        OnInput(ref ptr);
    }

    // Runs the drag-and-drop delegates for a drag event on this control.
    public void OnEZDragDrop(EZDragDropParams parms)
    {
        if (dragDropDelegate != null)
            dragDropDelegate(parms);
    }

    public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }
    public void RemoveInputDelegate(EZInputDelegate del) { inputDelegate -= del; }
    public void AddValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate += del; }
    public void AddDragDropDelegate(EZDragDropDelegate del) { dragDropDelegate += del; }
    public void RemoveDragDropDelegate(EZDragDropDelegate del) { dragDropDelegate -= del; }

    // Calls a method by name on a behaviour, as the kit's "script with method to invoke" does.
    protected static void InvokeMethod(MonoBehaviour script, string method, float delay)
    {
        if (script != null && !string.IsNullOrEmpty(method))
            script.Invoke(method, delay);
    }
}
