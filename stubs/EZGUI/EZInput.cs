// Stand-in for EZ GUI (Above and Beyond Software): pointer records, delegates and control interfaces.
using UnityEngine;

public struct POINTER_INFO
{
    public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG, HOVER, DEHOVER }
    public enum POINTER_TYPE { MOUSE = 1, TOUCHPAD = 2, MOUSE_TOUCHPAD = 3, RAY = 4, MOUSE_RAY = 5, TOUCHPAD_RAY = 6, ALL = 7 }

    public POINTER_TYPE type;
    public INPUT_EVENT evt;
    public Vector3 devicePos;
    public bool isTap;
    public IUIObject targetObj;
    public bool callerIsControl;

    /// <summary>
    /// actID is ignored in this stub, unlike EZ GUI, which keeps it as the pointer's action ID.
    /// </summary>
    public void Reset(int actID)
    {
        evt = INPUT_EVENT.NO_CHANGE;
        devicePos = Vector3.zero;
        isTap = true;
        targetObj = null;
        callerIsControl = false;
    }
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void EZDragDropDelegate(EZDragDropParams parms);
public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);

public enum EZDragDropEvent { Begin, Update, Dragged, DragEnter, DragExit, Dropped, Cancelled, CancelDone }

public struct EZDragDropParams
{
    public EZDragDropEvent evt;
    public IUIObject dragObj;
    public POINTER_INFO ptr;

    public EZDragDropParams(EZDragDropEvent e, IUIObject obj, POINTER_INFO p)
    {
        evt = e;
        dragObj = obj;
        ptr = p;
    }
}

public interface IUIObject
{
    IUIContainer Container { get; set; }
    GameObject DropTarget { get; }
    void CancelDrag();
    GameObject gameObject { get; }
    Transform transform { get; }
    void OnInput(POINTER_INFO ptr);
}

public interface IUIContainer
{
    GameObject gameObject { get; }
    Transform transform { get; }
    void OnInput(POINTER_INFO ptr);
}

public interface IUIListObject : IUIObject
{
    int Index { get; set; }
    UIScrollList ParentList { get; set; }
    string Text { get; set; }
}

public interface IKeyFocusable
{
    string Content { get; }
    void GotFocus();
    void LostFocus();
    void Commit();
    string SetInputText(string inputText, ref int insert);
}

[System.Serializable]
public class EZCameraSettings
{
    public Camera camera;
    public int mask = -1;
    public float rayDepth = Mathf.Infinity;
}

static class EZContainment
{
    // Whether cont is the nearest container above obj; a scroll list in between keeps its items to itself.
    public static bool IsNearest(IUIContainer cont, IUIObject obj)
    {
        for (Transform t = obj.transform.parent; t != null; t = t.parent)
        {
            if (t.GetComponent(typeof(UIScrollList)) != null)
                return false;
            Component c = t.GetComponent(typeof(IUIContainer));
            if (c != null)
                return c == (Component)cont;
        }
        return false;
    }
}
