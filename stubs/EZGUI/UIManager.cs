// Stand-in for EZ GUI UIManager, EZScreenPlacement and UIManualTable: UI cameras, keyboard focus (typed text goes to the focused field) and pointer-over-UI tests.
using UnityEngine;

public class UIManager : MonoBehaviour
{
    static UIManager s_Instance;

    public EZCameraSettings[] uiCameras = { new EZCameraSettings() };
    public bool blockInput;
    protected IUIObject focusObj;

    public static UIManager instance
    {
        get
        {
            if (s_Instance == null)
                s_Instance = FindObjectOfType(typeof(UIManager)) as UIManager;
            return s_Instance;
        }
    }

    public static bool Exists()
    {
        return s_Instance != null;
    }

    protected virtual void Awake()
    {
        if (s_Instance == null)
            s_Instance = this;
        if (uiCameras == null || uiCameras.Length == 0)
            uiCameras = new EZCameraSettings[] { new EZCameraSettings() };
        if (uiCameras[0].camera == null)
            uiCameras[0].camera = Camera.main;
    }

    protected virtual void OnDestroy()
    {
        if (s_Instance == this)
            s_Instance = null;
    }

    public IUIObject FocusObject
    {
        get { return focusObj; }
        set
        {
            IUIObject old = focusObj;
            focusObj = value;
            if (old is IKeyFocusable && old != value)
                ((IKeyFocusable)old).LostFocus();
            if (value is IKeyFocusable && old != value)
                ((IKeyFocusable)value).GotFocus();
        }
    }

    // Typed characters go to the focused field: backspace deletes, Enter commits.
    protected virtual void Update()
    {
        IKeyFocusable field = focusObj as IKeyFocusable;
        string typed = Input.inputString;
        if (blockInput || field == null || string.IsNullOrEmpty(typed))
            return;
        string content = field.Content ?? "";
        bool commit = false;
        foreach (char c in typed)
        {
            if (c == '\b')
            {
                if (content.Length > 0)
                    content = content.Substring(0, content.Length - 1);
            }
            else if (c == '\n' || c == '\r')
                commit = true;
            else
                content += c;
        }
        int insert = content.Length;
        if (content != field.Content)
            field.SetInputText(content, ref insert);
        if (commit)
            field.Commit();
    }

    // Whether the pointer (0: the mouse) is over a UI control, by a ray from the UI cameras.
    public bool DidPointerHitUI(int id)
    {
        // Only pointer 0, the mouse, is tested in this stub, so touches never count as over the
        // UI; EZ GUI tests each active pointer.
        if (id != 0 || uiCameras == null)
            return false;
        foreach (EZCameraSettings cs in uiCameras)
        {
            if (cs == null || cs.camera == null)
                continue;
            RaycastHit hit;
            if (Physics.Raycast(cs.camera.ScreenPointToRay(Input.mousePosition), out hit, cs.rayDepth, cs.mask)
                && hit.collider != null && hit.collider.GetComponent(typeof(IUIObject)) != null)
                return true;
        }
        return false;
    }

    public bool DidAnyPointerHitUI()
    {
        return DidPointerHitUI(0);
    }
}

public class EZScreenPlacement : MonoBehaviour
{
    public Camera renderCamera;
    public Transform relativeObject;

    public void SetCamera()
    {
        SetCamera(renderCamera != null ? renderCamera : Camera.main);
    }

    public void SetCamera(Camera c)
    {
        renderCamera = c;
    }
}

public class UIManualTable : MonoBehaviour
{
    public Vector2 pixelSize;
}
